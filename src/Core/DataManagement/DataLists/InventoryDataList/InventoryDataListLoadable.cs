/*
 * Presents the current warehouse's inventory as a searchable, lazily paged list, with a combo-box
 * search bar above a table bound to InventoryItems. Every load path fetches a page keyed by
 * _lastSku. A fresh load starts from an empty cursor, and a scroll to the bottom starts from the
 * last row's SKU; after each fetch the last loaded SKU becomes the next cursor. Typing filters the
 * combo box's suggestions, while leaving the bar or picking a suggestion narrows the table. An
 * item master with no inventory row opens a stock adjustment page through AddItemToStock.
 */
using System.Diagnostics;
using Core.Data;
using Core.Lang;
using Core.Rest;
using ItemMaster = Core.Data.ItemMaster;
using Core.Views;
using Core.Views.Elements.DataLists.Cells;
using CommunityToolkit.Mvvm.Messaging;
using Core.TelriLia;
using Sentry;
using Sentry.Protocol;
using XLabs.Forms.Controls;
using ZXing.Net.Maui;
using Microsoft.Maui.ApplicationModel;
using Switch = Microsoft.Maui.Controls.Switch;

namespace Core.Elements
{
    /// <summary>
    /// The grid has a zero-height first row, the search combo box in row 1 and the table filling
    /// row 2. The includeZeroStock flag and the search bar's text decide which query every reload
    /// uses.
    /// </summary>
    public class InventoryDataListLoadable : DataListLoadable<InvItem>
    {
        /// <summary>
        /// Exposes the same collection instance that the ItemsSource binding reads. This class
        /// never reassigns _InventoryItems, so Clear and AddRange on it are what refresh the table.
        /// </summary>
        public ZenObservableCollection<InvItem> InventoryItems => _InventoryItems;
        private ZenObservableCollection<InvItem> partialInvItems = new ZenObservableCollection<InvItem>();
        private ZenObservableCollection<InvItem> filteredInvItems;
        private ZenObservableCollection<InvItem> _InventoryItems = new ZenObservableCollection<InvItem>();
        /// <summary>
        /// Paging cursor. An empty value asks the data layer for the first page; any other value
        /// asks for items after that SKU. Every reload resets it to empty before fetching and sets
        /// it to the last loaded SKU afterwards.
        /// </summary>
        private string _lastSku = "";
        public const int maxPartialListAmount = 50;

        /// <summary>
        /// These are static, so all instances share them. The "Reset" subscription in the
        /// constructor sets startList to 0 and endList back to maxPartialListAmount (50).
        /// </summary>
        public static int endList = maxPartialListAmount;
        public static int startList = 0;
        public static bool ExecutedInit = false;
        public static bool PressedOnce = false;

        private string mSearchInventoryPlaceholder;
        private AutoCompleteView InventorySAYT;
        private ImprovedComboBox<ComboBoxListData> comboBox;
        private List<Data.Roles> userroles;
        private bool includeZeroStock = false;
        Switch inventoryTypeSwitch = new Switch();
        ZenGridLabel inventoryTypeLabel = new ZenGridLabel();
        /// <summary>
        /// Holds the pending debounce delay of SearchBar_TextChanged. Each new text change cancels
        /// the previous delay before starting its own.
        /// </summary>
        private CancellationTokenSource? _textChangedCTS;
        /// <summary>
        /// Set while a scroll-triggered page load runs, so that ItemAppearing firing again for the
        /// last row cannot start a second, overlapping load.
        /// </summary>
        private bool _isLazyLoading = false;
        
