/*
 * Drives picking of one transfer order on a MAUI page. It loads the order's allocated lines and
 * lets the user claim or release the order, then records picked quantities in memory until they
 * are confirmed. Search text from the combo box passes through a debounced handler and becomes an
 * item-master id, a SKU or UPC, or an alternate unit-of-measure barcode. CheckItemsPicked and the
 * ExecutePicking methods look for the first matching line with quantity left. SearchUnfocusTask
 * attaches a selection handler just before that line is selected; the handler opens the quantity
 * dialog or adds one unit, and RemoveSearchUnfocusEvent detaches it again. ConfirmPickItems sends
 * every recorded pick over REST and stores the picks offline when an OfflineException is thrown.
 */
using Core.Classes;
using Core.Data;
using Core.Elements;
using Core.Helpers;
using Core.Lang;
using Core.Rest;
using ItemMaster = Core.Data.ItemMaster;
using Core.Views;
using Core.Views.Elements;
using Core.Views.Elements.DataLists.Cells;
using Core.TelriLia;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZXing.Net.Maui;
using ZXing.Net.Maui.Controls;
using static Core.App;
using static Core.Helpers.StringHelper;

namespace Core;

public partial class PickTOPage : ContentPage
{
    /// <summary>
    /// Localized texts, all assigned in InitLexicon. The constructor calls InitLexicon before
    /// reading any of them, because the offline prompt and the page title use these values straight
    /// away.
    /// </summary>
    string mTitle, mTitle2, mRemoveClaim, mClaim, mSearchBy, mCancel, mConfirmPick, mPickAll, mPick, mAlreadyClaimed, mAlreadyClaimedMessage,
        mOk, mClaimFailed, mUnClaimFailed, mPickClaimError, mFullyPicked, mExpiryDate, mScanSerial, mOverScanned, mUnderScanned, mPickError,
        mError, mConnectionError, mFailedToScan, mCameraOptional, mPermissionDenied, mSearchFailed, mSearchComplete, mItemNotInList, mItemFound,
        mOrderNotFullyAllocated, mTransferOrderNumberHeader, offlineToRootTitle, offlineToRootMessage, offlineToRootAccept, mUomExceedsAllocated,
        mMissingRequiredForPickBody, mInformationRequiredHeader, mSave, mPickingConfirmationHeader, mPickingConfirmationBody, mYes, mNo;

    /// <summary>
    /// True only while the current user holds the claim. DetailDialog, PickOneToOne and
    /// PickWithAltUoM each refuse to pick while it is false. ClaimOrder and UnClaimOrder change it
    /// only after the returned user id matches the expected value.
    /// </summary>
    bool _Claimed;
    /// <summary>
    /// Static, so each new page replaces the list the previous one set. The handlers read its
    /// Table.SelectedItem, its _Items and its AvailableSerials.
    /// </summary>
    public static PickTransferItemDataListLoadable TransferOrderItemList;
    int _TransferOrderId;
    SaveDialogButton ClaimBtn, ConfirmPickBtn;
    CancelDialogButton CancelBtn;
    PopupCancelButton CancelPickBtn;
    EnhancedButton PickAllBtn, PickBtn, PickAltUoMBtn;
    XLabs.Forms.Controls.PopupLayout Popup;
    /// <summary>
    /// Picks recorded this session, keyed by (TransferOrderItemId, Location.Id, LotNumber,
    /// ExpirationDate). One order line picked from two lots therefore gives two entries. Tuple
    /// compares by value, so a key rebuilt from the same allocation finds the existing entry.
    /// ConfirmPickItems sends the values.
    /// </summary>
    Dictionary<Tuple<int, int, string, DateTime?>, TransferOrderItemPick> PickedItems;
    /// <summary>
    /// Serials selected for the open pick dialog. The serial panel's close button replaces this
    /// list, and SavePickItem checks its count against the amount picked and clears it after a
    /// successful save.
    /// </summary>
    ObservableList<SerialViewModelContainer> PickSerials;
    Image Barcode;
    public static ImprovedComboBox<ComboBoxListData> orderSearchBar;
    List<ItemMaster> comboBoxItemMasterData;
    List<ComboBoxListData> comboData;
    bool searchWidthSet;
    bool searchWidthReset;
    static Order RestOrder;
    bool cameraUsed;
    /// <summary>
    /// Stops a second tap on the serial button from opening another serial popup while one is open.
    /// It is reset by the panel's close button or by the "PickTOSerialButtonStatus" message.
    /// </summary>
    bool serialScanBtnPressed;
    /// <summary>
    /// Units per scan for the alternate unit-of-measure path. It is set from the matched
    /// ItemMasterUOM quantity, may be replaced by the modal's answer, and is used up across lines
    /// in PickWithAltUoM. It goes back to 1 when that method finishes or is cancelled.
    /// </summary>
    int uomQty = 1;
    PermissionStatus camAccess;
    PopupElement toPopup;
    PopupElement? serialPopup;
    ItemPicker pickerView;
    /// <summary>
    /// Auto-reset handle that DetailDialog blocks on from a pool thread. ClosePickItemDialog sets
    /// it and then nulls it, which lets the dialog's task finish.
    /// </summary>
    EventWaitHandle? waitForCancelOrPick;
    /// <summary>
    /// Allocation passed to DetailDialog. SavePickItem uses it instead of the table selection when
    /// it is non-null, and ClosePickItemDialog resets it to null.
    /// </summary>
    TransferOrderItemAllocation uomItem;
    /// <summary>
    /// Debounce source for search text. Each text change cancels the previous 300 ms wait, so only
    /// the last change in a burst gets through.
    /// </summary>
    CancellationTokenSource? _textChangedCts;
	public static string ScreenMode = "PickItemListPortrait";

    /// <summary>
    /// Asks the user only when the camera permission is not already granted. It returns whatever
    /// status results, which can still be a refusal.
    /// </summary>
    public async Task<PermissionStatus> CameraPermissionAtRuntime()
    {
        PermissionStatus status = await Permissions.CheckStatusAsync<Permissions.Camera>();

        if (status != PermissionStatus.Granted)
        {
            status = (await Permissions.RequestAsync<Permissions.Camera>());
        }
        return status;
    }

    /// <summary>
    /// Builds a primary toolbar button that shows the order notes in an alert with a single OK
    /// button.
    /// </summary>
    ToolbarItem ViewNoteToolbarItem(string notes)
    {
        var noteToolbarItem = new ToolbarItem
        {
            Order = ToolbarItemOrder.Primary,
            IconImageSource = new FontImageSource
            {
                FontFamily = "GoogleIcons",
                Glyph = "\uEB9D",
                Size = 24,
                Color = AppColors.lessUrgentAlert
            }
        };
        noteToolbarItem.Clicked += async (s, e) =>
        {
            var notesAlert = new ZenAlert(ZenStrings.NotesWithColon, notes, mOk, String.Empty, true, false);
            await notesAlert.DisplayZenAlert();
        };
        return noteToolbarItem;
    }

    /// <summary>
    /// Only the reference in restOrder is kept, in the static RestOrder. Claim changes and the
    /// PickedCount total are written to that same object, so code holding it sees them.
    /// </summary>
    public PickTOPage(int transferOrderId, bool claimed, ref Order restOrder)
    {
        HideSoftInputOnTapped = true;
        var toolbarMenu = new SettingsToolBarMenu();
        toolbarMenu.AddSettingsToolBar(this);
        IPhoneManager.SetSafeZoneArea(this);
        RestOrder = restOrder;
        // Must run before the connectivity check and the Title assignment, because both use
        // strings set in InitLexicon.
        InitLexicon();

        // Without internet access the user is sent toward the home page, but construction still
        // goes on, so every field below is initialised either way.
        if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            GenericPageRefresh.NavigateToHomePageFromCurrentPage(this, offlineToRootTitle, offlineToRootMessage, offlineToRootAccept, String.Empty);

        // A disabled blank toolbar item is added after the notes button to act as spacing.
        if (RestOrder.TONotes.StringContainsText())
        {
            ToolbarItems.Add(ViewNoteToolbarItem(RestOrder.TONotes));
            ToolbarItems.Add(new ToolbarItem { Text = " ", IsEnabled = false, Order = ToolbarItemOrder.Primary });
        }

        _Claimed = claimed;
        searchWidthSet = false;
        searchWidthReset = false;

        Title = _Claimed ? mTitle2 : mTitle;

        this.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);

        _TransferOrderId = transferOrderId;
        PickedItems = new Dictionary<Tuple<int, int, string, DateTime?>, TransferOrderItemPick>();
        PickSerials = new ObservableList<SerialViewModelContainer>();

        //Create SearchBar for list and search for items.
        TransferOrderItemList = new PickTransferItemDataListLoadable(_TransferOrderId);
        // Loading runs on a pool thread and is not awaited, so the list can still be empty when
        // the first search arrives.
        Task.Run(async () => await TransferOrderItemList.LoadDataListAsync());
        // A row tap opens the quantity dialog directly. Selection-driven handlers are attached
        // only while a search result is being selected.
        TransferOrderItemList.Table.ItemTapped += ShowPickItemDialog;
        
