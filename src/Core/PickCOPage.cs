/*
 * Drives picking of one customer order: the user claims the order, scans or searches items, enters
 * quantities in popups, and confirms the picks to the server, or to local storage when offline.
 * The constructor builds the page and starts loading the order's allocation rows into
 * CustomerOrderItemList. Search text flows through a 300 ms debounced handler into
 * CheckItemsPicked, which selects the first matching row with quantity left. That selection fires
 * either the quantity dialog (DetailDialog, then SavePickItem) or a one-unit pick (PickOneToOne),
 * depending on the one-to-one scanning setting, while alternate unit-of-measure barcodes go
 * through PickWithAltUoM. Every pick accumulates in PickedItems, ConfirmPickItems uploads those
 * values, and each picking path first requires the order to be claimed.
 */
namespace Core;

using Core.Classes;
using Core.Data;
using Core.Elements;
using Core.Lang;
using Core.Rest;
using ItemMaster = Core.Data.ItemMaster;
using Core.TelriLia;
using Core.Views.Elements;
using Core.Views.Elements.DataLists.Cells;
using Core.Views;

/// <summary>
/// CustomerOrderItemList, orderSearchBar, RestOrder and ScreenMode are static, so constructing a
/// new page replaces the list, search box and order that any earlier instance was using.
/// </summary>
public class PickCOPage : ContentPage
{
    /// <summary>
    /// customerOrderNumber is only shown in the header, while customerOrderId drives loading, the
    /// claim calls and the upload. The claimed flag sets the starting claim state. restOrder's
    /// PartiallyAllocated flag chooses between the four-row and five-row layouts built below.
    /// </summary>
    public PickCOPage(int customerOrderId, string customerOrderNumber, bool claimed, ref Order restOrder)
    {
        HideSoftInputOnTapped = true;
        
        // RestOrder is kept for the claim, unclaim and confirm handlers. InitLexicon, just below,
        // must run before the offline check and the button setup, because both read the m* strings
        // it fills.
        RestOrder = restOrder;

        // Set Claim/Pick Order Lexicon
        InitLexicon();

        //Check if offline 
        //This page doesnt work when offline
        if (Connectivity.NetworkAccess != NetworkAccess.Internet)
        {
            // Navigation home is requested, but construction carries on afterwards, so the rest of
            // the page is still built when offline.
            GenericPageRefresh.NavigateToHomePageFromCurrentPage(
                this, offlineToRootTitle, offlineToRootMessage, offlineToRootAccept);
        }

        //  Set up panel and window maximum size
        IPhoneManager.SetSafeZoneArea(this);

        searchWidthSet = false;
        searchWidthReset = false;

        _Claimed = claimed;
        // The title and claim button text follow the claim state passed in. ClaimOrder and
        // UnClaimOrder swap both when the claim changes.
        Title = _Claimed ? mTitle2 : mTitle;        
        this.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);

        _CustomerOrderId = customerOrderId;
        // Picks made on this page are kept per allocation row, keyed by order item id, location
        // id, lot number and expiration date. The same item picked from two locations or two lots
        // therefore gets separate entries. Tuples compare by value, so a freshly built key tuple
        // finds an existing entry.
        PickedItems = new Dictionary<Tuple<int, int, string, DateTime?>, CustomerOrderItemPick>();
        // Holds the serials chosen in the serial popup for the open dialog. SavePickItem moves
        // them into the pick and then clears them.
        PickSerials = new ObservableList<SerialViewModelContainer>();
        CustomerOrderItemList = new PickItemDataListLoadable(customerOrderId);
        
        // The load runs on the thread pool and is not awaited, so the page finishes building
        // before the rows arrive. The table object already exists, which lets the lines below
        // attach handlers to it straight away.
        Task.Run(async () =>
        {
            await CustomerOrderItemList.LoadDataListAsync();
        });
        
        var tableItemSource = CustomerOrderItemList.Table.ItemsSource;
        // Tapping a row opens the quantity dialog directly. Selection made by code after a scan
        // instead goes through the temporary ItemSelected subscription made in SearchUnfocusTask.
        CustomerOrderItemList.Table.ItemTapped += ShowPickItemDialog;

        SettingsToolBarMenu settingsMenu = new SettingsToolBarMenu();
        settingsMenu.AddSettingsToolBar(this); 

