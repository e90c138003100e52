/*
 * Builds a page for creating or editing a transfer order request. A searchable item combo box
 * (typed text, a scanned "IM+" code, or a dropdown pick) adds lines to toRequestItems or filters
 * the list down to one line, and tapping a line opens a popup that sets its request count. The
 * constructor chooses how to fill the list: lines of an existing receive or request through
 * GetItems, under-par items through GetItemsUnderPar, or nothing. Submit then takes one of three
 * paths: it creates a new request through RestManager, edits an incoming request through
 * RestManager, or replaces the locally stored outgoing request. After any of these it saves
 * receives offline and pops the page. pageButtonTapped guards both page buttons, and
 * comboBoxItemSelected lets the debounced text handler skip one pass after a dropdown pick.
 */
using Core.Data;
using Core.Elements;
using Core.Helpers;
using Core.Rest;
using ItemMaster = Core.Data.ItemMaster;
using Core.Views.Elements;
using Core.Views.Elements.DataLists.Cells;
using Sentry;
using System.ComponentModel;
using ZXing.Net.Maui;

namespace Core.Views
{
    /// <summary>
    /// Also declares INotifyPropertyChanged and its PropertyChanged event; no code in this class
    /// raises the event.
    /// </summary>
    public class TransferOrderRequestDetailPage : ContentPage, INotifyPropertyChanged
    {
        /// <summary>
        /// The other warehouse in the request. A new request uses it as origin, and it is passed
        /// with the user's warehouse to the par, stock and warehouse-item queries.
        /// </summary>
        int warehouseId;
        bool autoReplenish;

        /// <summary>
        /// Set by either page button and never cleared, so the page accepts only one Cancel or
        /// Submit; later taps do nothing.
        /// </summary>
        bool pageButtonTapped;

        /// <summary>
        /// Set by ItemMasterComboBox_ItemSelected. The next debounced text pass that gets past its
        /// delay clears it and returns early.
        /// </summary>
        bool comboBoxItemSelected;

        /// <summary>
        /// Loaded once in the constructor for the user's warehouse and warehouseId. It supplies par
        /// level, in-stock and available quantity when lines are built; an item without an entry
        /// gets 0 for each.
        /// </summary>
        List<ItemMasterWh> itemMasterWhs;
        ImprovedComboBox<ComboBoxListData> comboBox;
        Image barcode;
        Grid searchGrid;
        /// <summary>
        /// Its ItemsSource is usually toRequestItems. It is swapped to a one-element list to show a
        /// single matched line, and set back when the search is cleared or a new line is added.
        /// </summary>
        CollectionView ReplenishItemsView;
        List<ItemMaster> itemMasters;
        /// <summary>
        /// Holds every request line. Submit reads this list, not whatever the list view currently
        /// shows.
        /// </summary>
        ZenObservableCollection<OfflineTransferOrderRequestItems> toRequestItems;
        TransferOrderRequest toRequest;
        TransferOrderReceive toReceive;
        DateTime requiredBy;

        EnhancedButton pageCancelButton;
        EnhancedButton pageSaveButton;

        string mSubmit;
        string mWarehouseTransferOrder;
        string mOk;
        string mCancel;
        string mFailedToScan;
        string mPermissionDenied;
        string mDenied;
        string mTransferOrderRequestErrorHeader;
        string mTransferOrderRequestErrorBody;
        string mSave;
        string mAdjustExpectedValueForSku;
        string mRequest;

        ActivityIndicator activityIndicator;
        Editor notes;
        /// <summary>
        /// Debounce token for the search text. Each text change cancels the previous one, so only
        /// the last change within 300 ms does any work.
        /// </summary>
        CancellationTokenSource _textChangedCTS;


        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Filled by the two loaders with the same line objects as toRequestItems; lines added
        /// through search go only into toRequestItems.
        /// </summary>
        public ZenObservableCollection<OfflineTransferOrderRequestItems> TransferRequestItems { get; set; }

        public TransferOrderRequestDetailPage(int warehouseId, bool autoReplenish, DateTime requiredBy, TransferOrderReceive toReceive, TransferOrderRequest toRequest)
        {
            HideSoftInputOnTapped = true;
            this.warehouseId = warehouseId;
            this.autoReplenish = autoReplenish;
            this.requiredBy = requiredBy;
            this.toReceive = toReceive;
            this.toRequest = toRequest;

            // Must run before Title and the buttons are set, because they read the m-prefixed
            // strings that it fills.
            InitLexicon();
            Title = mWarehouseTransferOrder;
            this.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);