        //Create GridHeaderRow
        var orderNumberHeader = new PageHeaderLabel(mTransferOrderNumberHeader);
        orderNumberHeader.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);
        
        var orderNumber = new PageHeaderLabel(_TransferOrderId.ToString());
        orderNumber.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);
        orderNumber.HorizontalTextAlignment = TextAlignment.Start;

        ClaimBtn = new SaveDialogButton(_Claimed ? mRemoveClaim : mClaim);
        // The button is disabled until the call finishes. ClaimOrder and UnClaimOrder turn it back
        // on from the main thread once the outcome has been shown.
        ClaimBtn.Clicked += async (object sender, EventArgs e) =>
        {
            ClaimBtn.IsEnabled = false;
            if (_Claimed)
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

        // Column weights 15, 45 and 40 hold the header label, the order number and the claim
        // button.
        var headerRow = new InputGrid(new List<View> { orderNumberHeader, orderNumber, ClaimBtn }, new List<int> { 15, 45, 40 });
        //The Search Bar and related functionality

        orderSearchBar = new ImprovedComboBox<ComboBoxListData>(new ComboBoxActions
        {
            TextChanged = ItemMasterComboBox_TextChanged,
            SearchLostFocus = ItemMasterComboBox_TextChanged,
            SearchGainedFocus = ItemMasterComboBox_GainedFocus,
            ItemSelected = ItemMasterComboBox_ItemSelected,
            DisabledDropDown = false
        }, true);
        // Text changes and loss of focus both go to ItemMasterComboBox_TextChanged. That handler
        // only filters the dropdown while the field is focused; the unfocused run is what resolves
        // the text to a line and starts picking.
        orderSearchBar.HorizontalOptions = LayoutOptions.Fill;
        orderSearchBar.VerticalOptions = LayoutOptions.Start;
        orderSearchBar.SearchBar.Placeholder = ZenStrings.ScanOrSearchItems;

        //Create pick confirmation popup

        CancelBtn = new CancelDialogButton(mCancel);

        // Leaving with Cancel sends nothing, so any quantities in PickedItems are dropped with the
        // page.
        CancelBtn.Clicked += NavBack;
        CancelBtn.HorizontalOptions = LayoutOptions.Fill;
        CancelBtn.BackgroundColor = AppColors.ZenCharcoalGray;
        CancelBtn.TextColor = Colors.White;
        
        ConfirmPickBtn = new SaveDialogButton(mConfirmPick);
        
        ConfirmPickBtn.HorizontalOptions = LayoutOptions.Fill;
        ConfirmPickBtn.Clicked += ConfirmPickItems;
        // Confirm starts enabled only if the page opened on an order the user already claimed.
        ConfirmPickBtn.IsEnabled = _Claimed;
        ConfirmPickBtn.TextColor = Colors.White;

        StackLayout PartialAllocationLayout = new StackLayout
        {
            Spacing = 0,
            Orientation = StackOrientation.Horizontal,
            Margin = new Thickness(0, -20, 0, 0),
            IsVisible = restOrder.PartiallyAllocated
        };

        Image PartialAllocationImg = new Image() {
            Source = ImageSource.FromFile("partialallocationerror.png"),
            BackgroundColor = Colors.Orange,
            HorizontalOptions = LayoutOptions.Start
        };

        Label PartialAllocationMsg = new Label()
        {
            Text = mOrderNotFullyAllocated,
            HorizontalOptions = LayoutOptions.Start,
            VerticalOptions = LayoutOptions.Center,
            BackgroundColor = Colors.Orange,
            TextColor = Colors.White,
            WidthRequest = 165,
            Padding = new Thickness(10, 5, 0, 5)
        };

        PartialAllocationLayout.Children.Add(PartialAllocationImg);
        PartialAllocationLayout.Children.Add(PartialAllocationMsg);

        

        Popup = new XLabs.Forms.Controls.PopupLayout(true);

        //We need to grid to center the buttons
        Grid ConfirmPickGrid = new Grid()
        {
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Center,
            ColumnSpacing = 10
        };

        ConfirmPickGrid.Add(CancelBtn, 0, 0);
        ConfirmPickGrid.Add(ConfirmPickBtn, 1, 0);

        //Create Page Layout

        Grid PickTOGrid = new Grid()
        {
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Fill,
            Padding = 10,
            RowSpacing = 10
        };
        
        // With the partial-allocation banner the grid has five rows instead of four. Every later
        // control moves down one row, and the row choices below follow the same flag.
        if (restOrder.PartiallyAllocated == true)
        {
            PickTOGrid.AddRowDefinition(new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) });
            PickTOGrid.AddRowDefinition(new RowDefinition { Height = new GridLength(75, GridUnitType.Absolute) });
            PickTOGrid.AddRowDefinition(new RowDefinition { Height = GridLength.Auto });
            PickTOGrid.AddRowDefinition(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            PickTOGrid.AddRowDefinition(new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) });
        }
        else
        {
            PickTOGrid.AddRowDefinition(new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) });
            PickTOGrid.AddRowDefinition(new RowDefinition { Height = GridLength.Auto });
            PickTOGrid.AddRowDefinition(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            PickTOGrid.AddRowDefinition(new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) });
        }

        PickTOGrid.Add(headerRow, 0, 0);
        //if PO is partially allocated, then add warning label
        if (restOrder.PartiallyAllocated == true)
        {
            PickTOGrid.Add(PartialAllocationLayout, 0, 1);
        }
        // Row 1 without the banner and row 2 with it. The list and the button row move down the
        // same way.
        PickTOGrid.Add(orderSearchBar, 0, restOrder.PartiallyAllocated == false ? 1 : 2);
        PickTOGrid.Add(TransferOrderItemList, 0, restOrder.PartiallyAllocated == false ? 2 : 3);
        PickTOGrid.Add(ConfirmPickGrid, 0, restOrder.PartiallyAllocated == false ? 3 : 4);
        Popup.Content = PickTOGrid;

        //create the Dialog that is shown when picking.
        CancelPickBtn = new PopupCancelButton(mCancel);

        CancelPickBtn.Clicked += ClosePickItemDialog;
        CancelPickBtn.BackgroundColor = AppColors.ZenCharcoalGray;
        CancelPickBtn.TextColor = Colors.White;

        // Fills the entry with its Max, which is the remaining quantity, then saves. SavePickItem
        // also reads Max directly when the sender is this button.
        PickAllBtn = new PopupAllButton(mPickAll);
        PickAllBtn.Clicked += (object sender, EventArgs e) =>
        {
            pickerView.PickerEntry.Text = pickerView.PickerEntry.Max.ToString();
            SavePickItem(sender, e);
        };

        // Both save buttons share SavePickItem. It tells them apart by sender, and only
        // PickAltUoMBtn reduces uomQty.
        PickBtn = new PopupSaveButton(mSave);
        PickBtn.Clicked += SavePickItem;

        PickAltUoMBtn = new PopupSaveButton(mSave);
        PickAltUoMBtn.Clicked += SavePickItem;

        Content = PickTOGrid;

        // The item-master dropdown data is filled once the page has loaded, on the dispatcher. The
        // text handler puts orderSearchBar.AllData back when the search is cleared.
        this.Loaded += async (sender, e) =>
        {
            await Dispatcher.DispatchAsync(() =>
            {
                orderSearchBar.ListItems = ItemMasterDataAccess.GetItemMastersForComboBox(true);
                orderSearchBar.SetFinalData();
            });
        };
    }

    /// <summary>
    /// A not-in-list message keeps the search text and refocuses the search bar. Any other message
    /// vibrates and shows the fully-picked alert, whatever text was passed in, then clears the
    /// search.
    /// </summary>
    async void PlayAudioAlert(string message)
    {
        if (message == mItemNotInList)
        {
            RemoveSearchUnfocusEvent(true);
            orderSearchBar.Focus();
        }
        else
        {
            try
            {
                // Any failure to vibrate is swallowed so the alert below is still shown.
                Vibration.Vibrate();
            }
            catch (Exception) { }
            await new ZenAlert(mSearchComplete, mFullyPicked, mOk, String.Empty, true).DisplayZenAlert();
            orderSearchBar.SearchBar.Text = string.Empty;
            RemoveSearchUnfocusEvent();
        }
    }

    /// <summary>
    /// Attaches the handler that reacts when the code next sets Table.SelectedItem. When the
    /// one-to-one scanning setting is 1 and the camera was not used, each selection adds one unit;
    /// otherwise the quantity dialog opens. Each call adds another subscription, so it has to be
    /// paired with RemoveSearchUnfocusEvent or the handler runs once per attachment.
    /// </summary>
    void SearchUnfocusTask()
    {
        if (App.Settings.enableonetoonescanning != 1 || cameraUsed)
        {
            TransferOrderItemList.Table.ItemSelected += ShowPickItemDialog;
            return;
        }

        TransferOrderItemList.Table.ItemSelected += PickOneToOne;
    }

    void RemoveSearchUnfocusEvent(bool keepSearch = false)
    {
        // Removing a handler that is not attached does nothing in C#, so both removals are safe to
        // run whichever one SearchUnfocusTask added.
        TransferOrderItemList.Table.ItemSelected -= ShowPickItemDialog;
        TransferOrderItemList.Table.ItemSelected -= PickOneToOne;
        // Cleared only after both handlers are detached, so the change of selection opens no
        // dialog and picks no unit.
        TransferOrderItemList.Table.SelectedItem = null;

        if (!keepSearch)
        {
            orderSearchBar.SearchBar.Text = string.Empty;
        }

        // Focus is set on the main thread so the next scan goes into the search field.
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            orderSearchBar.SearchBar.Focus();
        });
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);
    }

    /// <summary>
    /// Opens the quantity popup for the selected line, or for allocatedItem when isAltUoM is set.
    /// The returned task finishes only after ClosePickItemDialog signals waitForCancelOrPick. The
    /// early exits for an unclaimed order, no selection, or a line with nothing left return true at
    /// once.
    /// </summary>
    async Task<bool> DetailDialog(object sender = null, EventArgs e = null, TransferOrderItemAllocation allocatedItem = null, int amountToPick = 0, bool isAltUoM = false)
    {
        if (!_Claimed)
        {
            await new ZenAlert("", mPickClaimError, mOk, String.Empty, true).DisplayZenAlert();
            RemoveSearchUnfocusEvent();
            return true;
        }

        // Outside the alternate unit-of-measure path the dialog works on the table selection, so
        // with no selection it can only report a not-in-list alert.
        if (TransferOrderItemList.Table.SelectedItem == null && !isAltUoM)
        {
            await Task.Run(() =>
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    PlayAudioAlert(mItemNotInList);
                });
            });
            return true;
        }

        uomItem = allocatedItem;

        // A fresh handle for each dialog. ClosePickItemDialog sets it and nulls it, so an older
        // handle is never reused.
        waitForCancelOrPick = new EventWaitHandle(false, EventResetMode.AutoReset);

        var item = isAltUoM ? allocatedItem : (TransferOrderItemAllocation)TransferOrderItemList.Table.SelectedItem;
        var itemDecomposition = new Tuple<int, int, string, DateTime?>(item.TransferOrderItemId, item.Location.Id, item.LotNumber, item.ExpirationDate);
        // Remaining counts only this session's picks. Allocated 10 with 4 picked in PickedItems
        // leaves 6, and 6 becomes the picker's Max.
        double picked = PickedItems.ContainsKey(itemDecomposition) ? PickedItems[itemDecomposition].Quantity : 0;
        double remaining = item.AllocatedQuantity - picked;

        // A line counts as done when nothing remains and it is not serialized, or its serials
        // already match. A serialized line whose serials do not match still opens the dialog at
        // zero remaining, so the serial count can be corrected.
        if ((remaining <= 0 && !item.Serialized) ||
            (remaining <= 0 && item.Serialized && item.SerialsQtyMatchPickedQty))
        {
            if (!isAltUoM)
            {
                await new ZenAlert("", mFullyPicked, mOk, String.Empty, true).DisplayZenAlert();
            }
            RemoveSearchUnfocusEvent();
            return true;
        }
        else
        {
            // Alternate unit-of-measure clamp: asking for 12 with 5 remaining picks 5. Asking for
            // 3 with 5 remaining makes the dialog show 3.
            if (isAltUoM && amountToPick > remaining)
            {
                amountToPick = (int)remaining;
            }
            else if (isAltUoM)
            {
                remaining = amountToPick;
            }
        }

        // SavePickItem toggles these buttons off while it saves, so they are switched back on for
        // every new dialog.
        CancelPickBtn.IsEnabled = true;
        PickAllBtn.IsEnabled = true;
        PickBtn.IsEnabled = true;
        PickAltUoMBtn.IsEnabled = true;

        var DetailDialog = new StackLayout();

        var popupGrid = new StackLayout();

        List<int> stackInputGridColumnWidths = new List<int> { 4, 6 };

        PickerInputLabel inputTileIMFSKU = new PickerInputLabel(Lexicon.GetField("ITEMMASTER", "IMFSKU"));
        inputTileIMFSKU.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);
        PickerInputLabel inputValueIMFSKU = new PickerInputLabel(item.ItemMaster.SKU);
        inputValueIMFSKU.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);
        inputValueIMFSKU.HorizontalOptions = LayoutOptions.End;

        popupGrid.Children.Add(new InputGrid(new List<View> {
            inputTileIMFSKU, inputValueIMFSKU}, stackInputGridColumnWidths));

        if (!String.IsNullOrEmpty(item.LotNumber))
        {
            // Input for IMFLOTNO1
            PickerInputLabel inputTitleIMFLOTNO1 = new PickerInputLabel(Lexicon.GetField("ITEMMASTER", "IMFLOTNO", true));
            PickerInputLabel inputValueIMFLOTNO1 = new PickerInputLabel(item.LotNumber);
            inputValueIMFLOTNO1.SetAppThemeColor(Label.TextColorProperty, Colors.Black, Colors.White);
            inputValueIMFLOTNO1.HorizontalOptions = LayoutOptions.End;
            popupGrid.Children.Add(new InputGrid(new List<View> {
            inputTitleIMFLOTNO1, inputValueIMFLOTNO1}, stackInputGridColumnWidths));
        }

        if (item.ExpirationDate != null)
        {
            PickerInputLabel inputTitleExpiryDate = new PickerInputLabel(mExpiryDate);
            inputTitleExpiryDate.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);
            PickerInputLabel inputValueExpiryDate = new PickerInputLabel(String.Format("{0:MM/dd/yyyy}", item.ExpirationDate));
            inputValueExpiryDate.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);
            inputValueExpiryDate.HorizontalOptions = LayoutOptions.End;
            popupGrid.Children.Add(new InputGrid(new List<View> {
            inputTitleExpiryDate, inputValueExpiryDate}, stackInputGridColumnWidths));
        }

        // Input for Qty
        var inputTitleQty = new PickerInputLabel($"{Lexicon.GetField("ITEMMASTER", "IMFQTY", true)} to Pick");
        inputTitleQty.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);
        var inputValueQty = new PickerInputLabel(remaining.ToString());
        inputValueQty.HorizontalOptions = LayoutOptions.End;
        inputValueQty.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);
        popupGrid.Children.Add(new InputGrid(new List<View> {
            inputTitleQty, inputValueQty}, stackInputGridColumnWidths));

        //Input for IT.TotRequired
        var inputTitleTotRequired = new PickerInputLabel($"Total {Lexicon.GetField("ITEMMASTER", "IMFQTY", true)} Ordered");
        inputTitleTotRequired.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);
        inputTitleTotRequired.HorizontalTextAlignment = TextAlignment.Start;
        var inputValueTotRequired = new PickerInputLabel(item.Quantity.ToString());
        inputValueTotRequired.HorizontalOptions = LayoutOptions.End;
        inputValueTotRequired.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);
        popupGrid.Children.Add(new InputGrid(new List<View> {
            inputTitleTotRequired, inputValueTotRequired}, stackInputGridColumnWidths));

        BoxView addLine = new BoxView()
        {
            Color = AppColors.PopupLineSeperator,
            HeightRequest = 1,
            HorizontalOptions = LayoutOptions.Fill
        };
        popupGrid.Children.Add(addLine);

        pickerView = new ItemPicker(false, false);
        pickerView.PickerEntry.AutomationId = "PickCOItemPicker";
        pickerView.PickerEntry.SetAppThemeColor(Entry.TextColorProperty, Colors.Black, Colors.White);
        pickerView.IncrementButton.AutomationId = "PickCOIncrement";
        pickerView.DecrementButton.AutomationId = "PickCODecrement";
        // Convert.ToInt32 rounds a fractional remaining to the nearest whole number, with halves
        // going to the even neighbour, so 2.5 gives a Max of 2.
        pickerView.PickerEntry.Max = Convert.ToInt32(remaining);

        // The alternate unit-of-measure dialog hides the picker but still fills its text, because
        // SavePickItem reads the amount from that text.
        if (!isAltUoM)
        {
            //Input for Qty Pick
            popupGrid.Children.Add(pickerView);
        }
        else
        {
            pickerView.PickerEntry.Text = remaining.ToString();
        }

        if (item.Serialized == true)
        {
            //Add Scan Serial
            var serialButton = new SerialScanButton(mScanSerial);

            serialButton.Clicked += (sender, e) =>
            {
                if (serialScanBtnPressed) return;
                serialScanBtnPressed = true;
                // The serial panel is asked for the serials already picked plus the amount now
                // entered. With 2 picked and 3 entered it asks for 5.
                double amountToPickAdj = picked + Convert.ToDouble(pickerView.PickerEntry.Text);
                var itemKey = new Tuple<int, int>(item.ItemMaster.IMasterId, item.Location.Id);
                // Serials come from the pool keyed by item master and location, shared by every
                // line of that item at that location.
                var serialPanel = new PickSerialLayout(TransferOrderItemList.AvailableSerials[itemKey], amountToPickAdj, PickSerials);
                var serialPopupGrid = new StackLayout
                {
                    serialPanel,
                };

                // Ignores a second tap on the close button while the popup is closing.
                bool serialBtnClosed = false;

                serialPanel.CloseButton.Clicked += (sender, e) =>
                {
                    if (serialBtnClosed) return;
                    serialBtnClosed = true;
                    serialScanBtnPressed = false;
                    // The panel's list becomes the selection that SavePickItem checks against the
                    // amount picked.
                    PickSerials = serialPanel.Serials;
                    serialPopup.ClosePopupElement();
                };
                serialPopup = new PopupElement(popupView: serialPopupGrid);
                Navigation.PushModalAsync(serialPopup);

                // On this message the scan-button guard is reset and the subscription is removed,
                // so it handles a single message.
                MessagingCenter.Subscribe<PopupElement>(this, "PickTOSerialButtonStatus", messageSender =>
                {
                    serialScanBtnPressed = false;
                    MessagingCenter.Unsubscribe<PopupElement>(this, "PickTOSerialButtonStatus");
                });
            };

            popupGrid.Children.Add(serialButton);
        }

        // The alternate unit-of-measure dialog offers only its own save button. The normal dialog
        // offers save and pick-all.
        if (isAltUoM)
        {
            popupGrid.Children.Add(PickAltUoMBtn);
        }
        else
        {
            popupGrid.Children.Add(PickBtn);
            popupGrid.Children.Add(PickAllBtn);
        }
        popupGrid.Children.Add(CancelPickBtn);

        popupGrid.Spacing = 10;

        var scrollview = new ScrollView();
        scrollview.Content = popupGrid;
        DetailDialog.Children.Add(scrollview);

        MainThread.BeginInvokeOnMainThread(() =>
        {
            orderSearchBar.Unfocus();
        });

        toPopup = new PopupElement(popupView: scrollview);
        await Navigation.PushModalAsync(toPopup);
        // Blocking on a pool thread keeps the UI thread free. WaitOne returns true once the handle
        // is set, so that is the value returned.
        return await Task.Run(() => waitForCancelOrPick.WaitOne());
    }

    /// <summary>
    /// Sums what is still unpicked according to each allocation's PickedQuantity. Lines (10
    /// allocated, 4 picked) and (5, 5) give 6 + 0 = 6.
    /// </summary>
    double GetTotalAllocated(List<TransferOrderItemAllocation> items)
    {
        double totalAllocated = 0;

        foreach (var item in items)
        {
            totalAllocated += item.AllocatedQuantity - item.PickedQuantity;
        }

        return totalAllocated;
    }
    /// <summary>
    /// Shows SKU, description and allocated total with a picker capped at that total. It returns
    /// the entered amount on Save, the whole total on Pick All, and 0 on Cancel. Like DetailDialog,
    /// it waits on a handle, here set by the popup's Disappearing event.
    /// </summary>
    async Task<int> PickAltUoMModal(int itemMasterId, double totalAllocated)
    {
        int pickedQty = 0;

        var item = ItemMasterDataAccess.GetItemMasterById(itemMasterId);

        var itemLabel = new Label();
        itemLabel.BindingContext = item;
        // Binds by the item master's property names "imastersku" and "imasterdesc", so the labels
        // follow the bound object rather than a copied value.
        itemLabel.SetBinding(Label.TextProperty, "imastersku");
        itemLabel.SetAppThemeColor(Label.TextColorProperty, AppColors.LabelText, AppColors.LabelTextDark);
        itemLabel.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);
        Grid.SetColumnSpan(itemLabel, 2);

        var itemDescText = new Label();
        itemDescText.BindingContext = item;
        itemDescText.SetBinding(Label.TextProperty, "imasterdesc");
        itemDescText.SetAppThemeColor(Label.TextColorProperty, AppColors.LabelText, AppColors.LabelTextDark);
        itemDescText.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);
        Grid.SetColumnSpan(itemDescText, 2);

        var allocQty = new Label();
        allocQty.Text = $"Allocated Quantity: {totalAllocated}";
        allocQty.SetAppThemeColor(Label.TextColorProperty, AppColors.LabelText, AppColors.LabelTextDark);
        allocQty.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);
        Grid.SetColumnSpan(allocQty, 2);

        var uomPicker = new ItemPicker(false, false);
        uomPicker.PickerEntry.SetAppThemeColor(Entry.TextColorProperty, Colors.Black, Colors.White);
        // The cast truncates, so a total of 7.5 caps the picker at 7.
        uomPicker.PickerEntry.Max = (int)totalAllocated;
        uomPicker.PickerEntry.Text = "0";
        Grid.SetColumnSpan(uomPicker, 2);

        var btnSave = new EnhancedButton()
        {
            Text = mSave,
            BackgroundColor = AppColors.SaveButtonBackground,
            TextColor = AppColors.ButtonText,
            HeightRequest = 50,
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.End,
        };

        var btnCancel = new EnhancedButton()
        {
            Text = mCancel,
            BackgroundColor = AppColors.CancelButtonBackground,
            TextColor = AppColors.ButtonText,
            HeightRequest = 50,
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.End,
        };

        var btnPickAll = new EnhancedButton()
        {
            Text = mPickAll,
            TextColor = AppColors.ButtonText,
            HeightRequest = 50,
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.End,
        };
        btnPickAll.SetAppThemeColor(BackgroundColorProperty, AppColors.ZenCharcoalGray, AppColors.ZenBlueGray);

        var grid = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) },
                new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) },
                new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) },
                new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) },
                new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) },
                new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) }
            },
            HorizontalOptions = LayoutOptions.Fill,
        };

        grid.Add(itemLabel, 0, 0);
        grid.Add(itemDescText, 0, 1);
        grid.Add(allocQty, 0, 2);
        grid.Add(uomPicker, 0, 3);
        grid.Add(btnSave, 0, 4);
        grid.Add(btnPickAll, 0, 5);
        grid.Add(btnCancel, 0, 6);

        var waitEvent = new EventWaitHandle(false, EventResetMode.AutoReset);

        var uomPopup = new PopupElement(popupView: grid);
        // Every button closes the popup, and any way of closing it raises Disappearing, which ends
        // the wait.
        uomPopup.Disappearing += (s, e) => waitEvent.Set();
        btnSave.Clicked += async (sender, e) =>
        {
            pickedQty = Convert.ToInt32(uomPicker.PickerEntry.Text);
            await uomPopup.ClosePopupElement();
        };
        btnPickAll.Clicked += async (sender, e) =>
        {
            pickedQty = (int)totalAllocated;
            await uomPopup.ClosePopupElement();
        };
        btnCancel.Clicked += async (sender, e) =>
        {
            await uomPopup.ClosePopupElement();
        };

        await Navigation.PushModalAsync(uomPopup);
        await Task.Run(() => waitEvent.WaitOne());
        return pickedQty;
    }

    /// <summary>
    /// Spreads one alternate unit-of-measure scan across the lines for the same item master, in
    /// list order. Each line is filled up to its allocation until the scanned quantity is used up.
    /// </summary>
    async void PickWithAltUoM(List<TransferOrderItemAllocation> items)
    {
        if (!_Claimed)
        {
            await new ZenAlert("", mPickClaimError, mOk, String.Empty, true).DisplayZenAlert();
            RemoveSearchUnfocusEvent();
            return;
        }

        double totalAllocated = GetTotalAllocated(items);

        // A pack larger than everything still unpicked is refused, and the search text is kept so
        // the user can see what was scanned.
        if (totalAllocated < uomQty)
        {
            await new ZenAlert("", mUomExceedsAllocated, mOk, String.Empty, true).DisplayZenAlert();
            RemoveSearchUnfocusEvent(true);
            return;
        }
        
        // With one-to-one scanning off, the modal lets the user change the quantity. With it on,
        // the pack quantity from the barcode is used as it stands.
        if (App.Settings.enableonetoonescanning != 1)
        {
            int itemMasterId = items.FirstOrDefault().ItemMaster.IMasterId;
            uomQty = await PickAltUoMModal(itemMasterId, totalAllocated);
        }

        // Cancel returns 0. uomQty goes back to 1 and nothing is picked.
        if (uomQty <= 0)
        {
            uomQty = 1;
            RemoveSearchUnfocusEvent();
            return;
        }

        foreach (var item in items)
        {
            // Example with uomQty 12: line A has 10 allocated and 4 picked this session, so it is
            // topped up by 6, leaving 6. Line B has 8 allocated and 0 picked; it takes 6, which
            // reaches 0 and ends the loop.
            if (item.PickedQuantity < item.AllocatedQuantity)
            {
                var key = Tuple.Create<int, int, string, DateTime?>(item.TransferOrderItemId, item.Location.Id, item.LotNumber, item.ExpirationDate);

                if (!PickedItems.ContainsKey(key))
                {
                    var newPickedItem = new TransferOrderItemPick(item);
                    PickedItems.Add(key, newPickedItem);
                }

                // A line that the pack would fill or overflow is capped at its allocation, and
                // only the part actually added is taken off uomQty.
                if (item.PickedQuantity + uomQty >= item.AllocatedQuantity)
                {
                    var lessUomQty = item.AllocatedQuantity - PickedItems[key].Quantity;
                    PickedItems[key].Quantity = item.AllocatedQuantity;
                    item.PickedQuantity = item.AllocatedQuantity;

                    // The cast truncates a fractional shortfall before it is subtracted.
                    uomQty -= (int)lessUomQty;
                }
                else
                {
                    PickedItems[key].Quantity += uomQty;
                    item.PickedQuantity += uomQty;
                    uomQty -= uomQty;
                }
                long[] message = new long[] {
                        item.ItemMaster.IMasterId, //This is the IMasterId: 0
                        item.TransferOrderItemId //This is the ID for the order row
                    };
                // The topic ends with the order-line id, so only the view for that row receives
                // the update.
                MessagingCenter.Send(this, $"updatePickItem{message[1]}", message); //Linked to ItemPickRowView

                // Stops once the pack is used up and resets uomQty to 1 for the next scan.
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

    /// <summary>
    /// Runs on every text change and on loss of focus. The dropdown is shown only while the field
    /// has focus. After a 300 ms quiet period the text is handled as empty, as an "IM+" id code, or
    /// as SKU/UPC text. While focused, SKU/UPC text only filters the dropdown; when unfocused it
    /// selects a line and starts picking.
    /// </summary>
    private async void ItemMasterComboBox_TextChanged(object sender, EventArgs e)
    {
        ZenSearchEntry itemSearch = (ZenSearchEntry)sender;

        await Dispatcher.DispatchAsync(() =>
        {
            orderSearchBar.DropDown.IsVisible = itemSearch.IsFocused ? true : false;
        });

        _textChangedCts?.Cancel();
        _textChangedCts = new CancellationTokenSource();

        var token = _textChangedCts.Token;

        try
        {
            // Task.Delay throws TaskCanceledException when a newer change cancels the token, which
            // makes this run return without doing anything.
            await Task.Delay(300, token);
        }
        catch (TaskCanceledException)
        {
            return;
        }

        if (string.IsNullOrWhiteSpace(itemSearch.Text))
        {
            await Dispatcher.DispatchAsync(() =>
            {
                TransferOrderItemList.ClearSearch();
                orderSearchBar.ListItems = orderSearchBar.AllData;
            });
        }
        else if(itemSearch.Text.StartsWith("IM+")) //The text begins like this: "IM+" as we have a QR code
        {
            // Drops the three-character prefix, so "IM+42" gives "42".
            var text = itemSearch.Text.Substring(3, itemSearch.Text.Length - 3);

            try
            {
                // A non-numeric id and a failed lookup both end in the catch block, which alerts
                // only when the field no longer has focus.
                var itemMaster = ItemMasterDataAccess.GetItemMasterById(Convert.ToInt32(text));
                itemSearch.Text = itemMaster.imastersku; //the computer thinks this is a code so, search will return nothing unless we reset the text.
            }
            catch (Exception)
            {
                if(!itemSearch.IsFocused)
                {
                    PlayAudioAlert(mItemNotInList); //not, that the barcode should never fail.
                }
            }
        }
        else
        {
            // Lowered so the filter calls receive lower-case text.
            string textToLower = itemSearch.Text.ToLower();

            if (itemSearch.IsFocused)
            {
                await Dispatcher.DispatchAsync(() =>
                {
                    orderSearchBar.ListItems = ItemMasterDataAccess.GetFilteredItems(textToLower, true);
                });
            }
            else
            {
                // Unfocused text is tried first as an item master, then as an alternate barcode,
                // and otherwise reported as not in the list.
                var itemMaster = ItemMasterDataAccess.GetItemByFilter(textToLower, true);
                if (itemMaster != null)
                {
                    CheckItemsPicked(0, TransferOrderItemList._Items, "ID", null, itemMaster.imasterid);
                    TransferOrderItemList.IsEnabled = true;
                }
                else
                {
                    var itemMasterUOM = ItemMasterUOMDataAccess.GetItemMasterUOMByAltBarcode(itemSearch.Text);
                    if (itemMasterUOM != null)
                    {
                        // Sets the pack size before PickWithAltUoM, which fills lines with it and
                        // may replace it with the modal's answer.
                        uomQty = itemMasterUOM.quantity;
                        List<TransferOrderItemAllocation> items = TransferOrderItemList._Items.FindAll(filteredItem =>
                            filteredItem.ItemMaster.IMasterId == itemMasterUOM.imasterid);
                        PickWithAltUoM(items);
                        TransferOrderItemList.IsEnabled = true;
                    }
                    else
                    {
                        PlayAudioAlert(mItemNotInList);
                        TransferOrderItemList.IsEnabled = true;
                    }
                }
            }
        }
    }

    private async void ItemMasterComboBox_GainedFocus(object sender, EventArgs e)
    {
        // Clears any earlier dropdown selection when the field gains focus.
        if (orderSearchBar.DropDown.SelectedItem != null)
        {
            await Dispatcher.DispatchAsync(() =>
            {
                orderSearchBar.DropDown.SelectedItem = null;
            });
        }

        ZenSearchEntry itemSearch = (ZenSearchEntry)sender;
        // An empty field is unfocused and then refocused on its search bar, on the dispatcher.
        if (string.IsNullOrEmpty(itemSearch.Text) || string.IsNullOrWhiteSpace(itemSearch.Text))
        {
            await Dispatcher.DispatchAsync(() =>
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
            // With nothing selected the cast gives null and reading Id throws. The catch only logs
            // this, and the unfocus below still runs.
            ComboBoxListData selectedItem = (ComboBoxListData)orderSearchBar.DropDown.SelectedItem;
            await Dispatcher.DispatchAsync(() =>
            {
                // Clears the search text before picking by the selected entry's Id, which is used
                // as an item-master id.
                orderSearchBar.SearchBar.Text = String.Empty;
            });
            CheckItemsPicked(0, TransferOrderItemList._Items, "ID", null, selectedItem.Id);
        }
        catch (Exception e2)
        {
            System.Diagnostics.Debug.WriteLine("Nothing Selected on Pick TO");
        }

        await Dispatcher.DispatchAsync(() =>
        {
            orderSearchBar.Unfocus();
        });
    }

    /// <summary>
    /// Empty text resets the list. "IM+" text picks by id only when the id is positive and the
    /// entry is unfocused. Other text filters the list: no results gives a not-in-list alert, and
    /// results pick the first exact SKU match, then the first exact UPC match.
    /// </summary>
    private async void SearchOrderItems(object sender, EventArgs args)
    {
        EntryKeyboardToggle itemSearch = (EntryKeyboardToggle)sender;
        if (string.IsNullOrWhiteSpace(itemSearch.Text))
        {	// text is empty; reset itemlist to default
            TransferOrderItemList.ClearSearch();
        }
        else if (itemSearch.Text.StartsWith("IM+")) //The text begins like this: "IM+" as we have a QR code
        {
            var text = itemSearch.Text.Substring(3, itemSearch.Text.Length - 3);

            if (text != "")
            {
                int id = 0;

                try
                {
                    // A conversion failure leaves id at 0, which the check below skips.
                    id = Convert.ToInt32(text);
                }
                catch (Exception ex)
                {
                    //We don't really care
                }

                if (id > 0)
                {
                    if (!itemSearch.IsFocused)
                    {
                        try
                        {
                            var itemMaster = ItemMasterDataAccess.GetItemMasterById(id);
                            if (itemMaster != null)
                            {
                                CheckItemsPicked(0, TransferOrderItemList._Items, "ID", null, itemMaster.imasterid);
                            }
                        }
                        catch (Exception)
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
        }
        else if (TransferOrderItemList.SearchOrderItems(itemSearch.Text) < 1)
        {
            // "I", "IM" and "IM+" are the opening characters of an id code, so a partly entered
            // code raises no alert.
            if (itemSearch.Text == "I" || itemSearch.Text == "IM" || itemSearch.Text == "IM+")
            {
                //These probably were meant for the above code so do nothing.
            }
            else if (!itemSearch.IsFocused)
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    PlayAudioAlert(mItemNotInList);
                });
            }
        }
        else
        {
            //There is only one search result. It apparently matches an item SKU or UPC. We can pick it now
            foreach (var item in TransferOrderItemList._Items)
            {
                // Every line is checked for a SKU match before any UPC check, and the first hit
                // ends the method.
                if (item.ItemMaster.SKU.ToLower() == itemSearch.Text.ToLower() && !itemSearch.IsFocused)
                {
                    CheckItemsPicked(0, TransferOrderItemList._Items, "SKU", itemSearch.Text, -1);
                    return;
                }
            }

            foreach (var item in TransferOrderItemList._Items)
            {
                if (item.ItemMaster.UPC.ToLower() == itemSearch.Text.ToLower() && !itemSearch.IsFocused)
                {
                    CheckItemsPicked(0, TransferOrderItemList._Items, "UPC", itemSearch.Text, -1);
                    return;
                }
            }
        }

    }

    /// <summary>
    /// Walks forward from index and returns the first position whose item master matches by id, SKU
    /// or UPC; any checker other than "ID" or "SKU" compares UPC. It returns -1 when nothing
    /// matches, including when index is already at or past Count.
    /// </summary>
    private int FindIndexOfSku(int index, List<TransferOrderItemAllocation> items, string checker, string code = null, int id = -1)
    {
        while (index < items.Count)
        {
            if (checker == "ID")
            {
                if (items[index].ItemMaster.IMasterId == id)
                {
                    return index;
                }
                else
                {
                    index++;
                }
            }
            else if (checker == "SKU")
            {
                if (items[index].ItemMaster.SKU.Equals(code, StringComparison.OrdinalIgnoreCase))
                {
                    return index;
                }
                else
                {
                    index++;
                }
            }
            else
            {
                if (items[index].ItemMaster.UPC.Equals(code, StringComparison.OrdinalIgnoreCase))
                {
                    return index;
                }
                else
                {
                    index++;
                }
            }
        }
        return -1;
    }


    /* CheckItemsPicked(index, items, checker, code)
     * - index: will always start at 0 and if the SKU doesn't get found, will be forwarded on to the ExecutePicking until the SKU is found
     * 
     * - items: The full list of items associated with the order
     *      - Will be condensed to only have items matching the code/id
     *      
     * - checker: tells us whether it's comparing by SKU, UPC or ID, other wise you'll have issues
     * 
     * - code: value to comapre themes too
     *      - value is passed along the nested call back structure
     *      
     * - id: if querying by an id rather than code
     */
    private async void CheckItemsPicked(int index, List<TransferOrderItemAllocation> items, string checker, string? code = null, int id = -1)
    {
        // With a code, only "SKU" compares SKUs and any other checker compares UPCs, ignoring
        // case. Without a code, lines are matched by item-master id.
        var matchingItems = new List<TransferOrderItemAllocation>();
        //filter out items from the itemlist and filter 
        if (code != null)
        {
            if (checker == "SKU")
            {
                matchingItems = items.FindAll
                                (filteredItem =>
                                filteredItem.ItemMaster.SKU.Equals(code, StringComparison.OrdinalIgnoreCase)
                                ); //look for items with the matching sku as where
            }
            else
            {
                matchingItems = items.FindAll
                                (filteredItem =>
                                filteredItem.ItemMaster.UPC.Equals(code, StringComparison.OrdinalIgnoreCase)
                                ); //look for items with the matching UPC as where
            }
        }
        else
        {
            matchingItems = items.FindAll
                                (filteredItem =>
                                filteredItem.ItemMaster.IMasterId == id
                                ); //look for items with the matching Id as where
        }

        //find the next index of where to look, bearing in mind, if an SKU was found, but it has been fulfilled and there are more in the list. We need to move onto
        //that SKU and see whether that has been picked or not.
        int USESKU_nextSKUIndex = code == null ? FindIndexOfSku(index, matchingItems, checker, null, id) : FindIndexOfSku(index, matchingItems, checker, code, id);
        // Every caller passes index 0, and matchingItems holds only matches, so the result is 0
        // whenever the list is non-empty. A result of -1 means no line in the order carries this
        // item.
        if (USESKU_nextSKUIndex != -1)
        {
            if (checker == "ID")
            {
                ExecutePickingByID(USESKU_nextSKUIndex, matchingItems, id);
            }
            else
            {
                ExecutePickingByCode(USESKU_nextSKUIndex, matchingItems, checker, code);
            }
        }


        else
        {
            //There is no valid option, so let's let the user know. However, if the code fits an item from the list, but it has been picked/fulfilled, we want to start off where it
            //was identified to ensure we found the right thing and that it isn't the case that the item we are seeing in the list has just been fulfilled.
            //basically there is some double negative logic going on to avoid just reselecting something that was picked
            MainThread.BeginInvokeOnMainThread(() => {
                PlayAudioAlert(mItemNotInList);
            });
        }
    }

    /// <summary>
    /// Walks the matching lines from index and stops at the first one with anything left after this
    /// session's picks. It attaches the selection handler and selects that line, which opens the
    /// dialog or adds one unit. Example: A is 5 allocated with 5 picked and B is 3 with 0 picked; A
    /// has nothing left, so the walk moves on and selects B.
    /// </summary>
    private async void ExecutePickingByCode(int index, List<TransferOrderItemAllocation> items, string checker, string code)
    {
        var matchingItem = items[index];
        
        //EXECUTE CODE
        var pickKey = new Tuple<int, int, string, DateTime?>(matchingItem.TransferOrderItemId, matchingItem.Location.Id, matchingItem.LotNumber, matchingItem.ExpirationDate);
        double picked = PickedItems.ContainsKey(pickKey) ? PickedItems[pickKey].Quantity : 0;
        double remaining = matchingItem.AllocatedQuantity - picked; //what is remaining to pick? decrement this whilst picking

        string tocomparecode = (checker == "SKU") ? matchingItem.ItemMaster.SKU : matchingItem.ItemMaster.UPC;
        
        if (remaining > 0 && tocomparecode.Equals(code, StringComparison.OrdinalIgnoreCase))
        {
            //There is still a need to pick some more of the item, so we should confirm and then pick the next item
            //We are waiting for the user to tap cancel, ok, or All - I'd like to ditch this code
            if (!orderSearchBar.IsFocused)
            {
                
                // Runs only when the search bar is unfocused; while it is focused the line is
                // found but nothing is selected and no alert is shown. The handler must be
                // attached before SelectedItem is set so the selection reaches it.
                SearchUnfocusTask();
                TransferOrderItemList.Table.SelectedItem = matchingItem; //This is the error location ie the finding cos
            }
        }
        else if (index + 1 < items.Count)
        {
            // Recursion depth grows with the number of matching lines already fully picked.
            ExecutePickingByCode(index+1, items, checker, code);
        }
        else
        {
            MainThread.BeginInvokeOnMainThread(() => //This is romaining on Main Thread as page loaded requires it
            {
                PlayAudioAlert(mFullyPicked);
            });
        }
    }

    /// <summary>
    /// Same walk as ExecutePickingByCode, but each line's item-master id is compared with id.
    /// </summary>
    private async void ExecutePickingByID(int index, List<TransferOrderItemAllocation> items, int id)
    {
        var matchingItem = items[index];

        //EXECUTE CODE
        var pickKey = new Tuple<int, int, string, DateTime?>(matchingItem.TransferOrderItemId, matchingItem.Location.Id, matchingItem.LotNumber, matchingItem.ExpirationDate);
        double picked = PickedItems.ContainsKey(pickKey) ? PickedItems[pickKey].Quantity : 0;
        double remaining = matchingItem.AllocatedQuantity - picked; //what is remaining to pick? decrement this whilst picking

        int tocomparecode = matchingItem.ItemMaster.IMasterId;

        if (remaining > 0 && tocomparecode == id)
        {
            //There is still a need to pick some more of the item, so we should confirm and then pick the next item
            //We are waiting for the user to tap cancel, ok, or All - I'd like to ditch this code
            if (!orderSearchBar.IsFocused)
            {
                SearchUnfocusTask();
                TransferOrderItemList.Table.SelectedItem = matchingItem; //This is the error location ie the finding cos
            }
        }
        else if (index + 1 < items.Count)
        {
            ExecutePickingByID(index + 1, items, id);
        }
        else
        {
            MainThread.BeginInvokeOnMainThread(() => //This is romaining on Main Thread as page loaded requires it
            {
                PlayAudioAlert(mFullyPicked);
            });
        }
    }


    /// <summary>
    /// Selection handler for one-to-one scanning. It adds exactly one unit to the selected line,
    /// unless that would go past the allocation, and then detaches itself through
    /// RemoveSearchUnfocusEvent.
    /// </summary>
    async void PickOneToOne(object sender, EventArgs e)
    {
        if(!_Claimed)
        {
            RemoveSearchUnfocusEvent();
            await new ZenAlert("", mPickClaimError, mOk, String.Empty, true).DisplayZenAlert();
            return;
        }
        if (TransferOrderItemList.Table.SelectedItem == null)
        {
            await Task.Run(() =>
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    PlayAudioAlert(mItemNotInList); //This is the error point
                });
            });
            return;
        }

        var item = (TransferOrderItemAllocation)TransferOrderItemList.Table.SelectedItem;

        // A serialized line cannot be picked one unit at a time because serials have to be chosen.
        // If the user accepts the prompt, the dialog is opened by attaching ShowPickItemDialog
        // only around a reselection of the line.
        if (item.Serialized)
        {
            RemoveSearchUnfocusEvent();
            //user needs to add serials, manually 1-1 would mess this up.
            var requiredInfoModalResult = new ZenAlert("Information Required", "This item requires additional info", mOk, mCancel, true, false);
            await requiredInfoModalResult.DisplayZenAlert();

            if (requiredInfoModalResult.Result)
            {
                TransferOrderItemList.Table.ItemSelected += ShowPickItemDialog;
                TransferOrderItemList.Table.SelectedItem = item;
                TransferOrderItemList.Table.ItemSelected -= ShowPickItemDialog;
            }

            return;
        }

        var itemDecomposition = new Tuple<int, int, string, DateTime?>(item.TransferOrderItemId, item.Location.Id, item.LotNumber, item.ExpirationDate);
        double picked = PickedItems.ContainsKey(itemDecomposition) ? PickedItems[itemDecomposition].Quantity : 0;
        double remaining = item.AllocatedQuantity - picked;

        if (!PickedItems.ContainsKey(itemDecomposition))
        {
            var newPickedItem = new TransferOrderItemPick(item);
            PickedItems.Add(itemDecomposition, newPickedItem);
        }
        double amount = 1; //we avoid items that require multi-picking, so '1' is safe
        //check to see if we have over picked:
        if ((PickedItems[itemDecomposition].Quantity + amount) <= item.AllocatedQuantity)
        {
            PickedItems[itemDecomposition].Quantity += amount;
            item.PickedQuantity += amount;
            long[] message = new long[] {
                        item.ItemMaster.IMasterId, //This is the IMasterId: 0
                        item.TransferOrderItemId //This is the ID for the order row
                    };
            MessagingCenter.Send(this, $"updatePickItem{message[1]}", message); //Linked to ItemPickRowView

        }
        else
        {
            try
            {
                Vibration.Vibrate();
            }
            catch (Exception) { }
            await new ZenAlert("", mFullyPicked, mOk, String.Empty, true).DisplayZenAlert();
        }

        // Clears the selection so the next scan of the same line counts as a new selection.
        TransferOrderItemList.Table.SelectedItem = null;
        RemoveSearchUnfocusEvent();
        orderSearchBar.Focus();
    }

    /// <summary>
    /// Adds up each character's code minus 48, skipping spaces and NUL characters, and parses the
    /// sum. Digits count at their face value: "1 2" gives 3. Other characters use their code: "A12"
    /// gives 17 + 1 + 2 = 20, and "-" alone gives -3.
    /// </summary>
    long LocationToInt(string location)
    {
        string numericLocation = "";
        char[] chars = location.ToCharArray();
        int number = 0;
        for (int i = 0; i < location.Length; i++)
        {
            switch (chars[i])
            {
                case ' ':
                case '\0':
                    break;

                default:
                    number += (int)chars[i] - 48;
                    break;
            }
        }

        numericLocation += number.ToString();

        return long.Parse(numericLocation);
    }

    /// <summary>
    /// Claims on the server and mirrors the claim in the offline store. On OfflineException only
    /// the offline store is used. Any other exception is reported and leaves user null, which later
    /// shows the connection-error alert. The UI is then updated on the main thread.
    /// </summary>
    async Task ClaimOrder()
    {
        UserMini user = null;
        try
        {
            user = await RestManager.ClaimTransferOrderByIdAsync(_TransferOrderId, LoggedInUser.userid);
            OfflineManager.UpdateClaimOnOfflineOrder(RestOrder, LoggedInUser.userid);

        }
        catch (OfflineException)
        {
            user = OfflineManager.UpdateClaimOnOfflineOrder(RestOrder, LoggedInUser.userid);
        }
        catch (Exception ex)
        {
            await App.ReportException(ex, "Transfer Order Claim Error Async");
        }
        RestRecoveryManager.ProcessSavedRequests();
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            try
            {
                if (user != null)
                {
                    // Our own id means the claim succeeded. Another non-zero id means someone else
                    // holds the order. Zero means the claim was refused.
                    if (user.UserId == LoggedInUser.userid)
                    {
                        _Claimed = true;
                        ClaimBtn.Text = mRemoveClaim;
                        Title = mTitle2;
                        RestOrder.PickClaimerId = LoggedInUser.userid;

                        if (!CustomerOrderPickDataAccess.IsTransferOrderSavedOffline(RestOrder.TransferOrderId))
                        {
                            TransferOrderItemList.AvailableSerials.SelectMany(x => x.Value).ToList();
                        }
                    }
                    else if (user.UserId != 0)
                    {
                        await new ZenAlert(mAlreadyClaimed, mAlreadyClaimedMessage, mOk, String.Empty, true).DisplayZenAlert();
                        orderSearchBar.SearchBar.Text = string.Empty;
                        RemoveSearchUnfocusEvent();
                    }
                    else
                    {
                        await new ZenAlert("", mClaimFailed, mOk, String.Empty, true).DisplayZenAlert();
                        orderSearchBar.SearchBar.Text = string.Empty;
                        RemoveSearchUnfocusEvent();
                    }
                }
                else
                {
                    await new ZenAlert(mError, mConnectionError, mOk, String.Empty, true).DisplayZenAlert();
                    orderSearchBar.SearchBar.Text = string.Empty;
                    RemoveSearchUnfocusEvent();
                }
                // Re-enabled in every branch that does not throw, so the user can try again.
                ClaimBtn.IsEnabled = true;
            }
            catch (Exception ex)
            {
                await App.ReportException(ex, "Transfer Order Claim Error");
            }
        });
    }

    /// <summary>
    /// Releases the claim on the server and updates the offline copy only when the order was saved
    /// offline. On OfflineException only the offline store is changed. A returned user id of 0
    /// counts as released; any other result shows the unclaim-failed alert.
    /// </summary>
    async Task UnClaimOrder()
    {

        UserMini user = null;
        bool connectionError = false;

        try
        {
            user = await RestManager.UnClaimTransferorderByIdAsync(_TransferOrderId);
            if (CustomerOrderPickDataAccess.IsTransferOrderSavedOffline(RestOrder.TransferOrderId))
            {
                OfflineManager.UpdateClaimOnOfflineOrder(RestOrder, 0);
            }
        }
        catch (OfflineException)
        {
            user = OfflineManager.UpdateClaimOnOfflineOrder(RestOrder, 0);
        }
        catch (Exception ex)
        {
            _ = App.ReportException(ex);
        }

        MainThread.BeginInvokeOnMainThread(async () =>
        {

            if (user != null && user.UserId == 0)
            {
                _Claimed = false;
                ClaimBtn.Text = mClaim;
                Title = mTitle;
            }
            else if (!connectionError)
            {
                await new ZenAlert("", mUnClaimFailed, mOk, String.Empty, true).DisplayZenAlert();
            }
            ClaimBtn.IsEnabled = true;
        });
    }

    /// <summary>
    /// A serialized pick with fewer serials than its quantity fails the check: quantity 3 with 2
    /// serials gives false. An empty list gives true.
    /// </summary>
    bool CheckRequiredDetailsCompleted(List<TransferOrderItemPick> items)
    {
        foreach (var item in items)
        {
            // check serials
            if (item.Serialized && item.Serials.Count < item.Quantity)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// With nothing picked the page simply closes. Otherwise serial completeness is checked first,
    /// and the picks are then sent from a pool thread. On OfflineException the picks are saved for
    /// later instead. On any other error the user stays on the page with an error alert.
    /// </summary>
    async void ConfirmPickItems(object sender, EventArgs e)
    {
        RestRecoveryManager.ProcessSavedRequests();
        List<TransferOrderItemPick> items;
        if (PickedItems.Count > 0)
        {
            items = PickedItems.Values.ToList();

            if (!CheckRequiredDetailsCompleted(items))
            {
                await new ZenAlert(mInformationRequiredHeader, mMissingRequiredForPickBody, mOk, String.Empty, true).DisplayZenAlert();
                return;
            }

            await Task.Run(async () =>
            {
                bool error = false;
                try
                {
                    await RestManager.PickTransferOrderByIdAsync(_TransferOrderId, items);
                }
                catch (OfflineException)
                {
                    TransferOrderPickDataAccess.SaveTransferOrderPickFromRest(_TransferOrderId, items);
                }
                catch (Exception ex)
                {
                    error = true;
                    _ = App.ReportException(ex);
                }
                // The offline claimed copy is deleted after every outcome of the send, including
                // the error case.
                CustomerOrderPickDataAccess.DeleteClaimedTransferOrderOfflineById(_TransferOrderId);
                MainThread.BeginInvokeOnMainThread(async () =>
                 {
                     if (error)
                     {
                         await new ZenAlert("", mPickError, mOk, String.Empty, true).DisplayZenAlert();
                     }
                     else
                     {
                         foreach (var item in items)
                         {
                             // Adds the truncated quantities to the shared order, so 2.5 counts as
                             // 2, before leaving the page.
                             RestOrder.PickedCount += (int)item.Quantity;
                         }
                         NavBack(sender, e);
                     }
                 });
            });
        }
        else
        {
            NavBack(sender, e);
        }
    }

    /// <summary>
    /// Pops the page only when it is on the navigation stack, so a call after the page has already
    /// left does nothing.
    /// </summary>
    async void NavBack(object sender, EventArgs e)
    {
        if(Navigation.NavigationStack.Contains(this))
        {
            MainThread.BeginInvokeOnMainThread(async () =>
            { 
                await Navigation.PopAsync();
            });
        }

    }

    async void ShowPickItemDialog(object sender, EventArgs e)
    {
        // Hides the keyboard first so the popup opens with the whole screen free.
        await orderSearchBar.SearchBar.HideSoftInputAsync(System.Threading.CancellationToken.None);
        await DetailDialog(sender, e);
    }

    /// <summary>
    /// Saves the dialog's amount into PickedItems and onto the allocation. It asks for confirmation
    /// once if the picker requests it, and serialized lines must have exactly as many serials as
    /// units. After a successful save it notifies the row and closes the dialog.
    /// </summary>
    async void SavePickItem(object sender, EventArgs e)
    {
        bool saveItem = true;

        // Zero entered when zero is required skips the confirmation, since there is nothing to
        // confirm.
        bool zeroPickedZeroRequired = Convert.ToInt32(pickerView.PickerEntry.Text) == 0 && pickerView.PickerEntry.Max == 0;
        string displayAmountPicked = sender == PickAllBtn ? pickerView.PickerEntry.Max.ToString() : pickerView.PickerEntry.Text;
        var alert = new ZenAlert(mPickingConfirmationHeader, string.Format(mPickingConfirmationBody, displayAmountPicked, pickerView.PickerEntry.Max), mYes, mNo, true, false);
        if (pickerView.PickerEntry.ShowAlertForAmountPicked && !zeroPickedZeroRequired)
        {
            await alert.DisplayZenAlert();
            saveItem = alert.Result;
            // The flag is cleared so the confirmation appears at most once for this picker.
            pickerView.PickerEntry.ShowAlertForAmountPicked = false;
        }

        if (saveItem)
        {
            // Disables the dialog buttons while saving. Each early return below toggles them back
            // on.
            ToggleDialogButtons();
            var item = uomItem != null ? uomItem : (TransferOrderItemAllocation)TransferOrderItemList.Table.SelectedItem;
            var itemDecomposition = new Tuple<int, int, string, DateTime?>(item.TransferOrderItemId, item.Location.Id, item.LotNumber, item.ExpirationDate);

            if (!PickedItems.ContainsKey(itemDecomposition))
            {
                var newPickedItem = new TransferOrderItemPick(item);
                PickedItems.Add(itemDecomposition, newPickedItem);
            }
            // Pick All takes Max, the remaining quantity. The other buttons take the typed amount.
            int numToAdd = sender == PickAllBtn ? pickerView.PickerEntry.Max : Convert.ToInt32(pickerView.PickerEntry.Text);

            //check current serial counts
            if (item.Serialized)
            {
                // Serial count must equal the amount: entering 3 with 4 serials asks to remove 1,
                // and entering 3 with 2 asks to scan 1. The count is formatted into the "{0}" slot
                // that InitLexicon builds into these messages.
                if (PickSerials.Count > numToAdd)
                {
                    double numSerialsOver = PickSerials.Count - numToAdd;
                    await new ZenAlert("", string.Format(mOverScanned, numSerialsOver), mOk, String.Empty, true).DisplayZenAlert();
                    ToggleDialogButtons();
                    item.SerialsQtyMatchPickedQty = false;
                    return;
                }

                if (PickSerials.Count < numToAdd)
                {
                    double numSerialsunder = numToAdd - PickSerials.Count;
                    await new ZenAlert("", string.Format(mUnderScanned, numSerialsunder), mOk, String.Empty, true).DisplayZenAlert();
                    item.SerialsQtyMatchPickedQty = false;
                    ToggleDialogButtons();
                    return;
                }
                var itemKey = new Tuple<int, int>(item.ItemMaster.IMasterId, item.Location.Id);
                foreach (var serial in PickSerials)
                {
                    // Saved serials are moved out of the shared location pool so they are not
                    // offered again for another line of the same item and location.
                    PickedItems[itemDecomposition].Serials.Add(serial.SVM.SerialNumber);
                    TransferOrderItemList.AvailableSerials[itemKey].RemoveAll(s => s.SerialNumber == serial.SVM.SerialNumber);
                }

                item.SerialsQtyMatchPickedQty = true;
            }

            PickSerials.Clear();

            // Both the session pick and the allocation's PickedQuantity are increased, so later
            // remaining checks and GetTotalAllocated include this save.
            PickedItems[itemDecomposition].Quantity += numToAdd;
            item.PickedQuantity += numToAdd;

            // Only the alternate unit-of-measure save uses up part of the scanned pack.
            if (sender == PickAltUoMBtn)
            {
                uomQty -= numToAdd;
            }
            LocationToInt(item.Location.Name);
            long[] message = new long[] {
                            item.ItemMaster.IMasterId, //This is the IMasterId: 0
                            item.TransferOrderItemId //This is the ID for the order row
                };
            MessagingCenter.Send(this, $"updatePickItem{message[1]}", message); //Linked to ItemPickRowView
            // Closing signals DetailDialog's waiting task. The buttons stay off until DetailDialog
            // turns them back on for the next dialog.
            ClosePickItemDialog(sender, e);
        }
}

    /// <summary>
    /// Resets the per-dialog state, closes the popup and releases the thread waiting in
    /// DetailDialog. The handle is nulled after it is set so a second close does not signal it
    /// again.
    /// </summary>
    async void ClosePickItemDialog(object sender, EventArgs e)
    {
        cameraUsed = false;
        RemoveSearchUnfocusEvent();
        Popup.DismissPopup();
        uomItem = null;
        await toPopup.ClosePopupElement();
        if (waitForCancelOrPick != null)
        {
            waitForCancelOrPick.Set();
            waitForCancelOrPick = null;
        }
    }

    /// <summary>
    /// Flips every dialog button, so each call has to be matched by another to return to the
    /// enabled state.
    /// </summary>
    void ToggleDialogButtons()
    {
        CancelPickBtn.IsEnabled = !CancelPickBtn.IsEnabled;
        PickAllBtn.IsEnabled = !PickAllBtn.IsEnabled;
        PickBtn.IsEnabled = !PickBtn.IsEnabled;
        PickAltUoMBtn.IsEnabled = !PickAltUoMBtn.IsEnabled;
    }

    /// <summary>
    /// Fills every localized string the page uses. mOverScanned and mUnderScanned keep a literal
    /// "{0}" so SavePickItem can format the serial difference into them later.
    /// </summary>
    void InitLexicon()
    {
        mTitle = ZenStrings.ClaimOrder;
        mTitle2 = ZenStrings.CurrentlyPicking;
        mClaim = ZenStrings.Claim;
        mRemoveClaim = ZenStrings.RemoveClaim;
        mAlreadyClaimed = ZenStrings.AlreadyClaimed;
        var TransferOrder = ZenStrings.TransferOrder;
        mAlreadyClaimedMessage = String.Format(ZenStrings.AlreadyClaimedMessageCO, TransferOrder);
        mClaimFailed = String.Format(ZenStrings.PickClaimFailure, TransferOrder);
        mUnClaimFailed = String.Format(ZenStrings.PickUnClaimFailure, TransferOrder);
        mOk = ZenStrings.Ok;
        mCancel = ZenStrings.Cancel;
        mSearchBy = String.Format(ZenStrings.PickOrderItemSearch, Lexicon.GetField("ITEMMASTER", "IMFSKU"));
        var SerialNumber = Lexicon.GetField("ITEMMASTER", "IMFSERIALNO");
        mScanSerial = string.Format(ZenStrings.ScanSerial, SerialNumber) + "s";
        var ScanMore = String.Format(ZenStrings.ScanMore, SerialNumber);
        mOverScanned = $"{ZenStrings.Remove} " + "{0} " + ScanMore;
        mUnderScanned = $"{ZenStrings.Scan} " + "{0} " + ScanMore;
        mPick = ZenStrings.Pick;
        mPickAll = ZenStrings.PickAll;
        mExpiryDate = ZenStrings.ExpiryDate;
        mConfirmPick = ZenStrings.ConfirmPick;
        mPickError = ZenStrings.PickError;
        mPickClaimError = String.Format(ZenStrings.PickClaimError, TransferOrder);
        mFullyPicked = String.Format(ZenStrings.FullyPicked, Lexicon.GetConcept("ITEMMASTER"));

        mError = ZenStrings.Error;
        mConnectionError = ZenStrings.ConnectionError;
        mFailedToScan = ZenStrings.FailedToScan;
        mPermissionDenied = ZenStrings.PermissionDenied;
        mCameraOptional = ZenStrings.CameraOptional;
        mSearchFailed = ZenStrings.SearchFailed;
        mSearchComplete = ZenStrings.SearchComplete;
        mItemFound = ZenStrings.ItemFound;
        mItemNotInList = ZenStrings.ItemNotInList;
        mOrderNotFullyAllocated = ZenStrings.OrderNotFullyAllocated;
        mTransferOrderNumberHeader = $"{Lexicon.GetField("TRANSFERORDER", "COFTRANSFERNO", true)}: ";
        offlineToRootTitle = ZenStrings.OfflineCurrentPageToRootHeader;
        offlineToRootMessage = ZenStrings.OfflineCurrentPageToRootBody;
        offlineToRootAccept = ZenStrings.Ok;
        mUomExceedsAllocated = ZenStrings.AlternateUOMExceedsAllocated;
        mInformationRequiredHeader = ZenStrings.InformationRequiredHeader;
        mMissingRequiredForPickBody = ZenStrings.MissingRequiredForPickBody;
        mSave = ZenStrings.Save;
        mYes = ZenStrings.Yes;
        mNo = ZenStrings.No;
        mPickingConfirmationHeader = ZenStrings.PickingConfirmationHeader;
        mPickingConfirmationBody = ZenStrings.PickingConfirmationBody;
    }
}
