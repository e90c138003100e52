/*
 * Lets the user choose inventory locations for a new cycle count and submit them, either to the
 * server or, when that call reports being offline, as a cycle count built and saved on the device.
 * A pair of search-by buttons switches one search combo box between item mode and location mode.
 * In item mode the combo box lists item masters, and once the search bar loses focus the location
 * list is narrowed to locations holding the matched item. In location mode the typed text filters
 * the location list directly. Text changes are debounced through a shared cancellation token
 * source, and scanned "IM+" or "LOC+" codes are replaced by the matching SKU or location name.
 */
using Core.Classes;
using Core.Elements;
using Core.Rest;
using Core.Views;
using Core.Views.Elements.DataLists.Cells;
using Core.TelriLia;
using Core.Data;
using Core.Lang;

namespace Core
{
    /// <summary>
    /// Modal page; every exit path closes it with Navigation.PopModalAsync.
    /// </summary>
    public class CreateNewCycleCountPage : ContentPage
    {
        /// <summary>
        /// A single combo box serves both search modes; changeComboData swaps its list and
        /// placeholder when the mode changes.
        /// </summary>
        ImprovedComboBox<ComboBoxListData> searchComboBox;
        ZenObservableCollection<ComboBoxListData> comboData;
        /// <summary>
        /// Reloaded by changeComboData on every mode switch.
        /// </summary>
        List<Core.Data.ItemMaster> comboBoxItemMasterData;
        /// <summary>
        /// Full location list for the page, sorted once in createLocationList. Filtering only
        /// assigns new lists to the list view's ItemsSource, so this list keeps every location, and
        /// Save reads each location's cycle-count flags from it.
        /// </summary>
        List<InvLocation> locations;
        List<InvLocation> comboBoxInventoryData;

        /// <summary>
        /// Shows either the full locations list or a filtered copy produced by the text-changed
        /// handler.
        /// </summary>
        CollectionView locationListView;

        /// <summary>
        /// The page opens in item mode; Button_Clicked always sets this flag and
        /// locationSearchSelected to opposite values.
        /// </summary>
        bool itemSearchSelected = true;
        /// <summary>
        /// Localized texts filled by InitLexicon. mItem, mLocation, mSave and mCancel also serve as
        /// button AutomationIds, which Button_Clicked compares to route a tap.
        /// </summary>
        string mLocation,
        mItem,
        mSearchBy,
        mSave,
        mCancel,
        mScanOrSearchLocation,
        mScanOrSearchItems,
        mFailedToScan,
        mOk,
        mPermissionDenied,
        mCameraOptional,
        mSelectOneValidLocationForCycleCount,
        mCycleCountHadNoLocationsWithItems;
        private Label searchByLabel;
        private EnhancedButton saveButton;
        private EnhancedButton cancelButton;
        private EnhancedButton searchByItem;
        private EnhancedButton searchByLocation;
        private Grid progressButtonGrid;
        private StackLayout searchByBtnStack;
        /// <summary>
        /// Set only by the location button; while true the drop-down stays hidden and typing
        /// filters the location list.
        /// </summary>
        private bool locationSearchSelected;
        /// <summary>
        /// Guards against a second tap closing the page twice; never reset, since the page is
        /// leaving.
        /// </summary>
        private bool cancelPressed;
        /// <summary>
        /// Guards against a second save while one is running; reset on every save path that leaves
        /// the page open.
        /// </summary>
        private bool savePressed;

        /// <summary>
        /// Order matters: InitLexicon must run before the buttons are built, because their texts
        /// and AutomationIds come from it. SetContent must run last, because it places the four
        /// views built before it.
        /// </summary>
        public CreateNewCycleCountPage(List<InvLocation> locations)
        {
            HideSoftInputOnTapped = true;
            this.locations = locations;

            this.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);

            InitLexicon();
            createSearchByButtons();
            createProgressButtons();
            createLocationList();

            createComboBox();

            SetContent();

            // The item list is loaded after the page has loaded, on the dispatcher, so the combo
            // box is filled on the UI thread.
            Loaded += async (object sender, EventArgs e) =>
            {
                await Dispatcher.DispatchAsync(() =>
                {
                    searchComboBox.ListItems = ItemMasterDataAccess.GetItemMastersForComboBox(true);
                    searchComboBox.SetFinalData();
                });
            };
        }