            toRequestItems = new ZenObservableCollection<OfflineTransferOrderRequestItems>();
            TransferRequestItems = new ZenObservableCollection<OfflineTransferOrderRequestItems>();
            itemMasterWhs = ItemMasterWarehouseDataAccess.GetItemMasterWhByWarehouseId(App.LoggedInUser.whid, warehouseId);

            // Lost focus is routed to the text-changed handler too. Leaving the search box with
            // text in it therefore runs the exact-item lookup branch, which needs the box to be
            // unfocused.
            comboBox = new ImprovedComboBox<ComboBoxListData>(new ComboBoxActions
            {
                TextChanged = ItemMasterComboBox_TextChanged,
                SearchLostFocus = ItemMasterComboBox_TextChanged,
                SearchGainedFocus = ItemMasterComboBox_GainedFocus,
                ItemSelected = ItemMasterComboBox_ItemSelected,
            }, includeBarcode: true);
            comboBox.SearchBar.Placeholder = TelriLia.ZenStrings.ScanOrSearchItems;
            comboBox.ListItems = ItemMasterDataAccess.GetItemMastersForComboBox(false);
            comboBox.SetFinalData();

            // Local helper that binds a label's text to a property of the row's
            // OfflineTransferOrderRequestItems through a format string, for example "In stock:
            // {0}" for stock.
            Label BoundLabel(string path, string format)
            {
                var label = new Label();
                label.SetBinding(Label.TextProperty, path, stringFormat: format);
                label.SetAppThemeColor(Label.TextColorProperty, Colors.Black, Colors.White);
                return label;
            }
            // Single selection is what triggers the adjust-count popup; the popup clears the
            // selection again when it closes.
            ReplenishItemsView = new CollectionView { SelectionMode = SelectionMode.Single, ItemsSource = toRequestItems };
            ReplenishItemsView.ItemTemplate = new DataTemplate(() => new VerticalStackLayout
            {
                Padding = 10,
                Children = { BoundLabel("sku", "{0}"), BoundLabel("description", "{0}"), BoundLabel("requestCount", mRequest + ": {0}"),
                    BoundLabel("stock", "In stock: {0}"), BoundLabel("stockAtRequestedWarehouse", TelriLia.ZenStrings.Origin + ": {0}") }
            });
            ReplenishItemsView.SelectionChanged += ReplenishItemsView_SelectionChanged;

            // The receive's Notes take precedence; otherwise the request's notes are used, or
            // nothing for a new request.
            notes = new Editor { Placeholder = TelriLia.ZenStrings.NotesWithColon, HeightRequest = 80, Text = toReceive != null ? toReceive.Notes : toRequest?.notes };
            notes.SetAppThemeColor(Editor.TextColorProperty, Colors.Black, Colors.White);
            pageCancelButton = new EnhancedButton { Text = mCancel, TextColor = Colors.White, BackgroundColor = AppColors.CancelButtonBackground };
            pageCancelButton.Clicked += async (s, e) =>
            {
                // Shares the flag with Submit, so after either button is tapped the other is
                // ignored too.
                if (pageButtonTapped)
                    return;
                pageButtonTapped = true;
                await Navigation.PopAsync();
            };
            pageSaveButton = new EnhancedButton { Text = mSubmit, TextColor = Colors.White, BackgroundColor = AppColors.SaveButtonBackground };
            pageSaveButton.Clicked += PageSaveButton_Clicked;
            activityIndicator = new ActivityIndicator { Color = AppColors.SaveButtonBackground, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };

            // Four rows: search box, list (takes the remaining height), notes, and buttons. The
            // activity indicator spans all rows and both columns so it sits centred over the whole
            // page.
            var content = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions = { new ColumnDefinition(), new ColumnDefinition() },
                Padding = new Thickness(10),
                RowSpacing = 10,
                ColumnSpacing = 10
            };
            content.AddWithSpan(comboBox, 0, 0, 1, 2);
            content.AddWithSpan(ReplenishItemsView, 1, 0, 1, 2);
            content.AddWithSpan(notes, 2, 0, 1, 2);
            content.Add(pageCancelButton, 0, 3);
            content.Add(pageSaveButton, 1, 3);
            content.AddWithSpan(activityIndicator, 0, 0, 4, 2);
            Content = content;