        public InventoryDataListLoadable(Page page, InvListElementsIndex elementsStartAndEnd) : base(ListViewCachingStrategy.RecycleElement, false)
        {
            userroles = UserDataAccess.GetAllUserRoles(App.LoggedInUser.userid);
            ClassId = "List";
            mSearchInventoryPlaceholder = ZenStrings.SearchInventoryPlaceholder;
            _Table.RowHeight = 150;
            _Header.IsVisible = false;

            // Typing and losing focus both run SearchBar_TextChanged. That method tells them apart
            // by bar.IsFocused: it only filters suggestions while the bar is focused, and reloads
            // the table once focus is gone.
            ComboBoxActions comboBoxActions = new ComboBoxActions
            {
                TextChanged = SearchBar_TextChanged,
                SearchLostFocus = SearchBar_TextChanged,
                SearchGainedFocus = SearchBar_Focused,
                ItemSelected = DropDown_ItemSelected
            };

            _Table.SetBinding(ItemsView.ItemsSourceProperty, new Binding("InventoryItems", source: this));
            _Table.MinimumHeightRequest = 100;

            // Lazy paging: when the appearing row is the current last item, the page after
            // _lastSku is fetched and appended. Example: if the table ends with SKU "B-200",
            // scrolling to that row requests items after "B-200", filtered by the search text when
            // the bar is not empty.
            _Table.ItemAppearing += async (sender, e) =>
            {
                var itemEnding = e.Item;

                // The Count > 0 check and the flag keep an empty list or an in-flight load from
                // triggering another fetch.
                if (itemEnding == InventoryItems.LastOrDefault() && InventoryItems.Count > 0 && !_isLazyLoading)
                {
                    _isLazyLoading = true;
                    var itemsToAdd = new ZenObservableCollection<InvItem>();

                    await Dispatcher.DispatchAsync(() =>
                    {
                        _Table.BeginRefresh();
                    });

                    try
                    {
                        if (!string.IsNullOrEmpty(comboBox?.SearchBar.Text))
                        {
                            itemsToAdd = await InventoryDataAccess.GetFilteredInvItems(comboBox.SearchBar.Text, _lastSku, includeZeroStock);
                        }
                        else
                        {
                            itemsToAdd = await InventoryDataAccess.GetInvItemsForCurrentWarehouse(_lastSku, includeZeroStock);
                        }
                    }
                    catch (Exception exception)
                    {
                        // On a failed fetch itemsToAdd stays the empty collection. The append
                        // below then adds nothing, and _lastSku is recomputed to its previous
                        // value.
                        await App.ReportException(exception, "Failed to lazy load inventory items");
                    }

                    try
                    {
                        // The collection is changed on the main thread because the bound table
                        // observes it.
                        await MainThread.InvokeOnMainThreadAsync(() =>
                        {
                            InventoryItems.AddRange(itemsToAdd);
                            _lastSku = InventoryItems.LastOrDefault()?.imastersku ?? "";
                        });
                    }
                    catch (Exception exception)
                    {
                        await App.ReportException(exception, "Failed to update UI after lazy loading inventory items");
                    }
                    finally
                    {
                        // Cleared in finally so that a failed load does not block later scroll
                        // loads.
                        _isLazyLoading = false;
                        await Dispatcher.DispatchAsync(() =>
                        {
                            _Table.EndRefresh();
                        });
                    }
                }
            };

            comboBox = new ImprovedComboBox<ComboBoxListData>(comboBoxActions, true);

            comboBox.HorizontalOptions = LayoutOptions.Fill;
            comboBox.VerticalOptions = LayoutOptions.Fill;
            comboBox.SearchBar.Placeholder = mSearchInventoryPlaceholder;
            comboBox.Padding = new Thickness(0, 0, 0, 5);

            _Table.SetAppThemeColor(ListView.SeparatorColorProperty, AppColors.ListSeperator, AppColors.ListSeperatorDark);
            _Table.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.ListCellBackgroundEvenDark);
            page.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);

            _Table.HorizontalOptions = LayoutOptions.Fill;
            _Table.VerticalOptions = LayoutOptions.Fill;
            _Table.HeightRequest = -1;

            // Restores the static paging bounds whenever a HomePage sends "Reset".
            MessagingCenter.Subscribe<HomePage>(this, "Reset", (sender) =>
            {
                startList = 0;
                endList = maxPartialListAmount;
            });