        private void InitLexicon()
        {
            mLocation = Lexicon.GetConcept("LOCATION");
            mItem = Lexicon.GetConcept("ITEMMASTER");
            mSave = ZenStrings.Save;
            mCancel = ZenStrings.Cancel;
            mSearchBy = ZenStrings.SearchBy;

            mScanOrSearchItems = ZenStrings.ScanOrSearchItems;
            mScanOrSearchLocation = ZenStrings.ScanOrSearchLocation;
            mFailedToScan = ZenStrings.FailedToScan;
            mOk = ZenStrings.Ok;
            mPermissionDenied = ZenStrings.PermissionDenied;
            mCameraOptional = ZenStrings.CameraOptional;
            // Both concept names are lowercased before being placed into the format string.
            mSelectOneValidLocationForCycleCount = string.Format(ZenStrings.SelectOneValidLocationForCycleCount, Lexicon.GetConcept("LOCATION").ToLower(), Lexicon.GetConcept("CYCLECOUNT").ToLower());
            mCycleCountHadNoLocationsWithItems = string.Format(ZenStrings.CycleCountHadNoLocationsWithItems, Lexicon.GetConcept("CYCLECOUNT").ToLower(), Lexicon.GetConcept("LOCATION", false).ToLower(), Lexicon.GetConcept("ITEMMASTER", false).ToLower());
        }