            // Editing an existing receive or request takes precedence over autoReplenish. The
            // loaders are started without being awaited, so the list fills after the page is
            // shown.
            if (toReceive != null || toRequest != null)
                _ = GetItems();
            else if (autoReplenish)
                _ = GetItemsUnderPar();
        }

        /// <summary>
        /// Caches localized strings. The error and title strings format in a lexicon concept; the
        /// error body uses its lowercased form.
        /// </summary>
        public void InitLexicon()
        {
            mFailedToScan = TelriLia.ZenStrings.FailedToScan;
            mOk = TelriLia.ZenStrings.Ok;
            mPermissionDenied = TelriLia.ZenStrings.PermissionDeniedHeader;
            mDenied = TelriLia.ZenStrings.CameraPermissionBody;
            mSubmit = TelriLia.ZenStrings.Submit;
            mCancel = TelriLia.ZenStrings.Cancel;
            mSave = TelriLia.ZenStrings.Save;
            mTransferOrderRequestErrorHeader = string.Format(TelriLia.ZenStrings.TransferOrderRequestErrorHeader, Lang.Lexicon.GetConcept("TRANSFERORDER"));
            mTransferOrderRequestErrorBody = string.Format(TelriLia.ZenStrings.TransferOrderRequestErrorBody, Lang.Lexicon.GetConcept("TRANSFERORDER").ToLower());
            mWarehouseTransferOrder = string.Format(TelriLia.ZenStrings.RequestWarehouseTransfer, Lang.Lexicon.GetConcept("WAREHOUSETRANSFER"));
            mAdjustExpectedValueForSku = TelriLia.ZenStrings.AdjustExpectedValueForSku;
            mRequest = TelriLia.ZenStrings.Request;
        }

        /// <summary>
        /// Spinner first, then the one-shot guard, then one of three save paths. The offline save
        /// and navigation pop at the end run on every path, including after an API error alert.
        /// </summary>
        private async void PageSaveButton_Clicked(object sender, EventArgs e)
        {
            if (pageButtonTapped)
            {
                return;
            }
            await MainThread.InvokeOnMainThreadAsync(() => activityIndicator.IsRunning = true);
            pageButtonTapped = true;
            // Neither an existing receive nor an existing request means this page is creating a
            // new request.
            var isNormalTORequest = toRequest == null && toReceive == null;
            var transferOrderRequestItems = new List<TransferOrderRequestItem>();
            if (isNormalTORequest)
            {
                // Removes lines from the list itself on the main thread, so the visible list
                // shrinks too. For example, lines with counts 5, 0 and 2 leave two lines to send.
                await MainThread.InvokeOnMainThreadAsync(() => toRequestItems.RemoveAll(i => i.requestCount == 0));

                // The request moves stock from warehouseId (origin) into the logged-in user's
                // warehouse (destination).
                var orig = WarehouseDataAccess.GetWarehouse(warehouseId);
                var dest = WarehouseDataAccess.GetWarehouse(App.LoggedInUser.whid);
                var tor = new TransferOrderRequest
                {
                    originWarehouseId = orig.whid,
                    originWarehouseName = orig.whname,
                    destinationWarehouseId = dest.whid,
                    destinationWarehouseName = dest.whname,
                    requiredBy = requiredBy,
                    offlineItems = toRequestItems.ToList(),
                    notes = notes.Text.StringContainsText() ? notes.Text : string.Empty,
                };

                // Nothing is sent when every line had a zero count. The page still saves offline
                // and closes.
                if (tor.offlineItems != null)
                {
                    if (tor.offlineItems.Count > 0)
                    {
                        await RestManager.CreateTransferOrderRequest(tor);
                    }
                }
            }
            else
            {
                // Incoming edit. Each line becomes a REST item, and only lines that came from the
                // server carry their existing id.
                if (toReceive != null)
                {
                    //Editing a Incoming TOR
                    foreach (var item in toRequestItems)
                    {
                        var rItem = new TransferOrderRequestItem()
                        {
                            itemId = item.imasterid,
                            sku = item.sku,
                            quantity = item.requestCount
                        };
                        //If the item is already in the database than it will have a non-zero id.
                        if (item.transferOrderItemId != 0)
                        {
                            rItem.id = item.transferOrderItemId;
                        }

                        transferOrderRequestItems.Add(rItem);
                    }

                    // Reloads the stored offline receive by its offline id and updates its notes
                    // and required date before both line lists are sent.
                    var offlineToReceive = TransferOrderReceiveDataAccess.GetOfflineTransferOrderReceive(0, App.Settings.lastcompanyid, toReceive.OfflineTransferOrderReceiveId);
                    offlineToReceive.Notes = notes.Text.StringContainsText() ? notes.Text : string.Empty;
                    offlineToReceive.RequiredBy = requiredBy;
                    try
                    {
                        await RestManager.EditTransferOrderRequest(offlineToReceive, transferOrderRequestItems, toRequestItems.ToList());
                    }
                    catch (ApiException ea)
                    {
                        // An API error is shown to the user, and execution then continues to the
                        // offline save and page pop.
                        await new ZenAlert(ea.Code, ea.Message, mOk).DisplayZenAlert();
                    }
                }
                else
                {
                    //Editing an Outgoing TOR.
                    foreach (var item in toRequestItems)
                    {
                        transferOrderRequestItems.Add(new TransferOrderRequestItem()
                        {
                            itemId = item.imasterid,
                            sku = item.sku,
                            quantity = item.requestCount,
                            instock = item.stock,
                            originwarehousestock = item.stockAtRequestedWarehouse,
                            parlevel = item.parLevel
                        });
                    }
                    var toLocal = new TransferOrderRequest
                    {
                        requiredBy = requiredBy,

                        TransferOrderId = "--",
                        originWarehouseId = toRequest.OriginWarehouse.WarehouseId,
                        originWarehouseName = toRequest.OriginWarehouse.WarehouseName,
                        destinationWarehouseId = toRequest.DestinationWarehouse.WarehouseId,
                        destinationWarehouseName = toRequest.DestinationWarehouse.WarehouseName,
                        items = transferOrderRequestItems,
                        notes = notes.Text.StringContainsText() ? notes.Text : string.Empty
                    };
                    // The old stored request is deleted before the new one is saved under its
                    // place. Any exception from either call is reported at Info level and does not
                    // stop the page from closing.
                    try
                    {
                        //Delete local TO Request.
                        TransferOrderRequestDataAccess.DeleteTransferOrderRequestById(toRequest.OfflineRequestId);
                        TransferOrderRequestDataAccess.SaveTransferOrderRequest(toLocal);
                    }
                    catch (Exception exception)
                    {
                        await App.ReportException(exception, "Failed to delete and save TORequest", 0d, SentryLevel.Info);
                    }
                }
            }
            // Runs after every save path, whatever the outcome above.
            await OfflineManager.SaveTransferOrderReceivesOffline();
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                activityIndicator.IsRunning = false;
                // Pops through the application's main page navigation. pageButtonTapped stays
                // true, so this instance accepts no further taps.
                _ = Application.Current?.MainPage?.Navigation.PopAsync();
            });
        }

        /// <summary>
        /// Opens a modal popup to set the tapped line's request count. Its buttons each pop the
        /// modal and clear the list selection.
        /// </summary>
        private async void ReplenishItemsView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing SelectedItem raises this event again with an empty selection; returning
            // here stops the popup from reopening.
            if (e.CurrentSelection.Count == 0)
            {
                return;
            }

            var item = (OfflineTransferOrderRequestItems)e.CurrentSelection[0];

            // Per-popup guard, so Cancel and Save together act only once.
            var buttonPressed = false;
            var adjustRequestTitle = new Label { Text = string.Format(mAdjustExpectedValueForSku, item.sku), FontSize = 20,  HorizontalOptions = LayoutOptions.Center};
            adjustRequestTitle.SetAppThemeColor(Label.TextColorProperty, Colors.Black, Colors.White);
            var itemPicker = new ItemPicker(false, false);
            // Caps the entry at 1,000,000; the current count is pre-filled.
            itemPicker.PickerEntry.Max = 1000000;
            itemPicker.PickerEntry.Text = item.requestCount.ToString();
            var adjustCancelButton = new EnhancedButton
            {
                BackgroundColor = AppColors.CancelButtonBackground,
                Text = mCancel,
                TextColor = Colors.Black,
                HorizontalOptions = LayoutOptions.Fill

            };
            adjustCancelButton.Clicked += async (s, requestCancelEvent) =>
            {
                if (buttonPressed)
                {
                    return;
                }
                buttonPressed = true;
                await Navigation.PopModalAsync();
                MainThread.BeginInvokeOnMainThread(() => ReplenishItemsView.SelectedItem = null);
            };
            var adjustSaveButton = new EnhancedButton
            {
                BackgroundColor = AppColors.SaveButtonBackground,
                Text = mSave,
                TextColor = Colors.White,
                HorizontalOptions = LayoutOptions.Fill
            };
            
            adjustSaveButton.Clicked += async (s, requestSaveEvent) =>
            {
                if (buttonPressed)
                {
                    return;
                }
                buttonPressed = true;
                item.requestCount = Convert.ToDouble(itemPicker.PickerEntry.Text);
                await Navigation.PopModalAsync();
                // Deselects after closing, so tapping the same line again raises SelectionChanged.
                MainThread.BeginInvokeOnMainThread(() => ReplenishItemsView.SelectedItem = null);
            };
            var buttonLayout = new HorizontalStackLayout
            {
                HorizontalOptions = LayoutOptions.Fill,
                Children = { adjustCancelButton, adjustSaveButton}
            };

            var adjustRequestLayout = new VerticalStackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                Children = { adjustRequestTitle, itemPicker, buttonLayout},
            };

            var adjustRequestView = new PopupElement(adjustRequestLayout, true, true);


            await Navigation.PushModalAsync(adjustRequestView);
        }

        /// <summary>
        /// Debounced search handler. For example, typing "abc" quickly raises three calls; the
        /// first two are cancelled during their 300 ms delay and return, and only the last
        /// continues.
        /// </summary>
        private async void ItemMasterComboBox_TextChanged(object sender, EventArgs e)
        {
            var bar = (ZenSearchEntry)sender;
            // The dropdown is shown only while the search box has focus.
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
            // Swallows the one text pass that follows a dropdown pick.
            if (comboBoxItemSelected)
            {
                comboBoxItemSelected = false;
                return;
            }
            // Empty text restores the full dropdown data and the full request list.
            if (string.IsNullOrWhiteSpace(bar.Text))
            {
                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    comboBox.ListItems = comboBox.AllData;
                    ReplenishItemsView.ItemsSource = toRequestItems;
                });
            }
            else if (bar.Text.StartsWith("IM+"))
            {
                var modifiedText = bar.Text.Substring(3,bar.Text.Length- 3);
                //if it's a qr code with an im+, we get the responding item, so only the sku remains and no im+.
                try
                {
                    var itemMaster = ItemMasterDataAccess.GetItemMasterById(Convert.ToInt32(modifiedText));
                    bar.Text = itemMaster.imastersku;
                }
                catch (Exception)
                {
                    // A parse or lookup failure is swallowed; on both branches the method then
                    // ends.
                    if (!bar.IsFocused)
                    {
                        return;
                    }
                }
            }
            else
            {
                // Filtering compares lowercased text.
                var textToLower = bar.Text.ToLower();
                //show all the items in combobox, including incorrect ones, to find if something gets selected.
                if (bar.IsFocused)
                {
                    // While typing, only the dropdown contents change.
                    await MainThread.InvokeOnMainThreadAsync(() => comboBox.ListItems = ItemMasterDataAccess.GetFilteredItems(textToLower, false));
                }
                else
                {
                    //this is a sku item
                    var result = ItemMasterDataAccess.GetItemByFilter(textToLower, true);
                    if (result != null)
                    {
                        var filteredInvItems = new List<OfflineTransferOrderRequestItems>();
                        // A line already present is shown on its own instead of being added twice.
                        var existingItem = toRequestItems.Find(im => im.imasterid == result.imasterid);

                        if (existingItem != null)
                        {
                            filteredInvItems.Add(existingItem);
                            await MainThread.InvokeOnMainThreadAsync(() => ReplenishItemsView.ItemsSource = filteredInvItems);
                        }
                        else
                        {
                            // In-stock comes from the user's warehouse inventory; origin stock and
                            // par level come from the cached warehouse-item record.
                            var stock = InventoryDataAccess.GetInventoryFromWarehouse(App.LoggedInUser.whid, result.imasterid);
                            var atWarehouseQuantity = InventoryDataAccess.GetInventoryFromWarehouse(warehouseId, result.imasterid);
                            var itemMasterWh = itemMasterWhs.Find(imwh => imwh.imasterid == result.imasterid);
                            var parLevel = itemMasterWh != null ? itemMasterWh.parlevel : 0;
                            var atRequestedWarehouseStock = itemMasterWh != null ? itemMasterWh.availableqty : 0;
                            // New lines go to the top and the full list is shown again.
                            toRequestItems.Insert(0, new OfflineTransferOrderRequestItems
                            {
                                imasterid = result.imasterid,
                                description = result.imasterdesc,
                                sku = result.imastersku,
                                parLevel = parLevel,
                                stock = stock,
                                stockAtRequestedWarehouse = atRequestedWarehouseStock,
                                iMasterImage = result.imasterimage
                            });
                            await MainThread.InvokeOnMainThreadAsync(() => ReplenishItemsView.ItemsSource = toRequestItems);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Inserts each missing entry into ListItems at its ordinal position by RowText. It finds
        /// the first entry that sorts after the new one, appends the new one, and moves it to that
        /// index. For example, with [Apple, Cherry], Banana finds Cherry at 1, is appended at 2,
        /// and is moved to 1. With no later entry, it stays at the end.
        /// </summary>
        private void AddBack_ItemMasters(IEnumerable<ComboBoxListData> filteredData)
        {
            foreach (var item in filteredData)
            {
                if (!comboBox.ListItems.Contains(item))
                {
                    int prevIndex = comboBox.ListItems.IndexOf(comboBox.ListItems.Find(x => string.Compare(x.RowText, item.RowText, StringComparison.Ordinal) > 0));
                    comboBox.ListItems.Add(item);
                    int postIndex = comboBox.ListItems.IndexOf(item);
                    if (prevIndex >= 0)
                    {
                        comboBox.ListItems.Move(postIndex, prevIndex);
                    }
                }
            }
        }

        private async void ItemMasterComboBox_GainedFocus(object sender, EventArgs e)
        {
            // Clears any selection left in the dropdown when the search box is focused again.
            if (comboBox.DropDown.SelectedItem != null)
            {
                comboBox.DropDown.SelectedItem = null;
            }
            var bar = (ZenSearchEntry)sender;
            // With an empty box the full list is shown. Focus is taken off the combo box and its
            // dropdown and put back on the search bar.
            if (string.IsNullOrEmpty(bar.Text) || string.IsNullOrWhiteSpace(bar.Text))
            {
                //collectionview shows all
                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    ReplenishItemsView.ItemsSource = toRequestItems;
                    comboBox.Unfocus();
                    comboBox.DropDown.Unfocus();
                    comboBox.SearchBar.Focus();
                });
            }

        }

        /// <summary>
        /// Handles a dropdown pick. It sets comboBoxItemSelected first so that the text pass caused
        /// by the pick is skipped.
        /// </summary>
        private async void ItemMasterComboBox_ItemSelected(object sender, EventArgs e)
        {
            comboBoxItemSelected = true;
            try
            {
                var itemSelected = (ComboBoxListData)comboBox.DropDown.SelectedItem;
                var itemMaster = ItemMasterDataAccess.GetItemMasterById(itemSelected.Id);
                var filteredInvItems = new List<OfflineTransferOrderRequestItems>();
                // An existing line is shown alone; otherwise a new line is built.
                var existingItem = toRequestItems.Find(im => im.imasterid == itemMaster.imasterid);
                if (existingItem != null)
                {
                    filteredInvItems.Insert(0, existingItem);
                    await MainThread.InvokeOnMainThreadAsync(() => ReplenishItemsView.ItemsSource = filteredInvItems);
                }
                else
                {
                    var itemMasterWh = itemMasterWhs.Find(imwh => imwh.imasterid == itemMaster.imasterid);
                    var parLevel = itemMasterWh != null ? itemMasterWh.parlevel : 0;
                    var atRequestedWarehouseStock = itemMasterWh != null ? itemMasterWh.availableqty : 0;
                    // Here in-stock comes from the warehouse-item record, whereas the typed-SKU
                    // path reads it from InventoryDataAccess.
                    var stock = itemMasterWh != null ? itemMasterWh.instock : 0;
                    var newItem = new OfflineTransferOrderRequestItems
                    {
                        imasterid = itemMaster.imasterid,
                        description = itemMaster.imasterdesc,
                        sku = itemMaster.imastersku,
                        parLevel = parLevel,
                        stock = stock,
                        stockAtRequestedWarehouse = atRequestedWarehouseStock,
                        iMasterImage = itemMaster.imasterimage
                    };
                    await MainThread.InvokeOnMainThreadAsync(() =>
                    {
                        // Insert and source reset run together on the main thread, so the new line
                        // appears at the top of the full list.
                        toRequestItems.Insert(0, newItem);
                        ReplenishItemsView.ItemsSource = toRequestItems;
                    });
                }
                await MainThread.InvokeOnMainThreadAsync(() => comboBox.Unfocus());
            }
            catch (Exception) { }
            await MainThread.InvokeOnMainThreadAsync(() => comboBox.DropDown.SelectedItem = null);
        }

        /// <summary>
        /// Fills both collections with the items that the par query returns for the user's
        /// warehouse and warehouseId, in a single main-thread call.
        /// </summary>
        private async Task GetItemsUnderPar()
        {
            var itemsUnderPar = ItemMasterWarehouseDataAccess.GetUnderParItems(App.LoggedInUser.whid, warehouseId);
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                toRequestItems.AddRange(itemsUnderPar);
                TransferRequestItems.AddRange(itemsUnderPar);
            });
        }
        /// <summary>
        /// Builds lines for an existing receive or request. Each line is added to both collections
        /// on the main thread.
        /// </summary>
        private async Task GetItems()
        {
            var requestItems = new List<OfflineTransferOrderRequestItems>();
            var company_id = App.Settings.lastcompanyid;
            if (toReceive != null)
            {
                // Each receive item keeps its server item id and offline item id. Submit checks
                // the server id to decide whether a line carries an id.
                foreach (var item in toReceive.Items)
                {
                    var itemLocal = ItemMasterDataAccess.GetItemMasterById(item.ItemId);
                    var imwh = itemMasterWhs.Find(im => im.imasterid == item.ItemId);
                    var stock = imwh != null ? imwh.instock : 0;
                    // Missing warehouse-item data leaves in-stock and origin stock at 0.
                    var atRequestedWarehouse = imwh != null ? imwh.availableqty : 0;

                    var requestItem = new OfflineTransferOrderRequestItems
                    {
                        imasterid = item.ItemId,
                        sku = itemLocal.imastersku,
                        description = itemLocal.imasterdesc,
                        requestCount = item.Quantity,
                        stockAtRequestedWarehouse = atRequestedWarehouse,
                        iMasterImage = itemLocal.imasterimage,
                        transferOrderItemId = item.TransferOrderItemId,
                        offlineTransferOrderRequestItemId = item.offlineTransferOrderItemId
                    };
                    // Par level comes from the cached warehouse-item record, or 0 when the item
                    // has none.
                    if (imwh != null)
                    {
                        requestItem.stock = stock;
                        requestItem.parLevel = imwh.parlevel;
                    }
                    else
                    {
                        requestItem.stock = stock;
                        //If getting the invitem from TORResponse isn't possible, retrieve notmal par-level.
                        ItemMasterWh iM = itemMasterWhs.Find(imwh => imwh.imasterid == item.ItemId);
                        if (iM != null)
                        {
                            requestItem.parLevel = iM.parlevel;
                        }
                        else
                        {
                            requestItem.parLevel = 0;
                        }
                    }

                    await MainThread.InvokeOnMainThreadAsync(() =>
                    {
                        toRequestItems.Add(requestItem);
                        TransferRequestItems.Add(requestItem);
                    });
                }
            }
            else
            {
                var warehouseId = toRequest.OriginWarehouse.WarehouseId;
                // Stored lines are loaded by the request's offline id.
                requestItems = TransferOrderRequestDataAccess.GetOfflineTransferOrderRequestItems(toRequest.OfflineRequestId);
                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    foreach (var requestItem in requestItems)
                    {
                        var itemLocal = ItemMasterDataAccess.GetItemMasterById(requestItem.imasterid);
                        var imwh = itemMasterWhs.Find(im => im.imasterid == requestItem.imasterid);
                        // Origin stock is refreshed from the cache when available and otherwise
                        // keeps its stored value. Image and description always come from the local
                        // item master.
                        requestItem.stockAtRequestedWarehouse = imwh != null ? imwh.availableqty : requestItem.stockAtRequestedWarehouse;
                        requestItem.iMasterImage = itemLocal.imasterimage;
                        requestItem.description = itemLocal.imasterdesc;
                        toRequestItems.Add(requestItem);
                        TransferRequestItems.Add(requestItem);
                    }
                });

            }
        }
    }
}