            _Table.ItemTemplate = new DataTemplate(typeof(InventoryItemDataListCell));
            Clear();
            // Row 0 has zero height, row 1 sizes to the combo box, and row 2 takes the remaining
            // space for the table.
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(0) });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            HorizontalOptions = LayoutOptions.Fill;
            VerticalOptions = LayoutOptions.Fill;

            Add(comboBox, 0, 1);
            Add(_Table, 0, 2);

            Padding = 20;

            // Suggestion data loads on a background thread, so the constructor returns without
            // waiting for it.
            _ = Task.Run(() =>
            {
                comboBox.ListItems = ItemMasterDataAccess.GetItemMastersForComboBox(false);
                comboBox.SetFinalData();
            });
        }

        /// <summary>
        /// Toolbar handler that toggles zero-stock items. The toolbar text names the action to
        /// take: text equal to IncludeZeroStockItems turns the flag on. The first page is then
        /// reloaded with the current search text, and the text is flipped to the opposite action.
        /// Example: tapping the include item sets includeZeroStock true, reloads, and relabels the
        /// item with ExcludeZeroStockItems.
        /// </summary>
        public async void SwitchInventoryView(object sender, EventArgs e)
        {
            var toolbar = (ToolbarItem)sender;
            // The cursor is reset before the fetch so the query starts at the first page rather
            // than after the previously loaded SKU.
            _lastSku = "";
            includeZeroStock = toolbar?.Text == ZenStrings.IncludeZeroStockItems ? true : false;
            try
            {
                await Dispatcher.DispatchAsync(() =>
                {
                    _Table.BeginRefresh();
                });
                var itemsToAdd = new ZenObservableCollection<InvItem>();
                try
                {
                    if (!string.IsNullOrEmpty(comboBox?.SearchBar.Text))
                    {
                        itemsToAdd = await InventoryDataAccess.GetFilteredInvItems(comboBox.SearchBar.Text, _lastSku, includeZeroStock);
                    }
                    else
                    {
                        itemsToAdd = await InventoryDataAccess.GetInvItemsForCurrentWarehouse(_lastSku, includeZeroStock);
                    }
                }
                catch (Exception exception)
                {
                    // On failure itemsToAdd stays empty, so the table is cleared and the toolbar
                    // label still flips.
                    await App.ReportException(exception, "Failed to get inventory after toggling switch");
                }

                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    InventoryItems.Clear();
                    InventoryItems.AddRange(itemsToAdd);
                    _lastSku = InventoryItems.LastOrDefault()?.imastersku ?? "";
                    toolbar.Text = includeZeroStock ? ZenStrings.ExcludeZeroStockItems : ZenStrings.IncludeZeroStockItems;
                });
            }
            catch (Exception exception)
            {
                await App.ReportException(exception, "Failed to update UI after toggling switch");
            }
            finally
            {
                await Dispatcher.DispatchAsync(() =>
                {
                    _Table.EndRefresh();
                });
            }
        }

        /// <summary>
        /// Set when a suggestion is picked. The next SearchBar_TextChanged run that gets past its
        /// delay then returns without reloading, which keeps the selection's result in the table.
        /// </summary>
        private bool itemSelected = false;
        /// <summary>
        /// Shows the picked item master's inventory row on its own. If the master has no row, the
        /// table is emptied and the stock adjustment page opens for it.
        /// </summary>
        private async void DropDown_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {

            // Clearing SelectedItem further down can raise this event again with a null selection,
            // and that call stops here.
            if (e.SelectedItem == null)
            {
                return;
            }

            try
            {
                var selectedItem = (ComboBoxListData)comboBox.DropDown.SelectedItem;
                // Looked up before the inventory query so that the stock adjustment branch has the
                // item master to pass on.
                var itemMaster = ItemMasterDataAccess.GetItemMasterById(selectedItem.Id);

                InvItem itemFound = null;

                await Dispatcher.DispatchAsync(() =>
                {
                    _Table.BeginRefresh();
                });

                try
                {
                    itemFound = InventoryDataAccess.GetInvItemByItemMasterId(selectedItem.Id);
                }
                catch (Exception exception)
                {
                    await App.ReportException(exception, "Failed to get inventory item from drop down");
                }

                if (itemFound != null)
                {
                    await MainThread.InvokeOnMainThreadAsync(() =>
                    {
                        itemSelected = true;
                        _InventoryItems.Clear();
                        _InventoryItems.Add(itemFound);
                        comboBox.DropDown.SelectedItem = null;
                        comboBox.Unfocus();
                        _Table.EndRefresh();
                    });
                }
                else
                {
                    await Dispatcher.DispatchAsync(() =>
                    {
                        itemSelected = true;
                        _InventoryItems.Clear();
                        comboBox.DropDown.SelectedItem = null;
                        comboBox.Unfocus();
                        _Table.EndRefresh();
                    });

                    // AddItemToStock returns without navigating when the user lacks the stock
                    // adjustment role or itemMaster is null.
                    await AddItemToStock(itemMaster);
                }
            }
            catch (Exception exception)
            {
                await App.ReportException(exception, "Failed to update UI from drop down select");
            }
        }

        /// <summary>
        /// Clears any leftover suggestion selection when the bar gains focus. With empty or
        /// whitespace text, it unfocuses the combo box and drop-down and focuses the search bar
        /// again.
        /// </summary>
        private async void SearchBar_Focused(object sender, FocusEventArgs e)
        {
            if (comboBox.DropDown.SelectedItem != null)
            {
                comboBox.DropDown.SelectedItem = null;
            }

            var bar = (ZenSearchEntry)sender;

            if (string.IsNullOrEmpty(bar.Text) || string.IsNullOrWhiteSpace(bar.Text))
            {
                await Dispatcher.DispatchAsync(() =>
                {
                    comboBox.Unfocus();
                    comboBox.DropDown.Unfocus();
                    comboBox.SearchBar.Focus();
                });
            }
        }

        /// <summary>
        /// Debounced: each call cancels the previous call's delay and waits 300 ms, so only the
        /// last call of a burst continues. Example: typing "abc" quickly starts three calls. The
        /// first two end in TaskCanceledException, and only the call that sees "abc" runs a query.
        /// </summary>
        private async void SearchBar_TextChanged(object sender, EventArgs e)
        {
            var bar = (ZenSearchEntry)sender;
            comboBox.DropDown.IsVisible = bar.IsFocused ? true : false;
            _textChangedCTS?.Cancel();
            _textChangedCTS = new CancellationTokenSource();
            var token = _textChangedCTS.Token;

            try
            {
                await Task.Delay(300, token);
            }
            catch (TaskCanceledException)
            {
                return;
            }

            // Consumes the flag set by DropDown_ItemSelected, so the selected item stays alone in
            // the table.
            if (itemSelected)
            {
                itemSelected = false;
                return;
            }

            // For empty or whitespace text, the first unfiltered page is fetched, the full
            // suggestion list is restored, and the cursor starts over.
            if (string.IsNullOrWhiteSpace(bar.Text))
            {
                _lastSku = "";
                ZenObservableCollection<InvItem> invItems;
                try
                {
                    invItems = await InventoryDataAccess.GetInvItemsForCurrentWarehouse(_lastSku, includeZeroStock);
                }
                catch (Exception exception)
                {
                    // If this fetch fails, the table keeps its current rows.
                    await App.ReportException(exception, "Failed to load inventory after clearing search");
                    return;
                }


                await Dispatcher.DispatchAsync(() =>
                {
                    _Table.BeginRefresh();
                    comboBox.ListItems = comboBox.AllData;
                    InventoryItems.Clear();

                    InventoryItems?.AddRange(invItems);
                    _lastSku = InventoryItems?.LastOrDefault()?.imastersku ?? "";
                    _Table.EndRefresh();
                });
            }
            else if (bar.Text.StartsWith("IM+"))
            {
                // Text starting with "IM+" carries an item master id; for example, "IM+42" gives
                // "42". The bar's text is replaced by that item master's SKU, and as a text change
                // this can run the handler again. If the id does not parse or the lookup fails,
                // the catch leaves the text as typed.
                string id = bar.Text.Substring(3, bar.Text.Length - 3);
                try
                {
                    var itemMaster = ItemMasterDataAccess.GetItemMasterById(Convert.ToInt32(id));
                    bar.Text = itemMaster.imastersku;
                }
                catch (Exception)
                {
                    if (!bar.IsFocused)
                    {
                        return;
                    }
                }
            }
            else
            {
                // Lower-cased once and used by both queries below.
                var textToLower = bar.Text.ToLower();

                // While the bar is focused, only the suggestions are filtered and the table is
                // left untouched.
                if (bar.IsFocused)
                {
                    var comboBoxFilteredItems = await Task.Run(() =>
                        ItemMasterDataAccess.GetFilteredItems(textToLower, false)
                    );

                    await Dispatcher.DispatchAsync(() =>
                    {
                        comboBox.ListItems = comboBoxFilteredItems;
                    });
                }
                else
                {
                    // Focus gone means the search is committed. The table reloads only when the
                    // text resolves to an item master, and the stock adjustment page opens if that
                    // master has no inventory row.
                    var result = await Task.Run(() =>
                        ItemMasterDataAccess.GetItemByFilter(textToLower, true)
                    );

                    if (result != null)
                    {
                        _lastSku = "";
                        var invItems = await InventoryDataAccess.GetFilteredInvItems(textToLower, _lastSku, includeZeroStock);

                        await Dispatcher.DispatchAsync(() =>
                        {
                            _Table.BeginRefresh();
                            InventoryItems.Clear();
                            InventoryItems.AddRange(invItems);
                            _lastSku = InventoryItems.LastOrDefault()?.imastersku ?? "";
                            _Table.EndRefresh();
                        });

                        var itemFound = await Task.Run(() =>
                            InventoryDataAccess.GetInvItemByItemMasterId(result.imasterid)
                        );

                        if (itemFound == null)
                        {
                            await AddItemToStock(result);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Full reload of the first page: it clears the search text, replaces the table contents
        /// and resets the cursor. A failed fetch still clears the table, because itemsToAdd falls
        /// back to an empty collection.
        /// </summary>
        public override async Task LoadDataListAsync()
        {
            ZenObservableCollection<InvItem> itemsToAdd;

            await Dispatcher.DispatchAsync(() =>
            {
                _Table.BeginRefresh();
            });

            try
            {
                 _lastSku = "";

                itemsToAdd = await InventoryDataAccess.GetInvItemsForCurrentWarehouse(_lastSku, includeZeroStock);
                
            }
            catch (Exception exception)
            {
                itemsToAdd = new ZenObservableCollection<InvItem>();
                await App.ReportException(exception, "Failed To Load InvItems Initially");
            }

            try
            {
                await Dispatcher.DispatchAsync(() =>
                {
                    comboBox.SearchBar.Text = "";
                    if (_InventoryItems != null)
                    {

                        InventoryItems.Clear();
                    }

                    InventoryItems.AddRange(itemsToAdd);
                    
                    _lastSku = InventoryItems.LastOrDefault()?.imastersku ?? "";
                });
            }
            catch (Exception exception)
            {
                await App.ReportException(exception);
            }
            finally
            {
                await Dispatcher.DispatchAsync(() =>
                {
                    _Table.EndRefresh();
                });
            }
        }


        /// <summary>
        /// Opens the stock adjustment page for item at the user's default warehouse location. The
        /// found count is preset to imuom.quantity, or to 1 without a unit of measure. Nothing
        /// happens without the stock adjustment role or with a null item.
        /// </summary>
        public async Task AddItemToStock(ItemMaster item, ItemMasterUom imuom = null)
        {
            if (!UserRoleManager.CheckStockAdjustmentRole() || item == null) return;

            // The default location of the logged-in user's warehouse supplies both the location
            // name and InvId.
            var defaultLoc = LocationDataAccess.GetDefaultLocation(App.LoggedInUser.whid);

            // BasicItem is true only when serialized, perishable and tracklot are all 0, and
            // GridNeedsEditing is always its opposite. Example: a perishable item gives BasicItem
            // false and GridNeedsEditing true. The image URL joins the web service URL, the last
            // company id and the item's image name.
            var sai = new StockAdjustItem
            {
                ItemId = item.imasterid,
                Sku = item.imastersku,
                Expected = "",
                Location = defaultLoc.ilname,
                InvId = defaultLoc.ilid,
                LotNo = "",
                Date = "",
                ExactDate = DateTime.MinValue,
                Damaged = 0,
                Found = imuom != null ? imuom.quantity : 1,
                Description = item.imasterdesc,
                ItemImageSource =
                    $"{App.Settings.webserviceurl}/customer/{App.Settings.lastcompanyid}/images/items/{item.imasterimage}",
                BasicItem = (item.serialized != 0 || item.perishable != 0 || item.tracklot != 0) ? false : true,
                GridNeedsEditing = (item.serialized == 0 && item.perishable == 0 && item.tracklot == 0) ? false : true,
                Serialized = item.serialized == 0 ? false : true,
                Perishable = item.perishable == 0 ? false : true,
                TrackLot = item.tracklot == 0 ? false : true,
                ClientId = item.clientid.ToString(),
                ClientName = "",
                ItemInStock = false,
                SerialNo = "",
            };

            // Pushed on the main thread because callers such as SearchBar_TextChanged reach this
            // method after awaiting background work.
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                await Navigation.PushModalAsync(new StockAdjustPage(sai, true));
            });
        }
    }
}
