/*
 * A MAUI page that lists inventory items and lets the user start a stock adjustment from one of an
 * item's stocked locations. Tapping an item fetches that item's locations split by lot, serial and
 * expiry, from the REST service or, when offline, from local data. It turns them into rows in
 * stockAdjList, attaches that collection as the item's Children and shows the rows in a modal
 * popup. Choosing a row, or pressing the unexpected-item button, opens a StockAdjustPage if the
 * user holds the stock adjustment role. The itemTapped flag blocks a second tap until the popup
 * closes, a fetch fails or the page appears again.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Core.Data;
using Core.Elements;
using Core.Rest;
using Core.Views;
using Core.Views.Elements;
using Core.Views.Elements.DataLists.Cells;
using Core.TelriLia;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;
using XLabs.Forms.Controls;

namespace Core
{

    /// <summary>
    /// The page is its own binding context and raises PropertyChanged, so the popup's list can bind
    /// to InventoryItem.Children.
    /// </summary>
    public class InventoryList : ContentPage, System.ComponentModel.INotifyPropertyChanged
    {
        private string mInventory;
        private string mCancel;
        private string mFailedToScan;
        private string mOk;
        private string mExpires;
        private string mLotNo;
        private string mSerialNo;
        private string mQTY;
        private string mStockAdjustmentError;
        private string mLocationInActiveCycleCount;

        private string offlineToRootTitle;
        private string offlineToRootMessage;
        private string offlineToRootAccept;

        /// <summary>
        /// Static, so it holds the list of whichever InventoryList was constructed last.
        /// </summary>
        public static InventoryDataListLoadable InventoryListView;
        private PopupLayout Popup;

        private DialogButton CancelBtn;

        protected Task<List<InventoryItemLocation>>? _AsyncAction;
        public InventoryLocationDataListLoadable locationList;

        public static Button loadMoreItems;
        public static Button loadPrevious;

        /// <summary>
        /// Passed to the list view in the constructor and not used anywhere else on this page.
        /// </summary>
        private InvListElementsIndex? currentElements;
        /// <summary>
        /// Set by the first item tap and read by later taps, which are ignored while it is true.
        /// CloseLocationDialog, OnAppearing and the failure paths reset it.
        /// </summary>
        private bool itemTapped;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private ActivityIndicator Spinner;
        private PopupElement? popupPage;

        private Data.InvItem invItem;

        /// <summary>
        /// Setting the property raises a change notification. Assigning the invItem field directly,
        /// as ShowLocationDialog does, raises none.
        /// </summary>
        public Data.InvItem InventoryItem
        {
            get => invItem;
            set
            {
                invItem = value;
                OnPropertyChanged("InventoryItem");
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            System.ComponentModel.PropertyChangedEventHandler? handler = PropertyChanged;
            handler?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Holds one popup's location rows. It is emptied each time the page appears and filled by
        /// ShowLocationDialog.
        /// </summary>
        public ObservableCollection<StockAdjustItem> stockAdjList { get; private set; } = new ObservableCollection<StockAdjustItem>();

        public InventoryList()
        {
            HideSoftInputOnTapped = true;
            Title = ZenStrings.Inventory;
            IPhoneManager.SetSafeZoneArea(this);
            SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);
            // Lets string binding paths such as "InventoryItem.Children" resolve against this
            // page.
            BindingContext = this;

            Spinner = new ActivityIndicator { IsRunning = false, IsVisible = false };
            Spinner.Color = App.QuaralixMode ? AppColors.QuaralixBlue : AppColors.SaveButtonBackground;

            // Must run before the connectivity check below, which reads the offlineToRoot strings
            // this fills in.
            InitLexicon();

            

            // With no internet access the page sends the user to the home page. The rest of the
            // constructor still runs.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                Classes.GenericPageRefresh.NavigateToHomePageFromCurrentPage(this, offlineToRootTitle, offlineToRootMessage, offlineToRootAccept);
            }

            var toolbarMenu = new SettingsToolBarMenu();
            toolbarMenu.AddSettingsToolBar(this);

           
            currentElements = new InvListElementsIndex();

            InventoryListView = new InventoryDataListLoadable(this, currentElements)
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill
            };

            var zeroStock = new ToolbarItem
            {
                Text = ZenStrings.IncludeZeroStockItems,
                Order = ToolbarItemOrder.Secondary
            };

            // The list view decides itself what the zero-stock toggle does.
            zeroStock.Clicked += InventoryListView.SwitchInventoryView;

            ToolbarItems.Add(zeroStock);

            // Selecting an item shows a spinner and opens its location popup. While a tap is
            // already being handled, the new selection is cleared and nothing else happens.
            InventoryListView.Table.ItemSelected += async (sender, e) =>
            {
                if (!itemTapped)
                {
                    itemTapped = true;

                    await MainThread.InvokeOnMainThreadAsync(() =>
                    {
                        // check if select item is null, meaning the list is empty and the
                        // user tapped on the load more items button
                        Spinner.IsVisible = true;
                        Spinner.IsRunning = true;

                        // In the non-null branch ShowLocationDialog is started without being
                        // awaited. It hides the spinner and clears itemTapped itself, either when
                        // the popup is pushed or when the fetch fails.
                        if (InventoryListView.Table.SelectedItem != null)
                        {
                            // grab selected item
                            InvItem imaster = (InvItem)e.SelectedItem;

                            // Clear out selection
                            InventoryListView.Table.SelectedItem = null;

                            // shows the locations of the selected item
                            ShowLocationDialog(imaster);
                        }
                        else
                        {
                            // Nothing is opened here, so the spinner and the tap guard are reset
                            // at once.
                            Spinner.IsRunning = false;
                            Spinner.IsVisible = false;
                            itemTapped = false;
                        }
                    });
                   
                }
                else
                {
                    InventoryListView.Table.SelectedItem = null;
                }
            };

            

            Popup = new PopupLayout(true);
            Spinner.HorizontalOptions = LayoutOptions.Center;
            Spinner.VerticalOptions = LayoutOptions.Center;

            // The spinner is placed inside the list view's own layout so that it shows over the
            // list.
            InventoryListView.AddWithSpan(Spinner, 0, 0, 3, 1);

            Content = InventoryListView;

            // One Close button is built once and added to each new popup layout.
            CancelBtn = new DialogButton("Close");
            CancelBtn.BackgroundColor = AppColors.ZenCharcoalGray;
            CancelBtn.TextColor = Colors.White;
            CancelBtn.VerticalOptions = LayoutOptions.End;

            // Any exception from closing the popup is swallowed.
            CancelBtn.Clicked += async (sender, e) =>
            {
                try
                {
                    CloseLocationDialog();
                }
                catch (Exception) { }

            };

            // Data loads when the content is loaded rather than in the constructor.
            Content.Loaded += (sender, e) =>
            {
                InventoryListView.LoadDataList();
                
            };

            

        }

        /// <summary>
        /// Caches localized strings in fields. mQTY ends in ": " so that a quantity can be appended
        /// to it, giving "&lt;QTY text&gt;: 5" for 5.
        /// </summary>
        private void InitLexicon()
        {
            mInventory = ZenStrings.Inventory;
            mCancel = ZenStrings.Cancel;
            mFailedToScan = ZenStrings.FailedToScan;
            mOk = ZenStrings.Ok;
            mLotNo = ZenStrings.LotNoWithColonAndTrailingSpace;
            mExpires = ZenStrings.ExpiresWithColonAndTrailingSpace;
            mSerialNo = ZenStrings.SerialNoWithColonAndTrailingSpace;
            mQTY = $"{ZenStrings.QTY}: ";
            mStockAdjustmentError = ZenStrings.StockAdjustmentError;
            // Fills the format string with the LOCATION concept and the lower-cased CYCLECOUNT
            // concept.
            mLocationInActiveCycleCount = string.Format(ZenStrings.LocationInActiveCycleCount, Lang.Lexicon.GetConcept("LOCATION"), Lang.Lexicon.GetConcept("CYCLECOUNT").ToLower());

            offlineToRootTitle = ZenStrings.OfflineCurrentPageToRootHeader;
            offlineToRootMessage = ZenStrings.OfflineCurrentPageToRootBody;
            offlineToRootAccept = ZenStrings.Ok;
        }

        /// <summary>
        /// Fetches the item's location split, builds one StockAdjustItem per entry and shows them
        /// in a modal popup with Close and, for authorized users, Add Unexpected Item buttons.
        /// </summary>
        private async void ShowLocationDialog(InvItem imaster)
        {
            // set the master invx object
            invItem = imaster;

            // make web api call to get the invx locations for this item
            List<InventoryStockAdjustItem> splitLocations = new();
            
            try
            {
                // An OfflineException falls back to the locally stored split for the same item id.
                // Any other exception shows a connection error and stops.
                splitLocations = await RestManager.GetItemLocationsSplitAsync(imaster.imasterid);
            }
            catch (OfflineException)
            {
                splitLocations = OfflineManager.GetSplitInventoryStockAdjustItems(imaster.imasterid);
            }
            catch (Exception)
            {
                itemTapped = false;
                Spinner.IsRunning = false;
                Spinner.IsVisible = false;
                await new ZenAlert(ZenStrings.Error, ZenStrings.ConnectionError, mOk, "").DisplayZenAlert();
                return;
            }
            
            var stockListTemplate = new DataTemplate(typeof(StockAdjustListCell));

            // Item-level flags such as perishable, serialized and tracklot come from the local
            // item master, not from the split entries.
            var itemMaster = Data.ItemMasterDataAccess.GetItemMasterById(imaster.imasterid);

            foreach (InventoryStockAdjustItem sai in splitLocations)
            {
                // Starts as a single empty string, so dateArray[0] is valid even when the expiry
                // date is not split.
                string[] dateArray = new string[] { "" };

                if (itemMaster.perishable != 0)
                {
                    // Keeps the text before the first space of the expiry date's string form, so
                    // "X Y" gives "X".
                    dateArray = sai.ExpiryDate.ToString().Split(' ');
                }

                // BasicItem is true only when the entry has no lot number and no serial number and
                // dateArray[0] is exactly "0000-00-00". A non-perishable item leaves dateArray[0]
                // as "", so its rows get BasicItem false. GridNeedsEditing is true when the item
                // is serialized, perishable or lot-tracked.
                stockAdjList.Add(new StockAdjustItem
                {
                    ItemId = itemMaster.imasterid,
                    Sku = itemMaster.imastersku,
                    Expected = mQTY + sai.Expected,
                    Location = sai.Location,
                    InvId = Convert.ToInt32(sai.LocationId),
                    OfflineInvItemId = sai.OfflineInvItemId,
                    LotNo = string.IsNullOrEmpty(sai.LotNumber) ? "" : $"Lot # {sai.LotNumber}",
                    Date = itemMaster.perishable == 0 ? "" : $"EXP. {dateArray[0]}",
                    ExactDate = sai.ExpiryDate,
                    Damaged = 0,
                    Found = 0,
                    Description = itemMaster.imasterdesc,
                    ItemImageSource = $"{App.Settings.webserviceurl}/customer/{App.Settings.lastcompanyid}/images/items/{itemMaster.imasterimage}",
                    SerialNo = string.IsNullOrEmpty(sai.SerialNo) ? "" : mSerialNo + sai.SerialNo,
                    BasicItem = (!string.IsNullOrEmpty(sai.LotNumber) || dateArray[0] != "0000-00-00" || !string.IsNullOrEmpty(sai.SerialNo)) ? false : true,
                    GridNeedsEditing = ((itemMaster.serialized == 0 && itemMaster.perishable == 0 && itemMaster.tracklot == 0) ? false : true),
                    Serialized = sai.Serialized,
                    TrackLot = itemMaster.tracklot != 0,
                    Perishable = itemMaster.perishable != 0,
                    ClientId = sai.ClientId,
                    ClientName = sai.ClientName,
                    Parent = imaster,
                    ItemInStock = true,
                });
            }

            // add the locations to the invx item
            imaster.Children = stockAdjList;

            // Each row is 150 units high.
            var stockList = new ListView(ListViewCachingStrategy.RetainElement)
            {
                BindingContext = this,
                ItemTemplate = stockListTemplate,
                RowHeight = 150,
                HorizontalOptions = LayoutOptions.Fill
            };
            
            // The binding is created after invItem is assigned, so when it is applied it reads
            // this item's Children.
            stockList.SetBinding(ListView.ItemsSourceProperty, "InventoryItem.Children");
            stockList.SetAppThemeColor(BackgroundColorProperty, AppColors.ListCellBackgroundEven, AppColors.ListCellBackgroundEvenDark);
            stockList.SetAppThemeColor(ListView.SeparatorColorProperty, AppColors.ListSeperator, AppColors.ListSeperatorDark);

            // Choosing a row leads to StockList_ItemSelected, which opens the adjustment page.
            stockList.ItemSelected += StockList_ItemSelected;

            // The popup's views are built and pushed on the main thread.
            MainThread.BeginInvokeOnMainThread(() =>
            {

                StackLayout popContent = new StackLayout();
                popContent.Children.Add(stockList);

                CancelBtn.HorizontalOptions = LayoutOptions.Fill;
                CancelBtn.TextColor = Colors.White;

                var btnLayout = new Grid()
                {
                    ColumnDefinitions = new ColumnDefinitionCollection()
                    {
                        new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) }
                    },
                    RowDefinitions = new RowDefinitionCollection()
                    {
                        new RowDefinition {Height = new GridLength(50, GridUnitType.Absolute) }
                    }
                };

                EnhancedButton unexpectedBtn = new EnhancedButton
                {
                    BackgroundColor = AppColors.SaveButtonBackground,
                    Text = "Add Unexpected Item",
                    HorizontalOptions = LayoutOptions.Fill
                };
                unexpectedBtn.SetAppThemeColor(Button.TextColorProperty,Colors.Black,Colors.White);
                unexpectedBtn.Pressed += (sender, e) =>
                {
                    UnexpectedBtn_Pressed(imaster);
                };

                btnLayout.Add(CancelBtn, 0, 0);
                btnLayout.Add(unexpectedBtn, 1, 0);

                // Users without the authorize-adjustments role see only the full-width Close
                // button. Other users get a two-column row with Close on the left and Add
                // Unexpected Item on the right.
                if (!UserRoleManager.CheckAuthorizeAdjustmentsRole(Data.UserDataAccess.GetAllUserRoles(App.LoggedInUser.userid)))
                {
                    popContent.Children.Add(CancelBtn);
                }
                else
                {
                    popContent.Children.Add(btnLayout);
                }

                // The spinner is hidden just before the popup is pushed. itemTapped stays true
                // until the popup is closed or the page appears again.
                Spinner.IsRunning = false;
                Spinner.IsVisible = false;

                popupPage = new PopupElement(popupView: popContent);

                // The push is not awaited.
                Navigation.PushModalAsync(popupPage);
            });
        }

        /// <summary>
        /// Opens a StockAdjustPage for an item at the user's warehouse default location, with no
        /// expected quantity, lot, serial or date. It does nothing without the stock adjustment
        /// role.
        /// </summary>
        private void UnexpectedBtn_Pressed(InvItem imaster)
        {
            if (!UserRoleManager.CheckStockAdjustmentRole())
            {
                return;
            }

            var itemMaster = Data.ItemMasterDataAccess.GetItemMasterById(imaster.imasterid);

            Data.InvLocation defaultLocation = Data.LocationDataAccess.GetDefaultLocation(App.LoggedInUser.whid);

            // BasicItem is true only when the item is neither serialized, perishable nor
            // lot-tracked, which is the inverse of GridNeedsEditing.
            StockAdjustItem unexpectedItem = new StockAdjustItem
            {
                ItemId = itemMaster.imasterid,
                Sku = itemMaster.imastersku,
                Expected = "",
                Location = defaultLocation.ilname,
                InvId = defaultLocation.ilid,
                LotNo = "",
                Date = "",
                ExactDate = DateTime.MinValue,
                Damaged = 0,
                Found = 0,
                Description = itemMaster.imasterdesc,
                ItemImageSource = $"{App.Settings.webserviceurl}/customer/{App.Settings.lastcompanyid}/images/items/{itemMaster.imasterimage}",
                SerialNo = "",
                BasicItem = (itemMaster.serialized != 0 || itemMaster.perishable != 0 || itemMaster.tracklot != 0) ? false : true,
                GridNeedsEditing = (itemMaster.serialized == 0 && itemMaster.perishable == 0 && itemMaster.tracklot == 0) ? false : true,
                Serialized = itemMaster.serialized != 0,
                Perishable = itemMaster.perishable != 0,
                TrackLot = itemMaster.tracklot != 0,
                ClientId = itemMaster.clientid.ToString(),
                ClientName = "",
                Parent = imaster,
                ItemInStock = true,
            };

            invItem = imaster;
         
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                // The second argument is true here and false in StockList_ItemSelected, which
                // opens an existing location row.
                await Navigation.PushModalAsync(new StockAdjustPage(unexpectedItem, true));
            });
        }

        /// <summary>
        /// Opens a StockAdjustPage for the chosen location row. The row's selection is cleared
        /// either way so it can be chosen again.
        /// </summary>
        private async void StockList_ItemSelected(object? sender, SelectedItemChangedEventArgs e)
        {
            if (sender is not ListView list)
            {
                return;
            }

            // Ignores null selections, such as the one raised when the selection is cleared below.
            if (e.SelectedItem is not StockAdjustItem)
            {
                return;
            }

            StockAdjustItem stockAdjustItem = (StockAdjustItem)e.SelectedItem;

            if (stockAdjustItem == null)
            {
                return;
            }

            // check for role auth
            if (!UserRoleManager.CheckStockAdjustmentRole())
            {
                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    list.SelectedItem = null;
                });
                return;
            }

            MainThread.BeginInvokeOnMainThread(async () =>
            {
                // The selection is cleared only after the modal push has finished.
                await Navigation.PushModalAsync(new StockAdjustPage(stockAdjustItem, false));
                list.SelectedItem = null;
            });
        }

        protected override void OnSizeAllocated(double width, double height)
        {
           
            base.OnSizeAllocated(width, height);

         
           
        }

        /// <summary>
        /// Each time the page appears it resets the tap guard, empties the previous popup's rows
        /// and clears any leftover list selection. It then subscribes to "DisplayAlert" messages
        /// from the list view, which show a failed-to-scan alert.
        /// </summary>
        protected override void OnAppearing()
        {
            itemTapped = false;
            stockAdjList.Clear();
            try
            {
                // Errors from clearing the selection are ignored.
                InventoryListView.Table.SelectedItem = null;
            }
            catch (Exception){}
           
            // This subscription is removed in OnDisappearing, so the alert is shown only while the
            // page is visible.
            MessagingCenter.Subscribe<InventoryDataListLoadable>(this, "DisplayAlert", (sender) =>
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    var confirmation = new ZenAlert("", $"{mFailedToScan}", $"{mOk}", "");
                    await confirmation.DisplayZenAlert();
                });
            });
        }

        /// <summary>
        /// Clears the tap guard at once, then dismisses the popup layout and closes the popup
        /// element on the main thread.
        /// </summary>
        private void CloseLocationDialog()
        {
            itemTapped = false;
            MainThread.BeginInvokeOnMainThread(() =>
            {
                
                Popup.DismissPopup();
                popupPage.ClosePopupElement();
            });
        }

        /// <summary>
        /// Resets the list view's static PressedOnce flag and removes the "DisplayAlert"
        /// subscription added in OnAppearing.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            InventoryDataListLoadable.PressedOnce = false;
            MessagingCenter.Unsubscribe<InventoryDataListLoadable>(this, "DisplayAlert");

        }
    }
    }