        PageHeaderLabel lblOrderNoTag = new PageHeaderLabel(Lexicon.GetField("CUSTOMERORDER", "COFORDERNO", true)+":");
        lblOrderNoTag.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);
        PageHeaderLabel lblOrderNo = new PageHeaderLabel(customerOrderNumber);
        lblOrderNo.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);
        lblOrderNo.HorizontalTextAlignment = TextAlignment.Start;
        ClaimBtn = new SaveDialogButton(_Claimed ? mRemoveClaim : mClaim);
        // The button is disabled before the call and re-enabled by ClaimOrder or UnClaimOrder once
        // their result has been handled on the main thread, so taps while it is disabled start no
        // second request. ConfirmPickBtn is switched after the awaited call returns.
        ClaimBtn.Clicked += async (sender, e) =>
        {
            ClaimBtn.IsEnabled = false;
            if(_Claimed)
            {
                await UnClaimOrder();
                ConfirmPickBtn.IsEnabled = false;
            }
            else
            {
                await ClaimOrder();
                ConfirmPickBtn.IsEnabled = true;
            }
        };
        // The three width numbers pair with the three views in the same order: tag, order number,
        // claim button.
        InputGrid orderNoGrid = new InputGrid(new List<View>() { lblOrderNoTag, lblOrderNo, ClaimBtn }, new List<int>() { 15, 45, 40 });
        
        comboData = new ZenObservableCollection<ComboBoxListData>();

        // Losing focus reuses the text-changed handler. Leaving the search box therefore runs the
        // lookup through the unfocused branch of ItemMasterComboBox_TextChanged, which resolves
        // the text to a single item.
        orderSearchBar = new ImprovedComboBox<ComboBoxListData>(new ComboBoxActions
        {
            TextChanged = ItemMasterComboBox_TextChanged,
            SearchLostFocus = ItemMasterComboBox_TextChanged,
            SearchGainedFocus = ItemMasterComboBox_GainedFocus,
            ItemSelected = ItemMasterComboBox_ItemSelected,
            DisabledDropDown = false
        });
        orderSearchBar.SearchBar.Placeholder = ZenStrings.ScanOrSearchItems;
        
        orderSearchBar.VerticalOptions = LayoutOptions.Start;
        orderSearchBar.HorizontalOptions = LayoutOptions.Fill;
        orderSearchBar.SearchBar.HorizontalTextAlignment = TextAlignment.Start;

        CancelBtn = new CancelDialogButton(mCancel);
        CancelBtn.HorizontalOptions = LayoutOptions.Fill;
        CancelBtn.Clicked += NavBack;
        CancelBtn.BackgroundColor = AppColors.ZenCharcoalGray;
        CancelBtn.TextColor = Colors.White;
        ConfirmPickBtn = new SaveDialogButton(mConfirmPick);
        ConfirmPickBtn.HorizontalOptions = LayoutOptions.Fill;
        ConfirmPickBtn.Clicked += ConfirmPickItems;
        // Confirm stays disabled until the order is claimed. The claim button handler enables or
        // disables it after each claim or unclaim.
        ConfirmPickBtn.IsEnabled = _Claimed;
        ConfirmPickBtn.TextColor = Colors.White;
        StackLayout buttonsLayout = new StackLayout();
        buttonsLayout.Spacing = 0;
        buttonsLayout.Orientation = StackOrientation.Horizontal;
        buttonsLayout.Margin = new Thickness(0, -20, 0, 0);
        // The orange warning strip is shown only for partially allocated orders, and it is also
        // added to the grid only in that case.
        buttonsLayout.IsVisible = restOrder.PartiallyAllocated;
        Image errorIcon = new Image
        {
            Source = "partialallocationerror.png",
            HorizontalOptions = LayoutOptions.Start,
            BackgroundColor = Colors.Orange
        };
        Label errorMessage = new Label
        {
            Text = mOrderNotFullyAllocated,
            HorizontalOptions = LayoutOptions.Start,
            VerticalOptions = LayoutOptions.Center,
            BackgroundColor = Colors.Orange,
            TextColor = Colors.White,
            WidthRequest = 165,
            Padding = new Thickness(10, 5, 0, 5)
        };
        buttonsLayout.Children.Add(errorIcon);
        buttonsLayout.Children.Add(errorMessage);
        
        // Here we intialize XLabs layout.
        Popup = new XLabs.Forms.Controls.PopupLayout(true);

        // Create layout that will hold
        // the main layout of page and the
        // popup.
        Grid bottomButtonLayout = new Grid();
        bottomButtonLayout.HorizontalOptions = LayoutOptions.Fill;
        bottomButtonLayout.VerticalOptions = LayoutOptions.Center;
        bottomButtonLayout.ColumnSpacing = 10;
        bottomButtonLayout.Add(CancelBtn, 0, 0);
        bottomButtonLayout.Add(ConfirmPickBtn, 1, 0);

        // Here we are creating main layout of the
        // page ( with list view and few buttons ).
        content = new Grid();
        content.HorizontalOptions = LayoutOptions.Fill;
        content.VerticalOptions = LayoutOptions.Fill;
        content.Padding = 10;
        content.RowSpacing = 10;
        // A partially allocated order gets an extra 75-unit row for the warning strip under the
        // header. The search bar, list and buttons then move from rows 1, 2 and 3 to rows 2, 3 and
        // 4, and the star row gives the list all remaining height.
        if (restOrder.PartiallyAllocated)
        {
            content.AddRowDefinition(new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) });
            content.AddRowDefinition(new RowDefinition { Height = new GridLength(75, GridUnitType.Absolute) });
            content.AddRowDefinition(new RowDefinition { Height = GridLength.Auto });
            content.AddRowDefinition(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            content.AddRowDefinition(new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) });
        }
        else
        {
            content.AddRowDefinition(new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) });
            content.AddRowDefinition(new RowDefinition { Height = GridLength.Auto });
            content.AddRowDefinition(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            content.AddRowDefinition(new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) });
        }

        content.Add(orderNoGrid, 0, 0);
        if (restOrder.PartiallyAllocated) content.Add(buttonsLayout, 0, 1);
        content.Add(orderSearchBar, 0, restOrder.PartiallyAllocated ? 2 : 1);
        content.Add(CustomerOrderItemList, 0, restOrder.PartiallyAllocated ? 3 : 2);
        content.Add(bottomButtonLayout, 0, restOrder.PartiallyAllocated ? 4 : 3);

        // Set our layout as the main
        // content on Popup.
        Popup.Content = content;

        // Here we are creating content
        // inside popup, first line
        // is just a text that we are
        // showing on popup.
        CancelPickBtn = new PopupCancelButton(mCancel);
        // Cancel goes through ClosePickItemDialog, which also releases DetailDialog from its wait.
        CancelPickBtn.Clicked += ClosePickItemDialog;

        // Here we are creating first button from
        // bottom layout of popup.
        PickAllBtn = new PopupAllButton(mPickAll);
        PickAllBtn.SetAppThemeColor(BackgroundColorProperty, AppColors.ZenCharcoalGray, AppColors.ZenBlueGray);
        PickAllBtn.TextColor = Colors.White;
        // Pick All first writes the picker's maximum into the entry, then saves with PickAllBtn as
        // sender. That sender makes SavePickItem use the maximum as the amount and skip the typed
        // value.
        PickAllBtn.Clicked += (sender, e) =>
        {
            pickerView.PickerEntry.Text = pickerView.PickerEntry.Max.ToString();
            SavePickItem(sender, e);
        };

        // Here we are creating second
        // button from bottom layout which
        // will close the popup layout.
        PickBtn = new PopupSaveButton(mSave);
        // PickBtn and PickAltUoMBtn share SavePickItem. The alt-UoM button is recognised by sender
        // and additionally reduces uomQty.
        PickBtn.Clicked += SavePickItem;

        PickAltUoMBtn = new PopupSaveButton(mSave);
        PickAltUoMBtn.Clicked += SavePickItem;

        Content = content;  //need this to be an object field in case we need it to stay same as we add child views to it above

        //The Item Source of the order search bar can't be set up until
        //content is loaded for the first time
        Loaded += async (sender, e) =>
        {
            // Runs on every Loaded event, so the dropdown list is rebuilt from
            // ItemMasterDataAccess whenever the page loads again.
            orderSearchBar.ListItems = ItemMasterDataAccess.GetItemMastersForComboBox(true);
            orderSearchBar.SetFinalData();
        };
    }

    /**
     * Called when focus is removed from search bar upon selecting an order item in the list
     * Reapplied when the dialog box is closed
     **/
    private void SearchUnfocusTask()
    {
        // Exactly one handler is attached per call. ShowPickItemDialog is used when one-to-one
        // scanning is off or the input came from the camera, and PickOneToOne otherwise. For
        // example, with enableonetoonescanning 1 and cameraScanned false, selecting a row adds one
        // unit instead of opening the dialog. RemoveSearchUnfocusEvent detaches both handlers
        // again.
        if (App.Settings.enableonetoonescanning != 1 || cameraScanned)
        {
            CustomerOrderItemList.Table.ItemSelected += ShowPickItemDialog;
        }
        if (App.Settings.enableonetoonescanning == 1 && !cameraScanned)
        {
            CustomerOrderItemList.Table.ItemSelected += PickOneToOne;
        }
    }

    //Helper function to remove the deselect event when tapping on an ordered item in list
    private async void RemoveSearchUnfocusEvent(bool keepSearch = false)
    {
        // Handlers are removed before SelectedItem is nulled, so clearing the selection neither
        // opens a dialog nor picks a unit. Removing a handler that is not attached has no effect
        // in C#, so both removals are harmless when only one was added.
        CustomerOrderItemList.Table.ItemSelected -= ShowPickItemDialog;
        CustomerOrderItemList.Table.ItemSelected -= PickOneToOne;
        await Dispatcher.DispatchAsync(
            () =>
            {
                // keepSearch leaves the scanned text in the box. It is passed after a not-in-list
                // result and when an alternate unit exceeds the allocation.
                if (!keepSearch)
                {
                    orderSearchBar.SearchBar.Text = string.Empty;
                }

                CustomerOrderItemList.Table.SelectedItem = null;
                // The selection is cleared and focus returns to the search bar, ready for the next
                // scan.
                orderSearchBar.SearchBar.Focus();
            });
    }

    /// <summary>
    /// Play an alert depending on the message shown
    /// Used when carton is fully picked or isn't in list
    /// </summary>
    /// <param name="message">check to see if this passed message is which alert to use</param>
    private async void PlayAudioAlert(string message)
    {
        // Only mItemNotInList is told apart. Any other message takes the vibrate-and-alert branch,
        // whose alert always shows mSearchComplete and mFullyPicked whatever text was passed. The
        // not-in-list branch shows no alert here: it only resets the handlers and keeps the search
        // text.
        if (message == mItemNotInList)
        {
            RemoveSearchUnfocusEvent(true);
            cameraScanned = false;
        }
        else
        {
            try
            {
                // A failure to vibrate is swallowed, so the alert below still shows.
                Vibration.Vibrate();
            }
            catch (Exception ex)
            {
                // Feature not supported on device
            }
 

            ZenAlert fullyPicked = new ZenAlert(mSearchComplete, mFullyPicked, mOk);

            await fullyPicked.DisplayZenAlert();
            // The search text is cleared only after the alert is dismissed, because
            // DisplayZenAlert is awaited.
            orderSearchBar.SearchBar.Text = string.Empty;
            RemoveSearchUnfocusEvent();
            cameraScanned = false;
        }
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        
        //Need to reset this boolean so that the next time a serial btn is tapped it will work correctly
        //as the code checks against multiple taps
        serialScannedBtnPressed = false;
    }
    
    /// <summary>
    /// Shared by all instances. The string is also the MessagingCenter message name sent from
    /// OnSizeAllocated.
    /// </summary>
    public static string ScreenMode = "PickItemListPortrait";

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);

        // Equal width and height count as portrait. Subscribers listen per mode name, and the
        // message is sent on every size allocation, even when the mode did not change.
        if (width > height)
        {
            ScreenMode = "PickItemListLandscape";
        }
        else
        {
            ScreenMode = "PickItemListPortrait";
        }

        MessagingCenter.Send(this, ScreenMode);
    }

    #region Custom handling

    /// <summary>
    /// Called whenever SearchItemsbox text changes
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="args"></param>
    private async void SearchOrderItems(object sender, EventArgs args)
    {
        // The sender must be an EntryKeyboardToggle or the cast throws. Blank text clears the list
        // filter, an IM+ prefix is read as an item master id, and any other text filters the list,
        // alerting when no row matches.
        EntryKeyboardToggle entry = (EntryKeyboardToggle) sender;

        if (String.IsNullOrWhiteSpace(entry.Text))
        {
            CustomerOrderItemList.ClearSearch();
        }
        else if (entry.Text.StartsWith("IM+"))
        {
            // Everything after IM+ is the id, so IM+42 gives 42. A non-numeric id makes
            // Convert.ToInt32 throw; the exception is swallowed and idVal stays 0, so nothing is
            // looked up.
            string id = entry.Text.Substring(3, entry.Text.Length - 3);
            if(id != "")
            {
                int idVal = 0;
                try 
                {
                    idVal = Convert.ToInt32(id);
                }
                catch (Exception e)
                {
                }
            
                if (idVal > 0 && !entry.IsFocused) //search stores contents in temp variable that would interact with 'itemsource' instead of intial list
                {
                    // search by id
                    try
                    {
                        // A lookup happens only for a positive id while the entry is unfocused, so
                        // IM+0 does nothing. A thrown lookup is reported as not in the list.
                        ItemMaster im = ItemMasterDataAccess.GetItemMasterById(idVal);
                        if (im != null)
                        {
                            CheckItemsPicked(0, CustomerOrderItemList._Items, "ID", null, im.imasterid);
                        }
                    }
                    catch(Exception e) //Item doesn't exist or might not be in list
                    {
                        await Task.Run(() =>
                        {
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                PlayAudioAlert(mItemNotInList);
                            });
                        });
                    }
                }
            }
        }
        else if (CustomerOrderItemList.SearchOrderItems(entry.Text) < 1)
        {
            if (entry.Text == "I" || entry.Text == "IM" || entry.Text == "IM+")
            {
                //do not play audio
            }
            else
            {
                // An unfocused entry is required here too, so typing that matches nothing raises
                // no alert until focus leaves.
                if (!entry.IsFocused)// fixes alert box functionality, doesnt play an audio more than once while typing
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        PlayAudioAlert(mItemNotInList);
                    });
                }
                
            }

        }
    }
    /// <summary>
    /// Holds the cancellation source of the newest pending search. Each new keystroke cancels the
    /// previous delay, so only the last text in a burst is searched.
    /// </summary>
    private CancellationTokenSource? _textChangedCts;

    private async void ItemMasterComboBox_TextChanged(object sender, EventArgs e)
    {
        ZenSearchEntry entry = (ZenSearchEntry)sender;
        await Dispatcher.DispatchAsync(
            () =>
            {
                // The dropdown is visible only while the entry has focus.
                orderSearchBar.DropDown.IsVisible = entry.IsFocused ? true : false;
            });

        // Cancel the previous timer
        _textChangedCts?.Cancel();
        // For example, with keystrokes at 0 ms and 100 ms, the first delay is cancelled at 100 ms
        // and that call returns. The second delay completes at 400 ms and runs the search with the
        // full text.
        _textChangedCts = new CancellationTokenSource();
        var token = _textChangedCts.Token;

        // Delay the search to avoid constantly searching the database every time the user types
        try
        {
            await Task.Delay(300, token);
        }
        catch (TaskCanceledException)
        {
            // The user is still typing, so we don't want to search yet
            return;
        }
        
        if (String.IsNullOrWhiteSpace(entry.Text))
        {
            await Dispatcher.DispatchAsync(() =>
            {
                // Blank text clears the list filter and restores the full dropdown list from
                // AllData.
                CustomerOrderItemList.ClearSearch();
                orderSearchBar.ListItems = orderSearchBar.AllData;
            });
        }
        else if (entry.Text.StartsWith("IM+"))
        {
            // For IM+42 the id is 42 and the entry text is replaced with that item's SKU. An
            // unusable id throws, for example Convert.ToInt32 on bare IM+ with no digits. In that
            // case an unfocused entry resets the handlers and returns, while a focused entry is
            // left unchanged.
            string id = entry.Text.Substring(3, entry.Text.Length - 3);

            try
            {
                ItemMaster im = ItemMasterDataAccess.GetItemMasterById(Convert.ToInt32(id));
                entry.Text = im.imastersku;
            }
            catch (Exception ex)
            {
                if (!entry.IsFocused)
                {
                    RemoveSearchUnfocusEvent();
                    return;
                }
            }
        }
        else
        {
            // The lowercased text goes to the item master filters, while the alternate barcode
            // lookup further down uses the original text.
            string textToLower = entry.Text.ToLower();
            
            // While focused, only the dropdown suggestions are refreshed. Unfocused text is
            // resolved to one item, trying GetItemByFilter first, then the alternate UoM barcode
            // table, and otherwise reporting the item as not in the list.
            if (entry.IsFocused)
            {
                await Dispatcher.DispatchAsync(
                    () =>
                    {
                        orderSearchBar.ListItems = ItemMasterDataAccess.GetFilteredItems(textToLower, true);
                    });
            }
            else
            {
                
                ItemMaster? itemResult =
                    ItemMasterDataAccess.GetItemByFilter(textToLower, true);
                if (itemResult != null)
                {
                    CheckItemsPicked(0, CustomerOrderItemList._Items, "ID", null, itemResult.imasterid);
                    // Re-enable the Table, that way when other parts of this class call this collection it can be used legally
                    CustomerOrderItemList.IsEnabled = true;
                }
                else
                {
                    ItemMasterUom? imUomResult = ItemMasterUOMDataAccess.GetItemMasterUOMByAltBarcode(entry.Text);

                    if (imUomResult != null)
                    {
                        // uomQty takes the barcode's unit quantity, so a barcode whose unit
                        // quantity is 12 sets uomQty to 12. PickWithAltUoM then spreads that
                        // amount over every allocation row of the same item master.
                        fromAltUoM = true;
                        uomQty = imUomResult.quantity;

                        List<CustomerOrderItemAllocation> temp = CustomerOrderItemList._Items.FindAll(filteredItem => filteredItem.ItemMaster.IMasterId == imUomResult.imasterid);

                        PickWithAltUoM(temp);
                        // Re-enable the Table, that way when other parts of this class call this collection it can be used legally
                        CustomerOrderItemList.IsEnabled = true;
                    }
                    else
                    {
                        PlayAudioAlert(mItemNotInList);
                        CustomerOrderItemList.IsEnabled = true;
                    }
                }
            }
        }
    }

    private async void ItemMasterComboBox_GainedFocus(object sender, EventArgs e)
    {
        // A previous dropdown selection is cleared when the box regains focus.
        if (orderSearchBar.DropDown.SelectedItem != null)
        {
            await Dispatcher.DispatchAsync(
                () => { orderSearchBar.DropDown.SelectedItem = null; });
        }

        ZenSearchEntry entry = (ZenSearchEntry)sender;
        
        // With an empty box, focus is taken off the combo box and its dropdown and placed back on
        // the inner search bar.
        if (string.IsNullOrEmpty(entry.Text) || string.IsNullOrWhiteSpace(entry.Text))
        {
            await Dispatcher.DispatchAsync(
                () =>
                {
                    orderSearchBar.Unfocus();
                    orderSearchBar.DropDown.Unfocus();
                    orderSearchBar.SearchBar.Focus();
                });
        }
    }

    private async void ItemMasterComboBox_ItemSelected(object sender, EventArgs e)
    {
        try
        {
            // The chosen row's Id is used as an item master id, so the pick follows the same path
            // as a scanned IM+ id.
            ComboBoxListData? selectedItem = (ComboBoxListData)orderSearchBar.DropDown.SelectedItem;
            // The search text is cleared before the lookup starts.
            await Dispatcher.DispatchAsync(() => { orderSearchBar.SearchBar.Text = string.Empty; });
            CheckItemsPicked(0, CustomerOrderItemList._Items, "ID", null, selectedItem.Id);
        }
        catch (Exception ex)
        {
            //This to counter an annoying quirk where SelectedItem would be for an item null even when it shouldn't be
        }

        await Dispatcher.DispatchAsync(() => { orderSearchBar.Unfocus(); });
    }

    /// <summary>
    /// Linear scan from index to the end. "ID" compares item master ids, "SKU" compares SKUs
    /// ignoring case, and any other checker compares UPCs the same way. For example, ids [5, 7, 5]
    /// with index 1 and id 5 return 2; no match returns -1.
    /// </summary>
    private int FindIndexOfSku(int index, List<CustomerOrderItemAllocation> items, string checker, string? code = null,
        int id = -1)
    {
        while (index < items.Count)
        {
            switch (checker)
            {
                case "ID":
                    if (items[index].ItemMaster.IMasterId == id)
                    {
                        return index;
                    }

                    index++;
                    break;
                case "SKU":
                    if (items[index].ItemMaster.SKU.Equals(code, StringComparison.OrdinalIgnoreCase))
                    {
                        return index;
                    }

                    index++;
                    break;
                default:
                    if (items[index].ItemMaster.UPC.Equals(code, StringComparison.OrdinalIgnoreCase))
                    {
                        return index;
                    }

                    index++;
                    break;
            }
        }

        return -1;
    }

    private async void CheckItemsPicked(int index, List<CustomerOrderItemAllocation> items, string checker,
        string? code = null, int id = -1)
    {
        List<CustomerOrderItemAllocation> temp = new();
        // Narrows the rows to the scanned item: by SKU or UPC when a code is given, otherwise by
        // item master id. Because temp holds only matching rows, the ID calls made in this class
        // get the start index 0 back when anything matched, and -1 when the item is not on the
        // order, which plays the not-in-list alert.
        if (code != null)
        {
            if (checker == "SKU")
            {
                temp = items.FindAll(filteredItem =>
                    filteredItem.ItemMaster.SKU.Equals(code, StringComparison.OrdinalIgnoreCase));
            }
            else
            {
                temp = items.FindAll(filteredItem =>
                    filteredItem.ItemMaster.UPC.Equals(code, StringComparison.OrdinalIgnoreCase));
            }
        }
        else
        {
            temp = temp = items.FindAll(filteredItem => filteredItem.ItemMaster.IMasterId == id);
        }

        int amount = code == null
            ? FindIndexOfSku(index, temp, checker, null, id)
            : FindIndexOfSku(index, temp, checker, code, id);

        if (amount != -1)
        {
            // ID lookups and code lookups walk the filtered rows in the same way and differ only
            // in the field they match.
            if (checker == "ID")
            {
                ExecutePickingByID(amount, temp, id);
            }
            else
            {
                ExecutePickingByCode(amount, temp, checker, code);
            }
        }
        else
        {
            await Dispatcher.DispatchAsync(
                () =>
                {
                    PlayAudioAlert(mItemNotInList);
                });
        }
    }

    private async void ExecutePickingByCode(int index, List<CustomerOrderItemAllocation> items, string checker,
        string code)
    {
        // Walks the matching rows from index onward, recursing once per row, and selects the first
        // row with quantity left. The remainder is allocated quantity minus what this page already
        // picked for the row's key, not the row's PickedQuantity. Example: rows allocated 3 and 2,
        // with 3 already picked here for the first, give remainders 0 and 2, so the second row is
        // selected. If no row has anything left, the fully-picked alert plays.
        CustomerOrderItemAllocation item = items[index];
        Tuple<int, int, string, DateTime?> dictKey = new Tuple<int, int, string, DateTime?>(
            item.CustomerOrderItemId, item.Location.Id, item.LotNumber, item.ExpirationDate);
        double pickedItemMatch = PickedItems.ContainsKey(dictKey) ? PickedItems[dictKey].Quantity : 0;
        double amountToPick = item.AllocatedQuantity - pickedItemMatch;
        string scannedItemType = checker == "SKU" ? item.ItemMaster.SKU : item.ItemMaster.UPC;

        if (amountToPick > 0 &&
            scannedItemType.Equals(code, StringComparison.OrdinalIgnoreCase))
        {
            // SearchUnfocusTask attaches the selection handler first, so the SelectedItem
            // assignment raises ItemSelected into the dialog or the one-unit pick. While the
            // search bar is focused, the row is found but neither selected nor alerted.
            if (!orderSearchBar.IsFocused)
            {
                SearchUnfocusTask();
                CustomerOrderItemList.Table.SelectedItem = item;
            }
        }
        else
        {
            if (index + 1 < items.Count)
            {
                ExecutePickingByCode(++index, items, checker, code);
            }
            else
            {
                // Alert on the main thread via.
                // BeginInvokeOnMainThread
                MainThread.BeginInvokeOnMainThread(
                    () => { PlayAudioAlert(mFullyPicked); });
            }
        }
    }

    private async void ExecutePickingByID(int index, List<CustomerOrderItemAllocation> items, int id)
    {
        // Same walk as ExecutePickingByCode, matched on item master id. CheckItemsPicked already
        // filtered by that id, so scannedItemType equals id on every row and only the remaining
        // quantity decides.
        CustomerOrderItemAllocation item = items[index];
        Tuple<int, int, string, DateTime?> dictKey = new Tuple<int, int, string, DateTime?>(
            item.CustomerOrderItemId, item.Location.Id, item.LotNumber, item.ExpirationDate);
        double pickedItemMatch = PickedItems.ContainsKey(dictKey) ? PickedItems[dictKey].Quantity : 0;
        double amountToPick = item.AllocatedQuantity - pickedItemMatch;
        int scannedItemType = item.ItemMaster.IMasterId;

        if (amountToPick > 0 && scannedItemType == id)
        {
            if (!orderSearchBar.IsFocused)
            {
                SearchUnfocusTask();
                CustomerOrderItemList.Table.SelectedItem = item;
            }
        }
        else
        {
            if (index + 1 < items.Count)
            {
                ExecutePickingByID(++index, items, id);
            }
            else
            {
                // Alert on the main thread via.
                // BeginInvokeOnMainThread
                MainThread.BeginInvokeOnMainThread(
                    () => { PlayAudioAlert(mFullyPicked); });
            }
        }
    }
    
    #endregion

    #region Claim/UnClaim Order

    /// <summary>
    /// Claim the current order to the logged in user
    /// </summary>
    /// <returns>Nothing</returns>
    private async Task ClaimOrder()
    {
        // clientUser records the outcome: the claimer returned by the server, the offline claim
        // when OfflineException is thrown, or null after any other failure. Afterwards the
        // logged-in user's id means claimed, another non-zero id means someone else holds the
        // order, 0 means the claim failed, and null is shown as a connection error.
        UserMini clientUser = null;
        
        // Claim the order and try to determine if we can pick it
        try
        {
            UserMini user =
                await RestManager.ClaimCustomerOrderByIdAsync(_CustomerOrderId, App.LoggedInUser.userid);
            clientUser = user;
        } catch (OfflineException)
        {
            //Claim on an offline order so you know it isnt available for offline use
            clientUser = OfflineManager.UpdateClaimOnOfflineOrder(RestOrder, App.LoggedInUser.userid);
        }
        catch (Exception e)
        //network error or user mini returned null this will get logged accordingly "user" will still be null
        {
           await App.ReportException(e, "Claim Customer Order Error Async", 0);
        }

        // Saved requests are processed after every claim attempt, whatever the outcome.
        RestRecoveryManager.ProcessSavedRequests();
        // All title, button and alert changes are posted to the main thread.
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            try
            {
                if (clientUser != null)
                {
                    if (clientUser.UserId == App.LoggedInUser.userid)
                    {
                        //we claimed it or we already had it claimed
                        _Claimed = true;

                        ClaimBtn.Text = mRemoveClaim;
                        Title = mTitle2;

                        // The shared RestOrder is updated locally so that it shows the logged-in
                        // user as the claimer.
                        RestOrder.PickClaimerId = App.LoggedInUser.userid;

                        if (!CustomerOrderPickDataAccess.IsCustomerOrderSavedOffline(RestOrder.CustomerOrderId))
                        {
                            _ = CustomerOrderItemList.AvailableSerials.SelectMany(x => x.Value).ToList();
                        }
                    }
                    else
                    {
                        if (clientUser.UserId != 0)
                        {
                            // someone else has it claimed
                            ZenAlert showStatus = new ZenAlert(mAlreadyClaimed,
                                mAlreadyClaimedMessage, mOk);
                            await showStatus.DisplayZenAlert();
                            orderSearchBar.SearchBar.Text = string.Empty;
                            RemoveSearchUnfocusEvent();
                        }
                        else
                        {
                            ZenAlert showStatus = new ZenAlert("", mClaimFailed, mOk);
                            await showStatus.DisplayZenAlert();
                            orderSearchBar.SearchBar.Text = string.Empty;
                            RemoveSearchUnfocusEvent();
                        }
                    }
                }
                else
                {
                    ZenAlert showStatus = new ZenAlert(mError, mConnectionError, mOk);
                    await showStatus.DisplayZenAlert();
                    orderSearchBar.SearchBar.Text = string.Empty;
                    RemoveSearchUnfocusEvent();
                }

                // ClaimBtn was disabled by its click handler and is enabled again here once the
                // result has been shown.
                ClaimBtn.IsEnabled = true;
            }
            catch (Exception e)
            {
                await App.ReportException(e, "Claim Customer Order Error", 0);
            }
        });
    }

    /// <summary>
    /// Un-Claim the current order
    /// </summary>
    /// <returns>Nothing</returns>
    private async Task UnClaimOrder()
    {
        // Success is a returned user whose UserId is 0. After a successful server unclaim, an
        // order saved offline has its claim updated through OfflineManager as well. When offline,
        // the OfflineManager result alone decides the outcome.
        UserMini clientUser = null;
        bool connectionError = false;
        
        // Un-claim the order
        try
        {
            UserMini user = await RestManager.UnClaimCustomerOrderByIdAysnc(_CustomerOrderId);
            clientUser = user;
            //If the order was saved offline, clear the claim there as well
            if (CustomerOrderPickDataAccess.IsCustomerOrderSavedOffline(RestOrder.CustomerOrderId))
            {
                OfflineManager.UpdateClaimOnOfflineOrder(RestOrder);
            }
        }
        catch (OfflineException offline)
        {
            clientUser = OfflineManager.UpdateClaimOnOfflineOrder(RestOrder);
        }
        catch (Exception e)
        {
            App.ReportException(e);
        }

        MainThread.BeginInvokeOnMainThread(async () =>
        {
            if (clientUser != null && clientUser.UserId == 0)
            {
                //we un-claimed it
                _Claimed = false;

                ClaimBtn.Text = mClaim;
                Title = mTitle;
            }
            else
            {
                if (!connectionError)
                {
                    //something went wrong
                    await new ZenAlert("", mUnClaimFailed, mOk).DisplayZenAlert();
                }
            }

            ClaimBtn.IsEnabled = true;
        });
    }

    #endregion

    #region Pick item code

    //Checks if all serialized items are completed 
    private bool CheckRequiredDetailsCompleted(List<CustomerOrderItemPick> items)
    {
        //Check Serial Numbers
        //This is the only check we are performing for picking validation, 
        //if the serial number is picked then we know the lot and expiration
        //date will have been scanned as well...
        foreach (CustomerOrderItemPick item in items)
        {
            // Only serialized picks are checked, and each needs at least as many serials as its
            // quantity. Quantity 3 with 2 serials fails, while an empty list or one without
            // serialized picks passes.
            if (item.Serialized)
            {
                if (item.Serials.Count < item.Quantity)
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Executed when the user taps on "confirmPickingButton" on UI.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private async void ConfirmPickItems(object sender, EventArgs e)
    {
        List<CustomerOrderItemPick> items;

        // Saved requests are processed before this page's picks are uploaded.
        RestRecoveryManager.ProcessSavedRequests();
        // With no picks made on this page, confirming just closes it: nothing is uploaded and the
        // claimed offline copy is not deleted.
        if (PickedItems.Count > 0) //grab local list and upload 
        {
            items = PickedItems.Values.ToList();
            
            // Checks that the serialized items have all their serials
            if (!CheckRequiredDetailsCompleted(items))
            {
                ZenAlert unexpectedModal =
                    new ZenAlert(mInformationRequiredHeader, mMissingRequiredForPickBody, mOk);
                await unexpectedModal.DisplayZenAlert();
                return;
            }

            // The upload runs on the thread pool. An OfflineException stores the picks locally
            // instead and counts as success. Any other exception is reported and shows the pick
            // error. The claimed offline copy of the order is deleted after either path.
            await Task.Run(async () =>
            {
                bool error = false;
                try //this is where we try to upload
                {
                    await RestManager.PickCustomerOrderByIdAsync(_CustomerOrderId, items);
                }
                catch (OfflineException offlineEx) //if we are offline we will save to the database
                {
                    CustomerOrderPickDataAccess.SaveCustomerOrderPickFromRest(_CustomerOrderId, items);
                }
                catch (Exception exc)
                {
                    error = true;
                    App.ReportException(exc);
                }

                CustomerOrderPickDataAccess.DeleteClaimedCustomerOrderOfflineById(_CustomerOrderId);
                       
                if (error)
                {
                    ZenAlert showStatus = new ZenAlert("", mPickError, mOk);
                    await showStatus.DisplayZenAlert();
                }
                else
                {
                    // On success each pick's quantity is cast to int and added to
                    // RestOrder.PickedCount, so picks of 2.0 and 3.0 add 5.
                    foreach (CustomerOrderItemPick item in items)
                    {
                        RestOrder.PickedCount += (int)item.Quantity;
                    }

                    NavBack(sender, e);
                }
            });
        }
        else
        {
            NavBack(sender, e);
        }
    }
    
    // Since Navigate back is called multiple times on tap of the back button,
    // this method ensures that it will only execute on the current page
    private async void NavBack(object sender, EventArgs e)
    {
        // The pop is posted to the main thread, so this can also be called from the background
        // upload task in ConfirmPickItems.
        if (Navigation.NavigationStack.Contains(this))
        {
            MainThread.BeginInvokeOnMainThread(async () => { await Navigation.PopAsync(); });
        }
    }

    /// <summary>
    /// Sums what is still to pick on each row using the row's PickedQuantity, which SavePickItem,
    /// PickOneToOne and PickWithAltUoM raise as picks are made. Rows (allocated 5, picked 2) and
    /// (3, 0) give 6.
    /// </summary>
    private double GetTotalAllocated(List<CustomerOrderItemAllocation> items)
    {
        double totalAmount = 0;
        foreach (var item in items)
        {
            totalAmount += item.AllocatedQuantity - item.PickedQuantity;
        }

        return totalAmount;
    }

    private async Task<bool> DetailDialog(object sender = null, EventArgs? e = null,
        CustomerOrderItemAllocation? allocatedItem = null, int amountToPick = 0, bool isAltUoM = false)
    {
        // Every path returns true. The early exits return it directly, and WaitOne with no timeout
        // returns true once it is signalled. ShowPickItemDialog ignores the result.
        if (!_Claimed)
        {
            ZenAlert alert = new ZenAlert("", mPickClaimError, mOk);
             await alert.DisplayZenAlert();
            RemoveSearchUnfocusEvent();
            return true;
        }

        if (CustomerOrderItemList.Table.SelectedItem == null && !isAltUoM)
        {
            await Task.Run(() =>
            {
                MainThread.BeginInvokeOnMainThread(() => PlayAudioAlert(mItemNotInList));
            });
            // Needs to return true here, even tho false would make more sense, this is a workaround for the Pick Lot's modal running as it was supposed to 
            return true;
        }

        // A non-null uomItem makes SavePickItem act on this row instead of the table selection. It
        // is null on the normal tap path, and ClosePickItemDialog resets it.
        uomItem = allocatedItem;

        // items wait for event to set
        waitForCancelOrPick = new EventWaitHandle(false, EventResetMode.AutoReset);
        // The row comes from allocatedItem in alt-UoM mode and from the table selection otherwise.
        // Everything below uses this same row.
        CustomerOrderItemAllocation item = isAltUoM ? allocatedItem : (CustomerOrderItemAllocation)CustomerOrderItemList.Table.SelectedItem;
        Tuple<int, int, string, DateTime?> dictKey = new Tuple<int, int, string, DateTime?>(
            item.CustomerOrderItemId, item.Location.Id, item.LotNumber, item.ExpirationDate);
        double picked = PickedItems.ContainsKey(dictKey) ? PickedItems[dictKey].Quantity : 0;
        double available = item.AllocatedQuantity - picked;
        // available is what remains for this row on this page. A non-serialized row with nothing
        // left counts as fully picked. A serialized row with nothing left still opens unless its
        // SerialsQtyMatchPickedQty is true.
        if (available <= 0 && !item.Serialized || available <= 0 && item.Serialized && item.SerialsQtyMatchPickedQty)
        {
            if (!isAltUoM)
            {
                ZenAlert alert = new ZenAlert("", mFullyPicked, mOk);
                await alert.DisplayZenAlert();
            }

            RemoveSearchUnfocusEvent();
            return true;
        }

        // In alt-UoM mode the dialog amount is the unit amount capped by what remains. With 4
        // available, a request of 6 becomes 4, and a request of 2 sets available to 2.
        if (isAltUoM && amountToPick > available)
        {
            amountToPick = (int)available;
        }
        else if(isAltUoM)
        {
            available = amountToPick;
        }

        // All four buttons are enabled explicitly here because SavePickItem toggles them off and
        // leaves them off after a successful save.
        CancelPickBtn.IsEnabled = true;
        PickAllBtn.IsEnabled = true;
        PickBtn.IsEnabled = true;
        PickAltUoMBtn.IsEnabled = true;

        StackLayout scanLayour = new StackLayout();

        StackLayout insider = new StackLayout();
        // The same two-column split is used for every label pair in the dialog.
        List<int> test = new List<int> { 4, 6 };
        PickerInputLabel headerSku = new PickerInputLabel(Lexicon.GetField("ITEMMASTER", "IMFSKU"));
        headerSku.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);
        PickerInputLabel itemSku = new PickerInputLabel(item.ItemMaster.SKU);
        itemSku.HorizontalOptions = LayoutOptions.End;
        itemSku.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);
        insider.Children.Add(new InputGrid(new List<View> { headerSku, itemSku }, test));

        if (!string.IsNullOrEmpty(item.LotNumber))
        {
            PickerInputLabel lbl1_3 = new PickerInputLabel(Lexicon.GetField("ITEMMASTER", "IMFLOTNO", true));
            PickerInputLabel lbl2_3 = new PickerInputLabel(item.LotNumber);
            lbl2_3.SetAppThemeColor(Label.TextColorProperty, Colors.Black, Colors.White);
            lbl2_3.HorizontalOptions = LayoutOptions.End;
            insider.Children.Add(new InputGrid(new List<View> { lbl1_3, lbl2_3 }, test));
        }

        if (item.ExpirationDate != null)
        {
            PickerInputLabel lbl1_4 = new PickerInputLabel(mExpiryDate);
            lbl1_4.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);
            // The expiry is shown in MM/dd/yyyy form.
            PickerInputLabel lbl2_4 = new PickerInputLabel(String.Format("{0:MM/dd/yyyy}",
                item.ExpirationDate));
            lbl2_4.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);
            lbl2_4.HorizontalOptions = LayoutOptions.End;
            insider.Children.Add(new InputGrid(new List<View> { lbl1_4, lbl2_4 }, test));
        }

        PickerInputLabel lbl1_5 = new PickerInputLabel(string.Format("{0} to Pick",
            Lexicon.GetField("ITEMMASTER", "IMFQTY", true)));
        lbl1_5.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);
        PickerInputLabel lbl2_5 = new PickerInputLabel(available.ToString());
        lbl2_5.HorizontalOptions = LayoutOptions.End;
        lbl2_5.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);
        insider.Children.Add(new InputGrid(new List<View> { lbl1_5, lbl2_5 }, test));

        PickerInputLabel lbl1_6 =
            new PickerInputLabel(string.Format("Total {0} Ordered", Lexicon.GetField("ITEMMASTER", "IMFQTY", true)));
        lbl1_6.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);
        lbl1_6.HorizontalTextAlignment = TextAlignment.Start;
        PickerInputLabel lbl2_6 = new PickerInputLabel(item.Quantity.ToString());
        lbl2_6.HorizontalOptions = LayoutOptions.End;
        lbl2_6.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);
        insider.Children.Add(new InputGrid(new List<View> { lbl1_6, lbl2_6 }, test));

        BoxView line = new BoxView
        {
            Color = AppColors.PopupLineSeperator,
            HeightRequest = 1
        };
        line.HorizontalOptions = LayoutOptions.Fill;
        insider.Children.Add(line);

        // Convert.ToInt32 rounds to the nearest integer with halves going to even, so 2.5
        // available gives a maximum of 2 and 3.5 gives 4.
        int totalItemAmountToPick = Convert.ToInt32(available);
        pickerView = new ItemPicker(false, false);
        pickerView.PickerEntry.AutomationId = "PickCOItemPicker";
        pickerView.PickerEntry.SetAppThemeColor(Entry.TextColorProperty, Colors.Black, Colors.White);
        pickerView.IncrementButton.AutomationId = "PickCOIncrement";
        pickerView.DecrementButton.AutomationId = "PickCODecrement";
        pickerView.PickerEntry.Max = totalItemAmountToPick;

        // In alt-UoM mode the picker is not shown, but its text is still preset because
        // SavePickItem reads the amount from it.
        if (!isAltUoM)
        {
            insider.Children.Add(pickerView);
        }
        else
        {
            pickerView.PickerEntry.Text = available.ToString();
        }

        if (item.Serialized)
        {
            SerialScanButton button = new SerialScanButton(mScanSerial);
            button.Clicked += (sender2, e2) =>
            {
                // The flag blocks repeated taps while a serial popup is already being opened. The
                // close handler, the status message and OnAppearing reset it.
                if (serialScannedBtnPressed)
                {
                    return;
                }

                // currentPicked adds this page's earlier picks for the row to the amount now in
                // the entry, so 2 already picked and 3 entered give 5.
                double currentPicked = picked + Convert.ToDouble(pickerView.PickerEntry.Text);
                serialScannedBtnPressed = true;

                // Available serials are pooled per item master and location, not per lot or order
                // row.
                Tuple<int, int> key = new Tuple<int, int>(item.ItemMaster.IMasterId, item.Location.Id);
                PickSerialLayout serialPanel =
                    new PickSerialLayout(CustomerOrderItemList.AvailableSerials[key], currentPicked, PickSerials);
                StackLayout serialBtnLayout = new StackLayout();
                serialBtnLayout.Children.Add(serialPanel);

            // Stops a second tap on Close from copying the serials and closing the popup again.
            bool serialBtnClosed = false;
            serialPanel.CloseButton.Clicked += (sender3, e3) =>
            {
                if (serialBtnClosed)
                {
                    return;
                }
                serialBtnClosed = true;
                serialScannedBtnPressed = false;
                // The chosen serials replace PickSerials, which SavePickItem then checks against
                // the pick amount.
                PickSerials = serialPanel.Serials;
                serialPopup.ClosePopupElement();
            };

                // serialPopup is assigned before the modal opens, and the Close handler reads this
                // field when clicked, so it closes this popup.
                serialPopup = new PopupElement(null, serialBtnLayout);
                Navigation.PushModalAsync(serialPopup);

                // The message resets the tap guard, then unsubscribes, so each opening of the
                // serial popup listens for a single message.
                MessagingCenter.Subscribe<PopupElement>(this, "PickCOSerialButtonStatus",
                    (messageSender) =>
                    {
                        serialScannedBtnPressed = false;
                        MessagingCenter.Unsubscribe<PopupElement>(this, "PickCOSerialButtonStatus");
                    });

            };
            insider.Children.Add(button);
        }

        // Add everything to My Popup Grid
        if (isAltUoM)
        {
            // An alt-UoM dialog gets only the alt-UoM save button, while other dialogs get Save
            // and Pick All. These button instances are shared between dialogs and are added again
            // each time a dialog is built.
            insider.Children.Add(PickAltUoMBtn);
        }
        else
        {
            insider.Children.Add(PickBtn);
            insider.Children.Add(PickAllBtn);
        }

        insider.Children.Add(CancelPickBtn);
        insider.Spacing = 10;

        scrollPop = new ScrollView();
        scrollPop.Content = insider;

        scanLayour.Children.Add(scrollPop);
        // The search bar loses focus on the main thread before the modal opens.
        MainThread.BeginInvokeOnMainThread(() => { orderSearchBar.Unfocus(); });
        coPopup = new PopupElement(scrollPop);
        await Navigation.PushModalAsync(coPopup);

        // Blocks a thread-pool thread until ClosePickItemDialog sets the handle, so awaiting this
        // method ends only once the dialog is saved or cancelled. A new auto-reset handle is
        // created on each call.
        return await Task.Run(waitForCancelOrPick.WaitOne);
    }

    /// <summary>
    /// Create a Modal Alert which is prompted when you select an item which has an alternate UoM
    /// This Alert is dynamically created since the UoM's are parsed through their barcode
    /// The user will be asked to choose between picking 0 or the max amount + 1 or the alt UoM
    /// If the amount the user chooses to pick of the alt UoM is applicable (IE: Picking an alt UoM when you are missing 0 of that item) then it will not prompt
    ///
    /// For example: If you have an item which has 3 in the Eaches UoM and 1 in the Cartons UoM, and the Cartons UoM has an alternate UoM Barcode associated with it
    /// when the user scans the alternate barcode for the Cartons UoM they will be prompted to pick 0, or 4, or 1 of the Carton UoM.
    /// </summary>
    /// <param name="itemMasterId"></param>
    /// <param name="totalAllocated"></param>
    /// <returns></returns>
    private async Task<int> PickAltUoMModal(int itemMasterId, double totalAllocated)
    {
        // pickedQty stays 0 unless Save or All changes it. Cancel, or closing the popup any other
        // way, therefore returns 0, which PickWithAltUoM treats as nothing to pick.
        int pickedQty = 0;

        ItemMaster itemMaster = ItemMasterDataAccess.GetItemMasterById(itemMasterId);

        Label itemSku = new Label();
        itemSku.BindingContext = itemMaster;
        // The labels bind by property name to the item master, so they show its imastersku and
        // imasterdesc values.
        itemSku.SetBinding(Label.TextProperty, "imastersku");
        itemSku.SetAppThemeColor(Label.TextColorProperty, AppColors.LabelText,
            AppColors.LabelTextDark);
        itemSku.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground,
            AppColors.PageBackgroundDark);
        Grid.SetColumnSpan(itemSku, 2);

        Label itemDesc = new Label();
        itemDesc.BindingContext = itemMaster;
        itemDesc.SetBinding(Label.TextProperty, "imasterdesc");
        itemDesc.SetAppThemeColor(Label.TextColorProperty, AppColors.LabelText,
            AppColors.LabelTextDark);
        itemDesc.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground,
            AppColors.PageBackgroundDark);
        Grid.SetColumnSpan(itemDesc, 2);

        Label currentAllocation = new Label
        {
            Text = string.Format("Allocated Quantity: {0}", totalAllocated)
        };
        currentAllocation.SetAppThemeColor(Label.TextColorProperty, AppColors.LabelText,
            AppColors.LabelTextDark);
        currentAllocation.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground,
            AppColors.PageBackgroundDark);
        Grid.SetColumnSpan(currentAllocation, 2);

        ItemPicker uomPicker = new ItemPicker(false, false);
        uomPicker.PickerEntry.SetAppThemeColor(Entry.TextColorProperty, Colors.Black, Colors.White);
        // The cast truncates, so 6.7 allocated allows a maximum of 6.
        uomPicker.PickerEntry.Max = (int)totalAllocated;
        uomPicker.PickerEntry.Text = "0";

        EnhancedButton saveButton = new EnhancedButton
        {
            Text = mSave,
            BackgroundColor = AppColors.SaveButtonBackground,
            TextColor = AppColors.ButtonText,
            HeightRequest = 50,
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.End
        };

        EnhancedButton cancelButton = new EnhancedButton
        {
            Text = mCancel,
            BackgroundColor = AppColors.CancelButtonBackground,
            TextColor = AppColors.ButtonText,
            HeightRequest = 50,
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.End
        };

        EnhancedButton allButton = new EnhancedButton
        {
            Text = mPickAll,
            TextColor = AppColors.ButtonText,
            HeightRequest = 50,
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.End
        };
        allButton.SetAppThemeColor(BackgroundColorProperty, AppColors.ZenCharcoalGray, AppColors.ZenBlueGray);

        Grid modalLayout = new Grid
        {
            RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) },
                new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) },
                new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) },
                new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) },
                new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) },
                new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) }
            },
            HorizontalOptions = LayoutOptions.Fill
        };
        modalLayout.Add(itemSku, 0, 0);
        modalLayout.Add(itemDesc, 0, 1);
        modalLayout.Add(currentAllocation, 0, 2);
        modalLayout.Add(uomPicker, 0, 3);
        modalLayout.Add(saveButton, 0, 4);
        modalLayout.Add(allButton, 0, 5);
        modalLayout.Add(cancelButton, 0, 6);

        // Disappearing signals the handle however the popup closes. The method waits for that
        // signal on a thread-pool thread before returning pickedQty.
        EventWaitHandle waitEvent = new EventWaitHandle(false, EventResetMode.AutoReset);
        PopupElement uomPopup = new PopupElement(modalLayout, true, false);
        uomPopup.Disappearing += (s, e) =>
        {
            waitEvent.Set();
        };

        saveButton.Clicked += async (sender, e) =>
        {
            // The typed amount is converted with Convert.ToInt32 when Save is tapped.
            pickedQty = Convert.ToInt32(uomPicker.PickerEntry.Text);
            await uomPopup.ClosePopupElement();
        };
        
        allButton.Clicked += async (sender, e) =>
        {
            // All picks the whole remaining allocation, truncated to an integer.
            pickedQty = (int)totalAllocated;
            await uomPopup.ClosePopupElement();
        };
        
        cancelButton.Clicked += async (sender, e) =>
        {
            await uomPopup.ClosePopupElement();
        };

        await Navigation.PushModalAsync(uomPopup);

        await Task.Run(waitEvent.WaitOne);

        return pickedQty;
    }

    private async void PickWithAltUoM(List<CustomerOrderItemAllocation> items)
    {
        if (!_Claimed)
        {
            ZenAlert alert = new ZenAlert("", mPickClaimError, mOk);
            await alert.DisplayZenAlert();
            RemoveSearchUnfocusEvent();
            return;
        }

        double totalAllocated = GetTotalAllocated(items);

        // The scanned unit must fit in what remains across all rows, so a unit of 12 with 10
        // remaining is rejected and the search text is kept.
        if (totalAllocated < uomQty)
        {
            ZenAlert alert = new ZenAlert("", mUomExceedsAllocated, mOk);
            await alert.DisplayZenAlert();
            RemoveSearchUnfocusEvent(true);
            return;
        }

        int itemMasterId, zeroOrMaxPickQty;
        // With one-to-one scanning off, the user chooses the amount, which replaces the barcode's
        // unit quantity. With it on, the barcode's unit quantity is picked as it is.
        if (App.Settings.enableonetoonescanning != 1)
        {
            itemMasterId = items.FirstOrDefault().ItemMaster.IMasterId;
            zeroOrMaxPickQty = await PickAltUoMModal(itemMasterId, totalAllocated);
            this.uomQty = zeroOrMaxPickQty;
        }
        // Every exit where the amount is used up or is zero sets uomQty back to 1, its starting
        // value.
        if (uomQty <= 0)
        {
            uomQty = 1;
            RemoveSearchUnfocusEvent();
            return;
        }
        
        // Rows are filled in list order until the amount runs out. Example: rows A (allocated 3,
        // picked 1 on both records) and B (allocated 4, picked 0) with uomQty 5. A is filled with
        // 2, leaving 3; B then gets 3, leaving 0, so uomQty resets to 1 and the method returns.
        foreach (var item in items)
        {
            if (item.PickedQuantity < item.AllocatedQuantity)
            {
                Tuple<int, int, string, DateTime?> dictKey = Tuple.Create(
                    item.CustomerOrderItemId, item.Location.Id, item.LotNumber, item.ExpirationDate);

                if (!PickedItems.ContainsKey(dictKey))
                {
                    CustomerOrderItemPick itemPick = new CustomerOrderItemPick(item);
                    PickedItems.Add(dictKey, itemPick);
                }

                if (item.PickedQuantity + uomQty >= item.AllocatedQuantity)
                {
                    double pickAmount = item.AllocatedQuantity - PickedItems[dictKey].Quantity;
                    
                    PickedItems[dictKey].Quantity = item.AllocatedQuantity;
                    item.PickedQuantity = item.AllocatedQuantity;
                    uomQty -= (int)pickAmount;
                }
                else
                {
                    PickedItems[dictKey].Quantity += uomQty;
                    item.PickedQuantity += uomQty;
                    uomQty -= uomQty;
                }

                // Update messages are named updatePickItem followed by the item master id and the
                // order item id, so ids 12 and 345 give updatePickItem12345. Both ids are also
                // sent as the payload.
                incrementTextOnClaimScreenArr = new long[] { item.ItemMaster.IMasterId, item.CustomerOrderItemId };
                MessagingCenter.Send(this,
                    "updatePickItem" + incrementTextOnClaimScreenArr[0].ToString() + item.CustomerOrderItemId.ToString(),
                    incrementTextOnClaimScreenArr);

                if (uomQty <= 0)
                {
                    uomQty = 1;
                    RemoveSearchUnfocusEvent();
                    return;
                }
            }
        }
        RemoveSearchUnfocusEvent();
    }

    private async void PickOneToOne(object sender, EventArgs e)
    {
        if (!_Claimed)
        {
            ZenAlert alert = new ZenAlert("", mPickClaimError, mOk);
            await alert.DisplayZenAlert();
            RemoveSearchUnfocusEvent();
            return;
        }
        
        if (CustomerOrderItemList.Table.SelectedItem == null)
        {
            await Task.Run(() =>
            {
                MainThread.BeginInvokeOnMainThread(() => { PlayAudioAlert(mItemNotInList); });
            });
            return;
        }

        CustomerOrderItemAllocation item = (CustomerOrderItemAllocation) CustomerOrderItemList.Table.SelectedItem;
        // Serialized rows can't be picked one unit at a time. After the prompt is accepted, the
        // full quantity dialog is opened for the same row.
        if (item.Serialized)
        {
            RemoveSearchUnfocusEvent();
            // Show Pick modal
            ZenAlert requiredInfoModalResult =
                new ZenAlert(mInformationRequiredHeader, mInformationRequiredBody, mOk, mCancel);
            await requiredInfoModalResult.DisplayZenAlert();
            if (requiredInfoModalResult.Result)
            {
                // ShowPickItemDialog is attached only for this one assignment, so reselecting the
                // row raises ItemSelected into the dialog once. It is detached right after.
                CustomerOrderItemList.Table.ItemSelected += ShowPickItemDialog;
                CustomerOrderItemList.Table.SelectedItem = item;
                CustomerOrderItemList.Table.ItemSelected -= ShowPickItemDialog;
            }
            return;
        }
        
        Tuple<int, int, string, DateTime?> dictKey = Tuple.Create(
            item.CustomerOrderItemId, item.Location.Id, item.LotNumber, item.ExpirationDate);
        if (!PickedItems.ContainsKey(dictKey))
        {
            CustomerOrderItemPick itemPick = new CustomerOrderItemPick(item);
            PickedItems.Add(dictKey, itemPick);
        }

        // One unit is added only while it stays within the allocation. With 2 allocated and 2
        // already picked, 3 would exceed it, so the device vibrates and the fully-picked alert
        // shows.
        int amountToPick = 1;
        if (PickedItems[dictKey].Quantity + amountToPick <= item.AllocatedQuantity)
        {
            PickedItems[dictKey].Quantity += amountToPick;
            item.PickedQuantity += amountToPick;
            incrementTextOnClaimScreenArr = new long[] { item.ItemMaster.IMasterId, item.CustomerOrderItemId };

            MessagingCenter.Send(this, "updatePickItem" + item.ItemMaster.IMasterId.ToString() + item.CustomerOrderItemId.ToString(),
                incrementTextOnClaimScreenArr);
        }
        else
        {
            try
            {
                Vibration.Vibrate();
            }
            catch (Exception ex)
            {
                // Feature not supported on device
            }
            ZenAlert fullyPicked = new ZenAlert("", mFullyPicked, mOk);
            await fullyPicked.DisplayZenAlert();
        }

        CustomerOrderItemList.Table.SelectedItem = null;
        RemoveSearchUnfocusEvent();
    }

    private async void ShowPickItemDialog(object sender, EventArgs e)
    {
        // The keyboard is hidden first, then the call waits until the dialog is saved or
        // cancelled.
        await orderSearchBar.SearchBar.HideSoftInputAsync(CancellationToken.None);
        await DetailDialog(sender, e);
    }
    
    private async void SavePickItem(object sender, EventArgs e)
    {
        bool proceed = true;
        // True only when both the entry and its maximum are 0. In that case no confirmation is
        // asked.
        bool nothingToPick = Convert.ToInt32(pickerView.PickerEntry.Text) == 0 && pickerView.PickerEntry.Max == 0;
        // Pick All reports the maximum and any other button reports the typed text. The
        // confirmation shows this amount out of the maximum.
        string pickingAmount = sender == PickAllBtn ? pickerView.PickerEntry.Max.ToString() : pickerView.PickerEntry.Text; 
        ZenAlert alert = new ZenAlert(mPickingConfirmationHeader, string.Format(mPickingConfirmationBody, pickingAmount, pickerView.PickerEntry.Max),
             mYes, mNo);
        // The flag is cleared after the confirmation is shown. Answering No leaves the dialog open
        // with nothing saved.
        if (pickerView.PickerEntry.ShowAlertForAmountPicked && !nothingToPick)
        {
            await alert.DisplayZenAlert();
            proceed = alert.Result;
            pickerView.PickerEntry.ShowAlertForAmountPicked = false;
        }

        if (proceed)
        {
            // The buttons switch off during the save. The serial-mismatch exits switch them back
            // on so the user can correct the serials.
            ToggleDialogButtons();
            
            // uomItem, when set, takes precedence over the table selection.
            CustomerOrderItemAllocation item = uomItem != null ? uomItem : (CustomerOrderItemAllocation)CustomerOrderItemList.Table.SelectedItem;
            Tuple<int, int, string, DateTime?> dictKey = Tuple.Create(
                item.CustomerOrderItemId, item.Location.Id, item.LotNumber, item.ExpirationDate);
            if (!PickedItems.ContainsKey(dictKey))
            {
                CustomerOrderItemPick itemPick = new CustomerOrderItemPick(item);
                PickedItems.Add(dictKey, itemPick);
            }

            int amountToPick = sender == PickAllBtn ? pickerView.PickerEntry.Max : Convert.ToInt32(pickerView.PickerEntry.Text);
            
            if (item.Serialized)
            {
                // The serial count must equal the amount. Three serials for a pick of 2 asks the
                // user to remove 1; one serial for 2 asks for 1 more. Either case returns without
                // saving anything.
                if (PickSerials.Count > amountToPick)
                {
                    double overscanned = PickSerials.Count - amountToPick;
                    await new ZenAlert("", string.Format(mOverScanned, overscanned.ToString()), mOk).DisplayZenAlert();
                    ToggleDialogButtons();
                    item.SerialsQtyMatchPickedQty = false;
                    return;
                }

                if (PickSerials.Count < amountToPick)
                {
                    double underscanned = amountToPick - PickSerials.Count;
                    await new ZenAlert("", string.Format(mUnderScanned, underscanned.ToString()), mOk).DisplayZenAlert();
                    ToggleDialogButtons();
                    item.SerialsQtyMatchPickedQty = false;
                    return;
                }

                Tuple<int, int> key = new Tuple<int, int>(item.ItemMaster.IMasterId, item.Location.Id);
                // Each chosen serial is added to the pick and removed from the shared available
                // pool for this item and location, so it can't be chosen again on another row.
                foreach (var serial in PickSerials)
                {
                    PickedItems[dictKey].Serials.Add(serial.SVM.SerialNumber);
                    CustomerOrderItemList.AvailableSerials[key].RemoveAll(s => s.SerialNumber == serial.SVM.SerialNumber);
                }
                item.SerialsQtyMatchPickedQty = true;
            }
            
            // PickSerials is emptied for the next dialog. The amount is then added to both this
            // page's pick record and the row's PickedQuantity.
            PickSerials.Clear();
            PickedItems[dictKey].Quantity += amountToPick;
            item.PickedQuantity += amountToPick;
            
            if (sender == PickAltUoMBtn)
            {
                // Saves from the alt-UoM button also reduce the remaining unit amount.
                uomQty -= amountToPick;
            }
                
            incrementTextOnClaimScreenArr = new long[] { item.ItemMaster.IMasterId, item.CustomerOrderItemId };
            
            MessagingCenter.Send(this,
                "updatePickItem" + incrementTextOnClaimScreenArr[0].ToString() + item.CustomerOrderItemId.ToString(),
                incrementTextOnClaimScreenArr);
            
            // Closing the dialog also releases DetailDialog from its wait.
            ClosePickItemDialog(sender, e);
        }
    }

    private async void ClosePickItemDialog(object sender, EventArgs e)
    {
        // Resets the scan state and handlers and clears uomItem, so the next dialog falls back to
        // the table selection.
        cameraScanned = false;
        RemoveSearchUnfocusEvent();
        Popup.DismissPopup();
        uomItem = null;
        await coPopup.ClosePopupElement();

        // Release the dialog that is waiting for cancel or pick
        if (waitForCancelOrPick != null)
        {
            // The handle is nulled after Set, so a second close signals nothing.
            waitForCancelOrPick.Set();
            waitForCancelOrPick = null;
        }
    }

    private void ToggleDialogButtons()
    {
        // Flips each button. Two calls restore the previous state, which is how SavePickItem
        // re-enables them after a serial mismatch.
        CancelPickBtn.IsEnabled = !CancelPickBtn.IsEnabled;
        PickAllBtn.IsEnabled = !PickAllBtn.IsEnabled;
        PickBtn.IsEnabled = !PickBtn.IsEnabled;
        PickAltUoMBtn.IsEnabled = !PickAltUoMBtn.IsEnabled;
    }

    private void InitLexicon()
    {
        // Fills every m* string from ZenStrings, some of them formatted with lexicon concepts or
        // fields. The constructor calls this before any of them are read.
        mTitle = ZenStrings.ClaimOrder;
        mTitle2 = ZenStrings.CurrentlyPicking;
        mClaim = ZenStrings.Claim;
        mRemoveClaim = ZenStrings.RemoveClaim;
        mAlreadyClaimed = ZenStrings.AlreadyClaimed;
        mAlreadyClaimedMessage = string.Format(ZenStrings.AlreadyClaimedMessageCO,Lexicon.GetConcept("CUSTOMERORDER"));
        mClaimFailed = string.Format(ZenStrings.PickClaimFailure, Lexicon.GetConcept("CUSTOMERORDER"));
        mUnClaimFailed = string.Format(ZenStrings.PickUnClaimFailure, Lexicon.GetConcept("CUSTOMERORDER"));
        mOk = ZenStrings.Ok;
        mCancel = ZenStrings.Cancel;
        mSearchBy = string.Format(ZenStrings.PickOrderItemSearch, Lexicon.GetField("ITEMMASTER", "IMFSKU"));

        string serialNo = Lexicon.GetField("ITEMMASTER", "IMFSERIALNO");
        // A literal s is appended after formatting.
        mScanSerial = string.Format(ZenStrings.ScanSerial, serialNo) + "s";
        string moreSerials = string.Format(ZenStrings.ScanMore, serialNo);
        // The {0} placeholder is kept for the count filled in by SavePickItem. An overscan of 2
        // gives ZenStrings.Remove, then 2, then the scan-more text.
        mOverScanned = ZenStrings.Remove + " {0} " + moreSerials;
        mUnderScanned = ZenStrings.Scan + " {0} " + moreSerials;

        mPick = ZenStrings.Pick;
        mPickAll = ZenStrings.PickAll;
        mExpiryDate = ZenStrings.ExpiryDate;
        mConfirmPick = ZenStrings.ConfirmPick;
        mPickError = ZenStrings.PickError;
        mPickClaimError = string.Format(ZenStrings.PickClaimError, Lexicon.GetConcept("CUSTOMERORDER"));
        mFullyPicked = string.Format(ZenStrings.FullyPicked, Lexicon.GetConcept("ITEMMASTER"));
        mError = ZenStrings.Error;
        mConnectionError = ZenStrings.ConnectionError;
        mFailedToScan = ZenStrings.FailedToScan;
        mCameraOptional = ZenStrings.CameraOptional;
        mPermissionDenied = ZenStrings.PermissionDenied;

        mSearchFailed = ZenStrings.SearchFailed;
        mSearchComplete = ZenStrings.SearchComplete;
        mItemNotInList = ZenStrings.ItemNotInList;
        mItemFound = ZenStrings.ItemFound;
        mOrderNotFullyAllocated = ZenStrings.OrderNotFullyAllocated;

        mYes = ZenStrings.Yes;
        mNo = ZenStrings.No;
        mPickingConfirmationHeader = ZenStrings.PickingConfirmationHeader;
        mPickingConfirmationBody = ZenStrings.PickingConfirmationBody;

        mInformationRequiredHeader = ZenStrings.InformationRequiredHeader;
        mInformationRequiredBody = ZenStrings.InformationRequiredBody;

        offlineToRootTitle = ZenStrings.OfflineCurrentPageToRootHeader;
        offlineToRootMessage = ZenStrings.OfflineCurrentPageToRootBody;
        offlineToRootAccept = ZenStrings.Ok;
        mUomExceedsAllocated = ZenStrings.AlternateUOMExceedsAllocated;
        mMissingRequiredForPickBody = ZenStrings.MissingRequiredForPickBody;
        mSave = ZenStrings.Save;
    }

    private string mTitle;

    private string mTitle2;

    private string mSearchBy;

    private string mClaim;

    private string mRemoveClaim;

    private string mAlreadyClaimed;

    private string mAlreadyClaimedMessage;

    private string mOk;

    private string mClaimFailed;

    private string mUnClaimFailed;

    private string mScanSerial;

    private string mOverScanned;

    private string mUnderScanned;

    private string mCancel;

    private string mConfirmPick;

    private string mPick;

    private string mPickAll;

    private string mPickError;

    private string mPickClaimError;

    private string mFullyPicked;

    private string mExpiryDate;

    private string mError;

    private string mConnectionError;

    private string mFailedToScan;

    private string mCameraOptional;

    private string mPermissionDenied;

    private string mSearchFailed;

    private string mSearchComplete;

    private string mItemNotInList;

    private string mItemFound;

    private string mOrderNotFullyAllocated;

    private string mPickingConfirmationHeader;

    private string mPickingConfirmationBody;

    private string mYes;

    private string mNo;

    private string mInformationRequiredHeader;

    private string mInformationRequiredBody;

    private string offlineToRootTitle;

    private string offlineToRootMessage;

    private string offlineToRootAccept;

    private string mUomExceedsAllocated;
    
    private string mMissingRequiredForPickBody;
    
    private string mSave;

    #endregion

    #region Private/Public Variables

    /// <summary>
    /// Gates every picking path. ClaimOrder sets it to true and UnClaimOrder sets it to false.
    /// </summary>
    private bool _Claimed;
    private int _CustomerOrderId;

    private SaveDialogButton ClaimBtn;
    private SaveDialogButton ConfirmPickBtn;
    private CancelDialogButton CancelBtn;

    private PopupCancelButton CancelPickBtn;
    private EnhancedButton PickAllBtn;
    private EnhancedButton PickBtn;
    private EnhancedButton PickAltUoMBtn;

    private Grid content;

    private ScrollView scrollPop;

    private NumberPicker Picker;

    private ItemPicker pickerView;

    private XLabs.Forms.Controls.PopupLayout Popup;

    /// <summary>
    /// Public and static, so the list loaded for the newest page replaces any earlier one.
    /// </summary>
    public static PickItemDataListLoadable CustomerOrderItemList;
    private Dictionary<Tuple<int, int, string, DateTime?>, CustomerOrderItemPick> PickedItems;
    private ObservableList<SerialViewModelContainer> PickSerials;

    /// <summary>
    /// Carries the item master id and order item id sent with each updatePickItem message.
    /// </summary>
    private long[] incrementTextOnClaimScreenArr;

    private PermissionStatus camAccess;
    /// <summary>
    /// Read by SearchUnfocusTask to choose the dialog over a one-unit pick. Every assignment in
    /// this class sets it to false.
    /// </summary>
    private bool cameraScanned;
    /// <summary>
    /// Tap guard for the serial scan button, reset when the serial popup closes and in OnAppearing.
    /// </summary>
    private bool serialScannedBtnPressed;

    private bool OppositeChecker;

    private bool fromAltUoM;

    #endregion

    #region Code to fill dropdown

    /// <summary>
    /// Public and static, so a new page instance replaces the search box that earlier instances
    /// referenced.
    /// </summary>
    public static ImprovedComboBox<ComboBoxListData> orderSearchBar;
    private List<ItemMaster> comboBoxItemMasterData;
    private ZenObservableCollection<ComboBoxListData> comboData;

    /// <summary>
    /// coPopup is the open quantity dialog closed by ClosePickItemDialog, and serialPopup is the
    /// serial popup closed by its Close button.
    /// </summary>
    PopupElement coPopup;
    PopupElement serialPopup;

    #endregion
    
    #region Wait Event for Dialog box apperance

    /** Pauses items asks the user for confirmation or cancel
     *Only has an effect when multiple of the same item is needed
     */
    private EventWaitHandle waitForCancelOrPick;

    #endregion

    public async Task<PermissionStatus> CameraPermissionAtRuntime()
    {
        // Permission is requested only when it is not already granted, and the final status is
        // returned.
        var camStatus = await Permissions.CheckStatusAsync<Permissions.Camera>();
        if (camStatus != PermissionStatus.Granted)
            camStatus = await Permissions.RequestAsync<Permissions.Camera>();

        return camStatus;
    }

    #region Private Class Methods and Variables

    /// <summary>
    /// The row an alt-UoM dialog works on. It is null outside such a dialog.
    /// </summary>
    CustomerOrderItemAllocation uomItem = null;
    /// <summary>
    /// Unit amount still to distribute in alt-UoM picking. It is reset to 1 after each
    /// distribution.
    /// </summary>
    private int uomQty = 1;
    /// <summary>
    /// The setting is read once when the page is created.
    /// </summary>
    private byte OneToOneStatus = App.Settings.enableonetoonescanning;
    private bool searchWidthSet;
    private bool searchWidthReset;
    
    #endregion

    /// <summary>
    /// Static, so it holds the order of the most recently constructed page. ClaimOrder sets its
    /// PickClaimerId, and ConfirmPickItems adds to its PickedCount.
    /// </summary>
    private static Order RestOrder;
}