        /// <summary>
        /// Four rows from top to bottom: search-by buttons, combo box, the location list taking the
        /// remaining height, then Cancel and Save.
        /// </summary>
        private void SetContent()
        {
            var content = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = GridLength.Auto }
                },
                Padding = new Thickness(20)
            };

            content.Add(searchByBtnStack, 0, 0);
            content.Add(searchComboBox, 0, 1);
            content.Add(locationListView, 0, 2);
            content.Add(progressButtonGrid, 0, 3);

            // Content is assigned on the main thread.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                Content = content; 
            });
        }

        private void createLocationList()
        {
            locationListView = new CollectionView();
            // Most recently completed locations come first. ToList builds a new list, so the
            // caller's list keeps its order, though both lists share the same location objects.
            locations = locations.OrderByDescending(i => i.LastCompletedDate).ToList();
            locationListView.ItemTemplate = new DataTemplate(typeof(Core.Elements.NewCycleCountCell));
            locationListView.ItemsSource = locations;
            // The list itself does not track a selection; only the per-location flags read at save
            // time matter here.
            locationListView.SelectionMode = SelectionMode.None;
        }

        /// <summary>
        /// Reloads item masters and the warehouse's locations, then rebuilds the combo box list for
        /// the current mode.
        /// </summary>
        private async Task changeComboData()
        {
            comboBoxItemMasterData = ItemMasterDataAccess.GetItemMasters(true);
            comboBoxInventoryData = LocationDataAccess.GetLocationsForWarehouse(App.LoggedInUser.whid);

            await Dispatcher.DispatchAsync(() =>
            {
                return comboData = new ZenObservableCollection<ComboBoxListData>();
            });

            // Item mode restores the normal drop-down with the full item list.
            if (itemSearchSelected)
            {
                //create combobox data for items
                await Dispatcher.DispatchAsync(() =>
                {
                    searchComboBox.OverrideDropDownView = false;
                    searchComboBox.ListItems = ItemMasterDataAccess.GetItemMastersForComboBox(true);
                    searchComboBox.SetFinalData();
                    searchComboBox.SearchBar.Placeholder = mScanOrSearchItems;
                });
            }
            else
            {
                //Create combobox data for inventory locations...
                await Dispatcher.DispatchAsync(() =>
                {
                    searchComboBox.ListItems.Clear();
                    searchComboBox.OverrideDropDownView = true;
                    searchComboBox.DropDown.IsVisible = false;

                    foreach (InvLocation il in comboBoxInventoryData)
                    {
                        searchComboBox.ListItems.Add(new ComboBoxListData()
                        {
                            RowText = il.ilname,
                            Id = il.ilid
                        });
                    }
                    searchComboBox.SearchBar.Placeholder = mScanOrSearchLocation;
                });
            }

            // Runs in both modes, after the branch above, so item mode calls SetFinalData twice.
            searchComboBox.SetFinalData();
            await Dispatcher.DispatchAsync(() =>
            {
                // Clearing the search text makes each mode switch start without a leftover filter.
                searchComboBox.SearchBar.Text = string.Empty;
            });
        }

        /// <summary>
        /// Lost focus is wired to the same handler as text change. When the search bar is left, the
        /// handler runs again with IsFocused false, which takes the branch that narrows locations
        /// to the chosen item.
        /// </summary>
        private void createComboBox()
        {
            ComboBoxActions searchComboBoxActions = new ComboBoxActions()
            {
                TextChanged = ItemMasterComboBox_TextChanged,
                SearchLostFocus = ItemMasterComboBox_TextChanged,
                SearchGainedFocus = ItemMasterComboBox_GainedFocus,
                ItemSelected = ItemMasterComboBox_ItemSelected,
            };

            //create the combobox
            searchComboBox = new ImprovedComboBox<ComboBoxListData>(searchComboBoxActions, includeBarcode: true)
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Fill,
            };

            searchComboBox.SearchBar.Placeholder = mScanOrSearchItems;
        }

        /// <summary>
        /// Shared by every call of the text-changed handler; each call cancels the token of the
        /// call before it.
        /// </summary>
        private CancellationTokenSource? _textChangedCTS;
        /// <summary>
        /// Debounced filter. For example, typing "abc" quickly starts three calls: the first two
        /// are cancelled during their delay, and only the last one filters.
        /// </summary>
        private async void ItemMasterComboBox_TextChanged(object sender, EventArgs e)
        {
            var searchBar = (ZenSearchEntry)sender;

            // Cancel previous this method call
            _textChangedCTS?.Cancel();
            _textChangedCTS = new CancellationTokenSource();
            var token = _textChangedCTS.Token;

            try
            {
                // Wait for 300ms of no text changes
                await Task.Delay(300, token);
            }
            catch (TaskCanceledException)
            {
                // A new TextChanged event occurred, so ignore this one and this method code stops executing
                return;
            }

            // The drop-down is shown only while the user is typing in item mode.
            searchComboBox.DropDown.IsVisible = searchBar.IsFocused && !locationSearchSelected;
                

            // Empty or blank text restores the full item list and the full location list.
            if (string.IsNullOrWhiteSpace(searchBar.Text))
            {
                //clear out the filter in the drop down
                await Dispatcher.DispatchAsync(() =>
                {
                    searchComboBox.ListItems = searchComboBox.AllData;
                    locationListView.ItemsSource = locations;
                });
            }
            else if ((itemSearchSelected && searchBar.Text.StartsWith("IM+")) ||
                    (!itemSearchSelected && searchBar.Text.StartsWith("LOC+")))
            {
                //Check item or location using qr code
                string itemOrLocationid = searchBar.Text.Substring(itemSearchSelected ? 3 : 4,
                                                 searchBar.Text.Length - (itemSearchSelected ? 3 : 4));
                // A non-numeric id makes Convert.ToInt32 throw. Any failure in this block ends the
                // handler with the scanned text left in the search bar.
                try
                {
                    if (itemSearchSelected)
                    {
                        var itemSearched = ItemMasterDataAccess.GetItemMasterById(Convert.ToInt32(itemOrLocationid));

                        //set the search text to the SKU, which will trigger the text changed of the combobox
                        //and this will end up highlighting the row of that matching item
                        searchBar.Text = itemSearched.imastersku;
                    }
                    else
                    {
                        var locSearched = LocationDataAccess.GetInvLocation(Convert.ToInt32(itemOrLocationid));

                        //set the search text to the location name, which will trigger the text changed of the combobox
                        searchBar.Text = locSearched.ilname;
                    }
                }
                catch (Exception)
                {
                    if (!searchBar.IsFocused)
                        return;
                }
            }
            else
            {
                List<InvLocation> filteredInvList;

                // Lowercasing both sides makes the matches below case-insensitive.
                string textToLower = searchBar.Text.ToLower();
                
                //IF they typed inside the search bar don't worry about updating the combobox list until it is unfocused.
                // However, if they changed location/item view to filter the listview then do update the list view
                if (searchBar.IsFocused || locationSearchSelected)
                {
                    if (locationSearchSelected) //If they selected the location button at the top then filter the locations listview with the search text
                    {
                        // A location matches when its name or its description contains the text.
                        // FindAll returns a new list, so this.locations is left whole.
                        filteredInvList =  this.locations.FindAll(loc => (loc.ilname.ToLower().Contains(textToLower) || loc.ildescription.ToLower().Contains(textToLower)));

                        await Dispatcher.DispatchAsync(() =>
                        {
                            locationListView.ItemsSource = filteredInvList;
                        });
                    }
                    else
                    {
                        await Dispatcher.DispatchAsync(() =>
                        {
                            searchComboBox.ListItems = ItemMasterDataAccess.GetFilteredItems(textToLower, false);
                        });
                    }
                }
                else
                {
                    //If they are not typing in the search bar then update the location listview.
                    var selectedItem = ItemMasterDataAccess.GetItemByFilter(textToLower, false);
                    if (selectedItem != null)
                    {
                        //find locations of item
                        var invItems = InventoryDataAccess.GetInventoryItemLocations(selectedItem.imasterid);
                        filteredInvList = new List<InvLocation>();
                        foreach (var inv in invItems)
                        {
                            // Inventory rows store the location id as a string, so it is parsed to
                            // compare with ilid. Only locations already on this page are kept, and
                            // each location is added once even if the item has several rows there,
                            // such as several lots.
                            var locFound = locations.Find(l => l.ilid == int.Parse(inv.LocationId));
                            if (locFound != null && filteredInvList.Find(l => l.ilid == locFound.ilid) == null)
                            {
                                filteredInvList.Add(locFound);
                            }
                        }

                        await Dispatcher.DispatchAsync(() =>
                        {
                            locationListView.ItemsSource = filteredInvList;
                        });
                    }
                }
            }

        }

        /// <summary>
        /// Clears any leftover drop-down selection. When the bar is empty, it moves focus away from
        /// the combo box and its drop-down, then back onto the search bar, on the main thread.
        /// </summary>
        private void ItemMasterComboBox_GainedFocus(object sender, EventArgs e)
        {
            if (searchComboBox.DropDown.SelectedItem != null)
            {
                searchComboBox.DropDown.SelectedItem = null;
            }
            var bar = (ZenSearchEntry)sender;

            if (string.IsNullOrEmpty(bar.Text) || string.IsNullOrWhiteSpace(bar.Text))
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    searchComboBox.Unfocus();
                    searchComboBox.DropDown.Unfocus();
                    searchComboBox.SearchBar.Focus();
                });
            }
        }

        /// <summary>
        /// Copies the chosen item's SKU into the search bar, which then drives the same filtering
        /// as typing or scanning. Any failure, such as having no selected item to cast, is ignored.
        /// </summary>
        private async void ItemMasterComboBox_ItemSelected(object sender, EventArgs e)
        {
            try
            {
                var comboBoxData = (ComboBoxListData)searchComboBox.DropDown.SelectedItem;
                var itemMaster = ItemMasterDataAccess.GetItemMasterById(comboBoxData.Id);

                await Dispatcher.DispatchAsync(() =>
                {
                    searchComboBox.SearchBar.Text = itemMaster.imastersku;
                });
            }
            catch (Exception) { }
        }
        /// <summary>
        /// The active mode's button uses the save colour and the other button uses the cancel
        /// colour. The item button starts highlighted to match itemSearchSelected being true.
        /// </summary>
        private void createSearchByButtons()
        {
            searchByItem = new EnhancedButton();
            searchByItem.AutomationId = mItem;
            searchByItem.Text = mItem;
            searchByItem.BackgroundColor = AppColors.SaveButtonBackground;
            searchByItem.TextColor = AppColors.ButtonText;
            searchByItem.Clicked += Button_Clicked;

            searchByLocation = new EnhancedButton();
            searchByLocation.AutomationId = mLocation;
            searchByLocation.Text = mLocation;
            searchByLocation.BackgroundColor = AppColors.CancelButtonBackground;
            searchByLocation.TextColor = AppColors.ButtonText;
            searchByLocation.Clicked += Button_Clicked;

            var grid = new Grid
            {
                RowDefinitions = { new RowDefinition { Height = new GridLength(50) } },
                ColumnDefinitions =
                {
                    new ColumnDefinition(),
                    new ColumnDefinition()
                },
                Padding = 10,
                ColumnSpacing = 10
            };

            grid.Add(searchByItem, 0, 0);
            grid.Add(searchByLocation, 1, 0);

            searchByLabel = new Label()
            {
                Text = mSearchBy,
                FontAttributes = FontAttributes.Bold,
                FontSize = 24,
            };
            // Background and text colours follow the light or dark app theme.
            searchByLabel.SetAppThemeColor(VisualElement.BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);
            searchByLabel.SetAppThemeColor(Label.TextColorProperty, AppColors.LabelText, AppColors.LabelTextDark);

            searchByBtnStack = new StackLayout
            {
                Children = 
                {
                    searchByLabel,
                    grid
                }
            };

        }

        /// <summary>
        /// Cancel goes in the left column and Save in the right, each taking half the width of a
        /// 50-unit row.
        /// </summary>
        private void createProgressButtons()
        {
            saveButton = new EnhancedButton();
            saveButton.AutomationId = mSave;
            saveButton.Text = mSave;
            saveButton.BackgroundColor = AppColors.SaveButtonBackground;
            saveButton.TextColor = AppColors.ButtonText;
            saveButton.Clicked += Button_Clicked;

            cancelButton = new EnhancedButton();
            cancelButton.AutomationId = mCancel;
            cancelButton.Text = mCancel;
            cancelButton.BackgroundColor = AppColors.CancelButtonBackground;
            cancelButton.TextColor = AppColors.ButtonText;
            cancelButton.Clicked += Button_Clicked;

            progressButtonGrid = new Grid
            {
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition{Height = new GridLength(50)}
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition(),
                    new ColumnDefinition()
                },
                Padding = 10,
                ColumnSpacing = 10,
            };

            progressButtonGrid.Add(cancelButton, 0, 0);
            progressButtonGrid.Add(saveButton, 1, 0);
        }

        /// <summary>
        /// All four buttons share this handler. The branch is picked by comparing the button's
        /// AutomationId with the localized texts set in InitLexicon; any button that matches none
        /// of the first three is treated as Cancel.
        /// </summary>
        private async void Button_Clicked(object sender, EventArgs e)
        {
            var btn = (EnhancedButton)sender;
            if (btn.AutomationId == mItem)
            {
                // Tapping the mode that is already active does nothing.
                if (itemSearchSelected)
                    return;

                itemSearchSelected = true;
                locationSearchSelected = false;

                // The combo box data is rebuilt before the colours change. The two colour
                // animations then run together, over 400 ms and 250 ms.
                await changeComboData();

                await Task.WhenAll(
                    ZenAnimation.ChangeButtonBackgroundColorTo(btn, AppColors.SaveButtonBackground, 400, Easing.SinIn),
                    ZenAnimation.ChangeButtonBackgroundColorTo(searchByLocation, AppColors.CancelButtonBackground, 250)
                    );
            }
            else if (btn.AutomationId == mLocation)
            {
                if (locationSearchSelected)
                    return;

                locationSearchSelected = true;
                itemSearchSelected = false;

                await changeComboData();

                await Task.WhenAll(
                    ZenAnimation.ChangeButtonBackgroundColorTo(btn, AppColors.SaveButtonBackground, 400, Easing.SinIn),
                    ZenAnimation.ChangeButtonBackgroundColorTo(searchByItem, AppColors.CancelButtonBackground, 250)
                    );
            }
            else if (btn.AutomationId == mSave)
            {
                // Ignores taps while a save is still running.
                if (savePressed)
                    return;

                savePressed = true;

                List<int> locationIds = new List<int>();
                List<int> arealdyInCycleCount = new List<int>();
                // Sorts each location by its flags. Locations marked as added and not already in a
                // cycle count are submitted; those already in one are collected separately; all
                // others are ignored. For example, A (added), B (already in) and C (neither) give
                // locationIds [A] and the second list [B].
                foreach (var loc in locations)
                {
                    if (loc.AlreadyInCycleCount == false && loc.AddedToCycleCount == true)
                    {
                        locationIds.Add(loc.ilid);
                    }
                    else if (loc.AlreadyInCycleCount == true)
                    {
                        arealdyInCycleCount.Add(loc.ilid);
                    }
                }
                
                // With nothing selected, Save is simply re-enabled and no message is shown.
                if (locationIds.Count > 0)
                {
                    try
                    {
                        // On success the page closes on the main thread.
                        await RestManager.CreateCycleCount(locationIds, 0);
                        MainThread.BeginInvokeOnMainThread(async () =>
                        {
                            await Navigation.PopModalAsync();
                        });
                    }
                    catch (OfflineException)
                    {
                        //Create cyclecount offline
                        //Save offline.
                        CycleCount cyclecount = new CycleCount();
                        cyclecount.CycleCountId = 0;
                        cyclecount.Company = new CompanyMini()
                        {
                            CompanyId = App.Settings.lastcompanyid,
                        };
                        cyclecount.Warehouse = new WarehouseMini()
                        {
                            WarehouseId = App.LoggedInUser.whid,
                            WarehouseName = WarehouseDataAccess.GetWarehouse(App.LoggedInUser.whid).whname
                        };
                        cyclecount.User = new UserMini()
                        {
                            UserId = App.LoggedInUser.userid,
                            UserName = App.LoggedInUser.userloginname,
                        };
                        cyclecount.Claimed = false;
                        cyclecount.DateStarted = DateTime.Now;
                        cyclecount.InProgress = true;
                        cyclecount.Completed = false;
                        cyclecount.Approved = false;
                        cyclecount.CompletedLocationCount = 0;
                        cyclecount.MadeOffline = true;

                        List<CycleCountLocation> cclocList = new List<CycleCountLocation>();
                        // Locations already in a cycle count are removed from the list before
                        // building. When Find returns no match, List.Remove of null removes
                        // nothing.
                        List<InvLocation> loclist = LocationDataAccess.GetTreeListForIdList(locationIds);
                        foreach (var existingCCLocId in arealdyInCycleCount)
                        {
                            var toRemove = loclist.Find(i => i.ilid == existingCCLocId);
                            loclist.Remove(toRemove);
                        }

                        foreach (var location in loclist)
                        {
                            // Each inventory row at this location becomes one counted item,
                            // carrying its lot, serial and expected quantity. Found, Damaged and
                            // Anomaly start at zero.
                            List<InventoryStockAdjustItem> invstockadjustitems = InventoryDataAccess.GetSplitLocationInvItems(0).FindAll((InventoryStockAdjustItem items) => Convert.ToInt32(items.LocationId) == location.ilid);

                            List<Core.Rest.ItemMaster> imasters = new List<Core.Rest.ItemMaster>();
                            foreach (InventoryStockAdjustItem invstockadjust in invstockadjustitems)
                            {
                                Core.Data.ItemMaster itemm = ItemMasterDataAccess.GetItemMasterById(invstockadjust.IMasterId);
                                var im = new Core.Rest.ItemMaster()
                                {
                                    IMasterId = invstockadjust.IMasterId,
                                    SKU = itemm.imastersku,
                                    Description = itemm.imasterdesc,
                                    UOM = itemm.imasteruom,
                                    LotNumber = invstockadjust.LotNumber,
                                    Serial = invstockadjust.SerialNo,
                                    Expected = invstockadjust.Expected,
                                    Found = 0,
                                    Damaged = 0,
                                    Anomaly = 0,
                                    //No Barcode in StockAdjustItem
                                };
                                // DateTime.MinValue means the row has no expiry, so ExpirationDate
                                // is left unset.
                                if (invstockadjust.ExpiryDate != DateTime.MinValue)
                                {
                                    im.ExpirationDate = invstockadjust.ExpiryDate;
                                }
                                imasters.Add(im);
                            }
                            // Locations with no inventory rows are left out of the cycle count.
                            if (imasters.Count > 0)
                            {
                                CycleCountLocation tmp = new CycleCountLocation()
                                {
                                    CycleCountId = cyclecount.CycleCountId,
                                    CycleCountLocationId = 0,
                                    Completed = false,
                                    Items = imasters,
                                    Location = new LocationMini()
                                    {
                                        Id = location.ilid,
                                        Name = location.ilname,
                                    }
                                };
                                cclocList.Add(tmp);
                            }
                        }
                        // The offline cycle count is saved only when at least one location has
                        // items. Otherwise an alert is shown and Save is re-enabled.
                        if (cclocList.Count > 0)
                        {
                            cyclecount.CycleCountLocations = cclocList;
                            cyclecount.LocationCount = cclocList.Count;

                            OfflineManager.SaveCycleCountOffline(cyclecount);

                            MainThread.BeginInvokeOnMainThread(async () =>
                            {
                                await Navigation.PopModalAsync();
                            });
                        }
                        else
                        {
                            await DisplayAlert("", mCycleCountHadNoLocationsWithItems, mOk);
                            savePressed = false;
                        }

                    }
                    catch (Exception ex)
                    {
                        await DisplayAlert("", mSelectOneValidLocationForCycleCount, mOk);
                        savePressed = false;
                    }
                }
                else
                {
                    savePressed = false;
                }
            }
            else //cancel button
            {
                // Only the first Cancel tap closes the page.
                if (cancelPressed)
                    return;

                cancelPressed = true;

                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    await Navigation.PopModalAsync();
                });
            }
        }
    }
}
