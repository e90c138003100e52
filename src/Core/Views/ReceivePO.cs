/*
 * Receives stock against either a purchase order or a transfer order. The constructor loads the
 * order lines into ReceivePOViewModel rows and builds the location pickers, item search bar and
 * list. Scans and searches go through CheckItemsReceived, which selects the first open matching
 * row. That selection triggers whichever handler SearchUnfocusTask attached, the full receive
 * dialog or ReceiveOneToOne, and each receipt is staged in savedPOItems or savedTOItems while the
 * row's delivered total grows. Nothing is stored until Accept Delivery saves PO entries locally or
 * posts transfer entries one at a time, then syncs and closes the page.
 */
using Core.Classes;
using Core.Data;
using Core.Elements;
using Core.Helpers;
using Core.Lang;
using Core.Views.Elements;
using Core.Views.Elements.DataLists.Cells;
using Core.TelriLia;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CommunityToolkit.Mvvm.Messaging;
using System.Threading.Tasks;
using Core.Rest;
using ItemMaster = Core.Data.ItemMaster;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Core.Views;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;
using CommunityToolkit.Maui.Core.Platform;

namespace Core
{
    /// <summary>
    /// Holds all receiving state for one Receivable. The dialog reuses the entry controls
    /// CostEntry, LotNumberEntry and ExpiryEntry and the Serials list across openings, so
    /// CloseReceiveItemDialog has to reset them before the next item.
    /// </summary>
    public class ReceivePOPage : ContentPage
    {
        public static string ScreenMode = "ReceivePortrait";
        private PurchaseOrder PurchaseOrder;
        /// <summary>
        /// Staged PO receipts waiting for Accept Delivery. Each entry is a copy of a list row that
        /// carries one batch quantity, a unique EditId and its target location; entries with the
        /// same item, lot, expiry and location are merged.
        /// </summary>
        private ZenObservableCollection<ReceivePOViewModel> savedPOItems = new ZenObservableCollection<ReceivePOViewModel>();
        /// <summary>
        /// Staged transfer-order receipts, merged per row (ItemModelId) and location.
        /// AccpetDeliveryButton_Clicked posts them one request at a time.
        /// </summary>
        private ZenObservableCollection<ReceivePOViewModel> savedTOItems = new ZenObservableCollection<ReceivePOViewModel>();
        private TransferOrderReceive TransferOrder;
        /// <summary>
        /// Extended transfer lines loaded in the constructor; in this class they are read only to
        /// build the ItemsModelList rows.
        /// </summary>
        private List<TransferOrderItemReceiveExtra> TransferOrderItems;
        /// <summary>
        /// Filled from the same warehouse query as PutawayLocations, so the two lists share
        /// ordering and the default picker index computed from this list also fits the putaway
        /// picker.
        /// </summary>
        private List<InvLocation> ReceiveInLocations;
        private List<InvLocation> PutawayLocations;
        private InvLocation DefaultLocation;
        internal ComboBox<ComboBoxListData> MainLevelLocationPicker => comboBox;
        internal ComboBox<ComboBoxListData> ItemLevelLocationPicker => itemLevelComboBox;
        private Picker PutawayLocationPicker;
        /// <summary>
        /// One row per order line, added in order-line order. For purchase orders, ReceiveOneToOne
        /// and SaveReceiveItem rely on row index i matching PurchaseOrder.Items[i].
        /// </summary>
        private ZenObservableCollection<ReceivePOViewModel> ItemsModelList;
        private DataList<ReceivePOViewModel> ItemsList;

        private InputRowPicker LocationRow;
        private InputRowPicker PutawayLocationRow;
        /// <summary>
        /// Page-level receive location. A row whose own LocationId is 0 or less falls back to it,
        /// and a value of 0 or less stops ShowReceiveItemDialog and ReceiveOneToOne with a
        /// no-location alert.
        /// </summary>
        private int ReceiveLocationId = 0;
        /// <summary>
        /// Used only when the user's specifyputaway setting is 1; in that case it replaces the row
        /// location on every staged entry and on transfer requests.
        /// </summary>
        private int PutawayLocationId = 0;
        private int individualItemLocation = 0;
        /// <summary>
        /// Static, so every page instance shares it and the most recently constructed page replaces
        /// it.
        /// </summary>
        public static ImprovedComboBox<ComboBoxListData> itemSearchBar;
        private List<ItemMaster> comboBoxItemMasterData;
        private List<ComboBoxListData> comboData;
        private bool searchWidthSet;
        private bool searchWidthReset;
        /// <summary>
        /// Checks the camera permission first and shows the system request only when it is not
        /// already granted, returning whichever status results.
        /// </summary>
        public async Task<PermissionStatus> CameraPermissionAtRuntime()
        {
            var status = await Permissions.CheckStatusAsync<Permissions.Camera>();
            if (status != PermissionStatus.Granted)
            {
                status = await Permissions.RequestAsync<Permissions.Camera>();
            }
            return status;
        }
        private XLabs.Forms.Controls.PopupLayout Popup;
        private ItemPicker DeliveredPicker;
        private InputEntry CostEntry;
        private InputEntry LotNumberEntry;
        private InputDatePicker ExpiryEntry;
        private DialogButton SaveBtn;
        private DialogButton CancelBtn;
        /// <summary>
        /// Serials scanned in the serial popup for the dialog that is open. SaveReceiveItem checks
        /// their count against quantity times the UOM multiplier, and CloseReceiveItemDialog clears
        /// them.
        /// </summary>
        private ObservableList<SerialViewModelContainer> Serials;

        private XLabs.Forms.Controls.AutoCompleteView PurchaseOrderItemSAYT;
        private Command<object> CellSelectedPurchaseOrderItemCommand;

        string mSelectLocation,
               mCancel,
               mSave,
               mOk,
               mDelivered,
               mPer,
               mDatabaseSaveError,
               mNoLocationError,
               mLocation,
               mNoQuantityError,
               mNoLotNumberError,
               mOverDeliverError,
               mExpiryDate,
               mScanSerial,
               mOverScanned,
               mUnderScanned,
               mScanOrType,
               mFailedToScan,
               mPermissionDenied,
               mCameraOptional,
               mFullyReceived,
               mItemNotFound,
               mLocationNotFound,
               mScanOrSearchLocation,
               mAwaitingShipmentFromOriginWarehouse,
               mTransferOrderNumber,
               mLeaveScreen,
               mLeaveScreenMessage,
               mYes,
               mNo;
        /// <summary>
        /// Unit name that rows must match in FindIndexOfSku. An alternate barcode lookup sets it,
        /// and RemoveSearchUnfocusEvent resets it to "Each" after every receive attempt.
        /// </summary>
        private string uomName = "Each";

        public static string mSearchBy;

        private PermissionStatus camAccess;
        public string locationName;

        /// <summary>
        /// When true, SearchUnfocusTask routes a selection to the full dialog even with one-to-one
        /// scanning enabled.
        /// </summary>
        public bool cameraScanned = false;
        public bool isTransferOrder;
        /// <summary>
        /// Guards ShowReceiveItemDialog against opening twice. RemoveSearchUnfocusEvent clears it.
        /// </summary>
        public bool dialogShown = false;
        /// <summary>
        /// Set by CloseReceiveItemDialog so that the next PlayAudioAlert skips its own reset;
        /// PlayAudioAlert and SearchReceiveItems clear it again.
        /// </summary>
        public bool receiveDialogClosed;
        public bool itemLevelLocationChanged;
        private ComboBox<ComboBoxListData> itemLevelComboBox;
        private ComboBox<ComboBoxListData> comboBox;
        private ComboBoxListData itemLevelLastSelected;
        private PurchaseOrderLine selectedPOLine;
        private Grid content;
        private Core.Views.Elements.PopupElement popupElement;
        private Core.Views.Elements.PopupElement serialPopup;
        public StackLayout header;
        private List<ComboBoxListData> comboBoxData;
        private ComboBoxListData LastSelectedItem;
        private ComboBoxListData NextSelectedItem;
        /// <summary>
        /// Row shown in the open dialog. EditDeliveredQty, RemoveDeliveredQty and
        /// ItemLevelComboBox_ItemSelected change this row, not the one that happens to be selected
        /// later.
        /// </summary>
        private ReceivePOViewModel itemModel;
        private EnhancedButton acceptDeliveryButton;
        /// <summary>
        /// Increasing counter that gives every staged entry a distinct EditId, which the swipe
        /// items pass back as CommandParameter to find the entry.
        /// </summary>
        private int editItemId = 0;
        private SwipeCollectionView itemsToEdit;
        private ActivityIndicator activityIndicator;

        private ZenSearchBar testSearch;

        /// <summary>
        /// Debounce token for ItemMasterComboBox_TextChanged. Each keystroke cancels the previous
        /// token, so only the last change within 300 ms does any work.
        /// </summary>
        private CancellationTokenSource _textChangedCTS;

        /// <summary>
        /// Attaches one selection handler for the next list selection. The two conditions are
        /// complements, so one call adds exactly one handler: the full dialog unless one-to-one
        /// scanning is 1 and the scan did not come from the camera.
        /// </summary>
        private void SearchUnfocusTask()
        {
            if (App.Settings.enableonetoonescanning != 1 || cameraScanned == true)
            {
                ItemsList.Table.ItemSelected += ShowReceiveItemDialog;
            }

            if (App.Settings.enableonetoonescanning == 1 && cameraScanned == false)
            {
                ItemsList.Table.ItemSelected += ReceiveOneToOne;
            }
        }
        /// <summary>
        /// Resets the page after a receive attempt. It detaches both selection handlers, clears the
        /// selection, restores uomName, optionally clears the search text and filter, refocuses the
        /// search bar, re-enables the list and lowers dialogShown.
        /// </summary>
        private void RemoveSearchUnfocusEvent(bool keepSearch = false)
        {
            ItemsList.Table.ItemSelected -= ReceiveOneToOne;
            ItemsList.Table.ItemSelected -= ShowReceiveItemDialog;
            uomName = "Each";
            // Clears both the property and its bindable value, so a later scan that selects the
            // same row again still counts as a selection change.
            ItemsList.Table.SelectedItem = null;
            ItemsList.Table.ClearValue(ListView.SelectedItemProperty);

            if (!keepSearch)
            {
                itemSearchBar.SearchBar.Text = string.Empty;
                ItemsList.ClearReceiveSearch(ItemsModelList);
            }

            ItemsList.Table.SetAppThemeColor(VisualElement.BackgroundColorProperty, AppColors.PageBackground, AppColors.ListCellBackgroundEvenDark);

            // Posted to the main thread so that focus is set after the current event or dialog has
            // finished.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                itemSearchBar.SearchBar.Focus();
            });

            ItemsList.IsEnabled = true;

            dialogShown = false;
        }

        /// <summary>
        /// Adds a secondary-menu toolbar item that runs QuickReceive_Clicked.
        /// </summary>
        ToolbarItem CreateQuickReceiveToolBarItem()
        {
            ToolbarItem quickReceiveToolBarItem = new ToolbarItem()
            {
                Order = ToolbarItemOrder.Secondary
                ,
                Text = "Quick Receive"
            };
            quickReceiveToolBarItem.Clicked += QuickReceive_Clicked;
            return quickReceiveToolBarItem;
        }

        /// <summary>
        /// Adds a toolbar icon that shows the order notes in an alert; the constructor adds it only
        /// when a transfer order has notes.
        /// </summary>
        ToolbarItem ViewNoteToolbarItem(string notes)
        {
            ToolbarItem viewNoteToolbarItem = new ToolbarItem()
            {
                Order = ToolbarItemOrder.Primary
                ,
                IconImageSource = new FontImageSource
                {
                    FontFamily = "GoogleIcons",
                    Glyph = "\ueb9d",
                    Size = 24,
                    Color = AppColors.lessUrgentAlert
                }
            };
            viewNoteToolbarItem.Clicked += async (s, e) =>
            {
                var zenAlert = new ZenAlert(ZenStrings.NotesWithColon, notes, ZenStrings.Ok, "", true);
                await zenAlert.DisplayZenAlert();
            };
            return viewNoteToolbarItem;
        }

        /// <summary>
        /// After confirmation, stages the whole remaining quantity of every open row that needs no
        /// extra data. For POs that means rows that are not lot-tracked, serialized or perishable;
        /// for transfer orders, any non-serialized row. Lines that need data are left for the
        /// dialog.
        /// </summary>
        async void QuickReceive_Clicked(object sender, EventArgs e)
        {
            string itemTypeForAlert = isTransferOrder ? ZenStrings.NonserializedItemType : ZenStrings.BasicItemType;
            string body = string.Format(ZenStrings.QuickReceiveBody, itemTypeForAlert, Lexicon.GetConcept("ITEMMASTER", false).ToLower());
            ZenAlert alert = new ZenAlert(ZenStrings.QuickReceiveHeader, body, mOk, mNo, true);
            await alert.DisplayZenAlert();
            if (!alert.Result)
            {
                return;
            }
            foreach (ReceivePOViewModel item in ItemsModelList)
            {
                // Looks up the item master per row to test the serialized, tracklot and perishable
                // flags.
                ItemMaster itemMaster = ItemMasterDataAccess.GetItemMasterById(item.imasterid);
                if (itemMaster.serialized != 1)
                {
                    if ((isTransferOrder || (itemMaster.tracklot == 0 && itemMaster.serialized == 0 && itemMaster.perishable == 0)) && !item.Completed)
                    {
                        // Resolves the row's displayed location name back to a location in the
                        // user's warehouse.
                        InvLocation location = LocationDataAccess.GetLocationForWarehouseByName(App.LoggedInUser.whid, item.polocation);
                        double quantityDelivered;
                        if (!isTransferOrder)
                        {
                            // Example: polqty 10 with delivered 4 stages an entry for 6.
                            var newItem = new ReceivePOViewModel(item, (item.polqty - item.delivered))
                            {
                                EditId = editItemId++,
                                LocationId = location.ilid != ReceiveLocationId ? location.ilid : ReceiveLocationId
                            };
                            savedPOItems.Add(newItem);
                        }
                        else
                        {
                            var newItem = new ReceivePOViewModel(item, (item.Shipped - item.delivered))
                            {
                                EditId = editItemId++,
                                LocationId = location.ilid != ReceiveLocationId ? location.ilid : ReceiveLocationId
                            };
                            savedTOItems.Add(newItem);
                        }
                        // Sets the row's delivered to the full ordered or shipped amount minus
                        // OriginalDelivered. Example: Shipped 8 with OriginalDelivered 0 becomes
                        // delivered 8.
                        quantityDelivered = isTransferOrder ? item.Shipped : item.polqty;
                        item.delivered = quantityDelivered - item.OriginalDelivered;
                    }
                }
            }
        }

        /// <summary>
        /// Always returns true to cancel the default back handling; the page pops itself on the
        /// main thread instead. If rows hold unsent delivered quantities, a leave-screen
        /// confirmation is shown first. For POs only rows without serial, lot or expiry tracking
        /// count.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            var items = isTransferOrder
                ? ItemsModelList.FindAll(item => item.delivered > 0)
                : ItemsModelList.FindAll(item => item.delivered > 0 && ItemMasterDataAccess.GetItemMasterById(item.imasterid).serialized == 0 && ItemMasterDataAccess.GetItemMasterById(item.imasterid).perishable == 0 && ItemMasterDataAccess.GetItemMasterById(item.imasterid).tracklot == 0);
            if (items.Count > 0)
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    var answer = new ZenAlert(mLeaveScreen, mLeaveScreenMessage, mYes, mNo, true);
                    await answer.DisplayZenAlert();
                    if (answer.Result)
                    {
                        base.OnBackButtonPressed();
                        await Navigation.PopAsync();
                    }
                });
            }
            else
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    base.OnBackButtonPressed();
                    await Navigation.PopAsync();
                });
            }
            return true;
        }

        /// <summary>
        /// Build order matters here. InitLexicon fills the m* strings before any control uses them,
        /// the order is loaded before Title and labels read it, and ReceiveLocationId is settled
        /// before rows fall back to it.
        /// </summary>
        public ReceivePOPage(Classes.Receivable receivable)
        {
            HideSoftInputOnTapped = true;
            activityIndicator = new ActivityIndicator
            {
                Color = AppColors.SaveButtonBackground,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            isTransferOrder = receivable.IsTransferOrder;
            SettingsToolBarMenu settingsToolBarMenu = new SettingsToolBarMenu();
            settingsToolBarMenu.AddSettingsToolBar(this);
            ToolbarItems.Add(CreateQuickReceiveToolBarItem());
            IPhoneManager.SetSafeZoneArea(this);

            InitLexicon();
            searchWidthSet = false;
            searchWidthReset = false;

            CostEntry = new InputEntry("InputEntry");
            LotNumberEntry = new InputEntry("InputEntry") { ClassId = "Lot Number Entry" };
            LotNumberEntry.SetAppThemeColor(VisualElement.BackgroundColorProperty, AppColors.PageBackground, AppColors.EntryBackgroundDark);
            ExpiryEntry = new InputDatePicker { ClassId = "Expiry Entry" };
            ExpiryEntry.SetAppThemeColor(VisualElement.BackgroundColorProperty, AppColors.PageBackground, AppColors.EntryBackgroundDark);
            // Lets the expiry picker accept any past date.
            ExpiryEntry.MinimumDate = DateTime.MinValue;

            if (isTransferOrder)
            {
                // Transfer orders are read through OfflineManager and the extended item receives,
                // keyed by the receivable's offline id and the last company id.
                TransferOrder = OfflineManager.GetTransferOrderReceive(receivable.Id, App.Settings.lastcompanyid, receivable.OfflineId);
                TransferOrderItems = TransferOrderReceiveDataAccess.GetExtendedTransferOrderItemReceives(App.Settings.lastcompanyid, receivable.OfflineId);
                if (StringHelper.StringContainsText(TransferOrder.Notes))
                {
                    ToolbarItems.Add(ViewNoteToolbarItem(TransferOrder.Notes));
                    // A disabled blank item placed next to the notes icon.
                    ToolbarItems.Add(new ToolbarItem() { Text = " ", IsEnabled = false, Order = ToolbarItemOrder.Primary });
                }
            }
            else
            {
                PurchaseOrder = PurchaseOrderDataAccess.GetPurchaseOrder(receivable.Id);
            }
            Serials = new ObservableList<SerialViewModelContainer>();


            try
            {
                // A failure leaves the id at 0; the picker setup later in the constructor
                // overwrites it in either case.
                ReceiveLocationId = LocationDataAccess.GetDefaultLocation(App.LoggedInUser.whid).ilid;
            }
            catch (Exception) { }

            // Builds SKU and id pairs from the item masters loaded with the true flag.
            comboBoxItemMasterData = ItemMasterDataAccess.GetItemMasters(true);
            comboData = new List<ComboBoxListData>();

            foreach (var item in comboBoxItemMasterData)
            {
                comboData.Add(new ComboBoxListData { RowText = item.imastersku, Id = item.imasterid });
            }

            // Lost focus reuses the text handler, so leaving the field, for example at the end of
            // a scanner burst, runs the unfocused lookup branch.
            itemSearchBar = new ImprovedComboBox<ComboBoxListData>(new ComboBoxActions
            {
                TextChanged = ItemMasterComboBox_TextChanged,
                SearchLostFocus = ItemMasterComboBox_TextChanged,
                SearchGainedFocus = ItemMasterComboBox_GainedFocus,
                ItemSelected = ItemMasterComboBox_ItemSelected,
            }, true);

            itemSearchBar.HorizontalOptions = LayoutOptions.Fill;
            itemSearchBar.VerticalOptions = LayoutOptions.Start;
            itemSearchBar.SearchBar.Placeholder = ZenStrings.ScanOrSearchItems;

            Title = isTransferOrder ? $"{mTransferOrderNumber}: {receivable.Id}" : ZenStrings.PONumber + " " + PurchaseOrder.pohaltid.ToString();

            this.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);

            CellSelectedPurchaseOrderItemCommand = new Command<object>(async selectedItemId =>
            {
                string itemId = selectedItemId.ToString();
            });


            var supplierLabel = new Label
            {
                Text = isTransferOrder ? Lexicon.GetConcept("WAREHOUSE") + ": " + TransferOrder.OriginWarehouse.WarehouseName : Lexicon.GetConcept("SUPPLIER") + ": " + PurchaseOrder.suppliername,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            };
            supplierLabel.SetAppThemeColor(Label.TextColorProperty, AppColors.LabelText, Colors.White);
            supplierLabel.SetAppThemeColor(BackgroundColorProperty, Colors.White, AppColors.PageBackgroundDark);
            header = new StackLayout { Padding = new Thickness(5, 5, 0, 5), Orientation = StackOrientation.Horizontal, VerticalOptions = LayoutOptions.Fill, Children = { supplierLabel } };
            header.SetAppThemeColor(BackgroundColorProperty, Colors.White, AppColors.PageBackgroundDark);
            // Id of the location the picker should start on: the warehouse default, or the first
            // location's id when the default lookup throws.
            int PickerPosition = 0;

            ReceiveInLocations = LocationDataAccess.GetLocationsForWarehouse(App.LoggedInUser.whid);
            try
            {
                DefaultLocation = LocationDataAccess.GetDefaultLocation(App.LoggedInUser.whid);
                PickerPosition = DefaultLocation.ilid;
            }
            catch (Exception)
            {
                PickerPosition = ReceiveInLocations[0].ilid;
            }

            var LocationPicker = new Picker();
            LocationPicker.SetAppThemeColor(VisualElement.BackgroundColorProperty, Colors.White, AppColors.PageBackgroundDark);

            LocationPicker.Title = mSelectLocation;
            int defaultIndex = 0;
            bool indexFound = false;
            // defaultIndex counts the entries before the first id match. Example: ids [4, 7, 9]
            // with PickerPosition 7 give index 1.
            foreach (var location in ReceiveInLocations)
            {
                LocationPicker.Items.Add(location.ilname);

                if (location.ilid == PickerPosition)
                    indexFound = true;
                if (!indexFound)
                    defaultIndex++;
            }
            LocationRow = new InputRowPicker(mLocation, LocationPicker);
            LocationRow.RowPicker.SelectedIndex = defaultIndex;
            LocationRow.SetAppThemeColor(VisualElement.BackgroundColorProperty, Colors.White, AppColors.ListCellBackgroundEvenDark);
            LocationRow.RowPicker.SetAppThemeColor(VisualElement.BackgroundColorProperty, Colors.White, AppColors.ListCellBackgroundEvenDark);
            // This local hides the public locationName field; the handler below captures and
            // updates the local.
            String locationName = ReceiveInLocations[LocationRow.RowPicker.SelectedIndex].ilname;
            ReceiveLocationId = ReceiveInLocations[LocationRow.RowPicker.SelectedIndex].ilid;
            // Keeps ReceiveLocationId in step with the picker and sends the new name on
            // MessagingCenter under "updateLocation".
            LocationRow.RowPicker.SelectedIndexChanged += (sender, e) =>
            {
                ReceiveLocationId = ReceiveInLocations[LocationRow.RowPicker.SelectedIndex].ilid;
                locationName = ReceiveInLocations[LocationRow.RowPicker.SelectedIndex].ilname;

                MessagingCenter.Send(this, "updateLocation", locationName);
            };

            // The same query as ReceiveInLocations, so defaultIndex points at the same location in
            // this picker.
            PutawayLocations = LocationDataAccess.GetLocationsForWarehouse(App.LoggedInUser.whid);
            int putawayLocationsCount = PutawayLocations.Count;

            PutawayLocationPicker = new Picker();
            PutawayLocationPicker.SetAppThemeColor(VisualElement.BackgroundColorProperty, AppColors.PageBackground, AppColors.ListCellBackgroundEvenDark);
            PutawayLocationPicker.MinimumWidthRequest = 100;

            PutawayLocationPicker.Title = mSelectLocation;

            foreach (var location in PutawayLocations)
            {
                PutawayLocationPicker.Items.Add(location.ilname);
            }

            PutawayLocationRow = new InputRowPicker(mLocation, PutawayLocationPicker);
            PutawayLocationRow.RowLabel.SetAppThemeColor(VisualElement.BackgroundColorProperty, AppColors.PageBackground, AppColors.DialogFrameBackgroundDark);
            PutawayLocationRow.RowLabel.SetAppThemeColor(Label.TextColorProperty, Colors.Black, Colors.White);
            PutawayLocationRow.RowPicker.SetAppThemeColor(VisualElement.BackgroundColorProperty, AppColors.PageBackground, AppColors.ListCellBackgroundEvenDark);
            PutawayLocationRow.RowPicker.SetAppThemeColor(Picker.TextColorProperty, Colors.Black, Colors.White);
            PutawayLocationRow.SetAppThemeColor(VisualElement.BackgroundColorProperty, AppColors.PageBackground, AppColors.ListCellBackgroundEvenDark);
            // Attached before SelectedIndex is set, so setting the default index also sets
            // PutawayLocationId.
            PutawayLocationRow.RowPicker.SelectedIndexChanged += (sender, e) =>
            {
                PutawayLocationId = PutawayLocations[PutawayLocationRow.RowPicker.SelectedIndex].ilid;
            };
            PutawayLocationRow.RowPicker.SelectedIndex = defaultIndex;

            ItemsModelList = new ZenObservableCollection<ReceivePOViewModel>();

            int count = 0;
            if (isTransferOrder)
            {
                foreach (var transferItem in TransferOrderItems)
                {
                    // A row goes to the item's warehouse-assigned location when there is one (id
                    // above 0), otherwise to the page receive location; the display name comes
                    // from that id.
                    var itemAssignedLocationId = GetItemsAssignedLocationId(transferItem.ItemId);
                    var setLocationId = itemAssignedLocationId > 0 ? itemAssignedLocationId : ReceiveLocationId;
                    var location = new ComboBoxListData
                    {
                        RowText = LocationDataAccess.GetInvLocation(setLocationId).ilname,
                        Id = setLocationId
                    };
                    transferItem.LocationId = setLocationId;
                    // The row is built with the line's shipped count, which later caps its
                    // receivable quantity.
                    ItemsModelList.Add(new ReceivePOViewModel(transferItem, location.RowText, transferItem.ShippedCount));
                }
            }
            else
            {
                foreach (var item in PurchaseOrder.Items)
                {
                    var itemAssignedLocationId = GetItemsAssignedLocationId(item.polimasterid);
                    var setLocationId = itemAssignedLocationId > 0 ? itemAssignedLocationId : ReceiveLocationId;
                    var location = new ComboBoxListData
                    {
                        RowText = LocationDataAccess.GetInvLocation(setLocationId).ilname,
                        Id = setLocationId
                    };
                    // Adds delivered quantities stored locally but not yet saved for this line, so
                    // earlier partial work still counts toward the line.
                    item.delivered += PurchaseOrderDataAccess.GetUnSavedDeliveredForPurchaseOrderItem(item.polid);
                    // Rows get sequential colour indexes 0, 1, 2 and so on.
                    item.colorIndex = count++;
                    item.locationid = setLocationId;
                    ItemsModelList.Add(new ReceivePOViewModel(item, location.RowText));
                }
            }

            // A tap always opens the dialog; ItemSelected handlers are attached only around scans
            // by SearchUnfocusTask.
            ItemsList = new DataList<ReceivePOViewModel>(ItemsModelList, DataListType.ReceivePODataList);
            ItemsList.Table.ItemTapped += ShowReceiveItemDialog;

            // Location entries shared by the main and item-level combo boxes. Their
            // BackgroundColor marks the chosen one, and SaveReceiveItem compares entries by
            // reference.
            comboBoxData = new List<ComboBoxListData>();
            foreach (var location in ReceiveInLocations)
            {
                comboBoxData.Add(new ComboBoxListData
                {
                    RowText = location.ilname,
                    Id = location.ilid,
                    BackgroundColor = BackgroundColor
                });
            }

            // Lost focus reuses the text handler, so leaving the field runs the exact-name match.
            var comboBoxActions = new ComboBoxActions
            {
                TextChanged = MainComboBox_TextChanged,
                SearchLostFocus = MainComboBox_TextChanged,
                SearchGainedFocus = MainComboBox_GainedFocus,
                ItemSelected = MainComboBox_ItemSelected,
            };

            comboBox = new ComboBox<ComboBoxListData>(comboBoxData, comboBoxActions, false);
            comboBox.SetAppThemeColor(BackgroundColorProperty, Colors.White, AppColors.ListCellBackgroundEvenDark);
            comboBox.SearchBar.SetAppThemeColor(Entry.TextColorProperty, Colors.Black, Colors.White);
            comboBox.SearchBar.SetAppThemeColor(Entry.PlaceholderColorProperty, AppColors.SearchBarPlaceholder, AppColors.SearchBarPlaceholderDark);
            comboBox.DropDown.SetAppThemeColor(VisualElement.BackgroundColorProperty, AppColors.EntryBackground, AppColors.EntryBackgroundDark);
            comboBox.SearchBar.Placeholder = mScanOrSearchLocation;


            acceptDeliveryButton = new EnhancedButton
            {
                Text = "Accept Delivery",
                Margin = new Thickness(0, 5, 0, 0),
                TextColor = Colors.White,
                BackgroundColor = AppColors.SaveButtonBackground
            };
            acceptDeliveryButton.Clicked += AccpetDeliveryButton_Clicked;

            Popup = new XLabs.Forms.Controls.PopupLayout(true);

            // Rows: 50-unit header, location combo, item search, list sized to content, and a
            // 50-unit button row.
            content = new Grid
            {
                Padding = 10,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                RowSpacing = 10,
                RowDefinitions = new RowDefinitionCollection
                {

                   new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) },
                   new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                   new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                   new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                   new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) }
               }
            };
            content.Add(header, 0, 0);
            content.Add(comboBox, 0, 1);
            content.Add(itemSearchBar, 0, 2);
            content.Add(ItemsList, 0, 3);
            content.Add(acceptDeliveryButton, 0, 4);
            // The activity indicator spans all five rows, so it sits centred over the whole page.
            content.AddWithSpan(activityIndicator, 0, 0, 5, 1);

            var outerGrid = new Grid();
            outerGrid.Add(content, 0, 0);
            outerGrid.Add(activityIndicator, 0, 0);

            Popup.Content = outerGrid;

            Content = content;

            // Created once; both dialog buttons are placed in every dialog's button grid.
            CancelBtn = new DialogButton(mCancel);
            CancelBtn.VerticalOptions = LayoutOptions.End;
            CancelBtn.BackgroundColor = AppColors.ZenCharcoalGray;
            CancelBtn.TextColor = Colors.White;
            CancelBtn.HorizontalOptions = LayoutOptions.Fill;
            CancelBtn.Clicked += async (sender, e) =>
            {
                CloseReceiveItemDialog();
            };
            SaveBtn = new DialogButton(mSave);
            SaveBtn.BackgroundColor = AppColors.PopupSaveBackground;
            SaveBtn.SetAppThemeColor(Button.TextColorProperty, AppColors.PopupSaveText, Colors.White);
            SaveBtn.VerticalOptions = LayoutOptions.End;
            SaveBtn.HorizontalOptions = LayoutOptions.Fill;
            SaveBtn.Clicked += SaveReceiveItem;

            // Item search data is loaded after the page has loaded, through the dispatcher.
            Loaded += async (sender, e) =>
            {
                await Dispatcher.DispatchAsync(() =>
                {
                    itemSearchBar.ListItems = ItemMasterDataAccess.GetItemMastersForComboBox(true);
                    itemSearchBar.SetFinalData();
                });
            };
        }

        /// <summary>
        /// Moves each item's current delivered amount into OriginalDelivered.
        /// </summary>
        void IncreaseOriginalDeliveredAmount(ZenObservableCollection<ReceivePOViewModel> successfulReceivedItems)
        {
            foreach (var item in successfulReceivedItems)
            {
                item.OriginalDelivered += item.delivered;
            }
        }

        /// <summary>
        /// Commits staged receipts. If every row is complete and nothing is pending, it just
        /// closes. With nothing staged it shows a zero-items alert. Otherwise transfer entries are
        /// posted one request each, while PO entries are saved through PurchaseOrderDataAccess and
        /// then inventory is processed. Success pops the page and forces a sync; failure shows an
        /// error.
        /// </summary>
        async void AccpetDeliveryButton_Clicked(object sender, EventArgs e)
        {
            activityIndicator.IsRunning = true;
            // Pending means a positive quantity on an entry whose OriginalDelivered is still below
            // the cap. Example: Shipped 5 with OriginalDelivered 5 is excluded.
            var getDeliveredTransferItems = savedTOItems.FindAll(to => to.delivered > 0 && (to.OriginalDelivered < to.Shipped));
            var getDeliveredPOItems = savedPOItems.FindAll(po => po.delivered > 0 && (po.OriginalDelivered < po.polqty));

            var completedItems = ItemsModelList.FindAll(iml => iml.Completed);

            bool isItemsCompleted = false;
            if (isTransferOrder)
            {
                // Skips saving only when the completed count equals the row count and no staged
                // transfer entry is pending.
                if (!(completedItems.Count != ItemsModelList.Count || getDeliveredTransferItems.Count > 0))
                {
                    isItemsCompleted = true;
                }
            }
            else
            {
                if (!(completedItems.Count != ItemsModelList.Count || getDeliveredPOItems.Count > 0))
                {
                    isItemsCompleted = true;
                }
            }

            if (isItemsCompleted)
            {
                await Navigation.PopAsync();
                return;
            }

            // Transfer orders test the filtered pending list; POs test whether anything at all has
            // been staged.
            if (isTransferOrder ? getDeliveredTransferItems.Count == 0 : savedPOItems.Count == 0)
            {
                activityIndicator.IsRunning = false;
                var alert = new ZenAlert("", $"0 {Lexicon.GetConcept("ITEMMASTER", false)}".ToLower() + " have been received", mOk, "", true);
                await alert.DisplayZenAlert();
                return;
            }

            int result = 0;
            if (isTransferOrder)
            {
                OfflineManager.GetTransferOrderReceive(TransferOrder.TransferOrderId, App.Settings.lastcompanyid, TransferOrder.OfflineTransferOrderReceiveId);

                var setLocationId = 0;
                bool anyItemFailed = false;
                foreach (var item in getDeliveredTransferItems)
                {
                    // Fetches both the offline record and the extended record for the same line,
                    // so a failed send can be written back over the offline row.
                    TransferOrderItemReceiveOffline offlineItem = (TransferOrderReceiveDataAccess.GetTransferOrderItemReceive(0, App.Settings.lastcompanyid, TransferOrder.OfflineTransferOrderReceiveId, item.TransferOrderItemId));
                    TransferOrderItemReceiveExtra transferOrderItem = (OfflineManager.GetTransferOrderItemReceive(0, App.Settings.lastcompanyid, TransferOrder.OfflineTransferOrderReceiveId, item.TransferOrderItemId));
                    float qty = (float)item.delivered;
                    setLocationId = item.LocationId > 0 ? item.LocationId : ReceiveLocationId;
                    // ReceivedQuantity carries this batch only, while DeliveredQuantity
                    // accumulates. Example: 3 already delivered plus a batch of 2 gives 5.
                    transferOrderItem.ReceivedQuantity = qty;
                    transferOrderItem.DeliveredQuantity += qty;
                    transferOrderItem.LocationId = App.LoggedInUser.specifyputaway == 1 ? PutawayLocationId : setLocationId;
                    transferOrderItem.SerialNumbers = item.SerialNumbers;
                    var transferOrderItemList = new List<TransferOrderItemReceiveExtra>();
                    transferOrderItemList.Add(transferOrderItem);
                    try
                    {
                        // One request per staged entry. The location sent is the putaway location
                        // when specifyputaway is 1.
                        TransferOrder response = await RestManager.ReceiveTransferOrder(transferOrderItemList, TransferOrder.TransferOrderId, transferOrderItem.LocationId, App.LoggedInUser.specifyputaway == 1);
                        // A completed response deletes the stored offline data for the whole
                        // receive.
                        if (response.Completed)
                        {
                            TransferOrderReceiveDataAccess.DeleteTransferOrderReceiveData(App.Settings.lastcompanyid, TransferOrder.OfflineTransferOrderReceiveId);
                        }
                        else
                        {
                            transferOrderItem.ReceivedQuantity = 0; // received: nothing left for the replay of offline receipts
                            TransferOrderReceiveDataAccess.UpdateTransferOrderItemReceive(TransferOrderReceiveDataAccess.ConvertTransferOrderItemReceiveToOffline(transferOrderItem, TransferOrder.OfflineTransferOrderReceiveId, offlineItem));
                        }
                        result = 1;
                        item.OriginalDelivered += item.delivered;
                    }
                    catch (OfflineException)
                    {
                        TransferOrderReceiveDataAccess.UpdateTransferOrderItemReceive(TransferOrderReceiveDataAccess.ConvertTransferOrderItemReceiveToOffline(transferOrderItem, TransferOrder.OfflineTransferOrderReceiveId, offlineItem));
                        result = 1;
                        item.OriginalDelivered += item.delivered;
                    }
                    catch (Exception)
                    {
                        result = 0;
                        anyItemFailed = true;
                    }
                }
                if (anyItemFailed)
                {
                    result = 0;
                }
            }
            else
            {
                // Per entry: lot-tracked entries without a lot are skipped. Serialized entries are
                // skipped when the comma-split serial count is below delivered or above polqty;
                // for example "A,B" with delivered 1 and polqty 5 passes.
                foreach (var item in getDeliveredPOItems)
                {
                    ItemMaster itemMaster = ItemMasterDataAccess.GetItemMasterById(item.imasterid);
                    int chosenReceiveLocation = item.LocationId > 0 ? item.LocationId : ReceiveLocationId;
                    PurchaseOrderLine POItem = PurchaseOrder.Items.Find(pol => pol.polid == item.polid);
                    if (itemMaster.tracklot == 1 && string.IsNullOrEmpty(item.Lot))
                    {
                        continue;
                    }
                    if (itemMaster.serialized == 1 && (item.SerialNumbers.Split(",").Length < item.delivered || item.SerialNumbers.Split(",").Length > item.polqty))
                    {
                        continue;
                    }

                    // Perishable items use the overload that takes the expiry date. result keeps
                    // the value of the last entry actually saved, because skipped entries never
                    // assign it.
                    result = itemMaster.perishable == 0 ? PurchaseOrderDataAccess.SaveReceivedItem(POItem, item.delivered, item.unitcost, chosenReceiveLocation, item.Lot) : PurchaseOrderDataAccess.SaveReceivedItem(POItem, item.delivered, item.unitcost, chosenReceiveLocation, item.ExpiryDate, item.Lot);

                    if (result == 0)
                        continue;

                    // Each comma-separated serial is stored against the line's id, item id and
                    // chosen location.
                    foreach (string serial in item.SerialNumbers.Split(","))
                    {
                        SerialDataAccess.SaveReceivedSerial(serial, POItem.polid, POItem.polimasterid, chosenReceiveLocation);
                    }
                    item.OriginalDelivered += item.delivered;
                }

                // Offline and other errors from inventory processing are ignored, so the outcome
                // depends only on result.
                try
                {
                    await SyncManager.ProcessInventoryData(false);
                }
                catch (OfflineException)
                {
                }
                catch (Exception)
                {
                }
            }

            if (result == 0)
            {
                activityIndicator.IsRunning = false;
                // Transfer orders get a literal message that the order may not be shipped yet,
                // instead of the database error text.
                var alert = new ZenAlert("", !isTransferOrder ? mDatabaseSaveError : $"this WHTO may not be shipped yet", mOk, "", true);
                await alert.DisplayZenAlert();
            }
            else
            {
                activityIndicator.IsRunning = false;
                // The pop is dispatched while ForceSync runs, and sync errors are ignored.
                Dispatcher.Dispatch(async () =>
                {
                    await Navigation.PopAsync();
                });
                try
                {
                    await SyncManager.ForceSync(false, true);
                }
                catch (OfflineException)
                {
                }
                catch (Exception)
                {
                }

            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
        }

        /// <summary>
        /// Applies a new page location to every row that has no location of its own: no warehouse
        /// assignment, no item-level choice, and not completed.
        /// </summary>
        private void SetLocationInList(ComboBoxListData location)
        {
            foreach (var model in ItemsModelList)
            {
                if (!ItemHasSetDefaultLocation(model))
                {
                    model.LocationId = location.Id;
                    model.polocation = location.RowText;
                }
            }
        }

        /// <summary>
        /// True when the item has a warehouse location (id above 0) in the user's warehouse, has an
        /// item-level location chosen in the dialog, or is completed. A failed lookup counts as no
        /// assignment.
        /// </summary>
        private bool ItemHasSetDefaultLocation(ReceivePOViewModel item)
        {
            int itemsWarehouseLocationId = 0;
            try
            {
                int whid = App.LoggedInUser.whid;
                itemsWarehouseLocationId = ItemMasterWarehouseDataAccess.GetItemsWarehouseLocationID(item.imasterid, whid);
            }
            catch (Exception)
            {
                itemsWarehouseLocationId = 0;
            }
            if (itemsWarehouseLocationId > 0 || item.ItemLevelStatus || item.Completed)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only the fully-received and awaiting-shipment messages vibrate, where supported, and
        /// show an alert, followed by a full reset that clears the search. Other messages, such as
        /// item not found, reset quietly and keep the search text, unless a dialog was just closed.
        /// The closed flag is cleared at the end in every case.
        /// </summary>
        async void PlayAudioAlert(string message)
        {
            if (message == mFullyReceived || message == mAwaitingShipmentFromOriginWarehouse)
            {
                try
                {
                    Vibration.Vibrate();
                }
                catch (Exception)
                {
                }

                var alert = new ZenAlert("", message, mOk, "", true);
                await alert.DisplayZenAlert();

                ItemsList.Table.SelectedItem = null;
                itemSearchBar.SearchBar.Text = string.Empty;
                RemoveSearchUnfocusEvent(false);
                cameraScanned = false;
            }
            else if (!receiveDialogClosed)
            {
                RemoveSearchUnfocusEvent(true);
                cameraScanned = false;
            }

            receiveDialogClosed = false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        /// <summary>
        /// Returns the index of the first non-completed row matching the checker, counted from the
        /// index passed in. ID matches imasterid, SKU or UPC match the lowercased code, and these
        /// three also require UomName to equal uomName. UOM matches id plus a case-insensitive unit
        /// name. Example: rows [A completed, A open, B] with index 0 and A's id return 1.
        /// </summary>
        int FindIndexOfSku(int index, ZenObservableCollection<ReceivePOViewModel> items, string checker, string code, int id = -1)
        {
            foreach (var item in items)
            {
                ItemMaster itemMaster = ItemMasterDataAccess.GetItemMasterById(item.imasterid);

                if (checker == "ID")
                {
                    if (item.imasterid == id && item.UomName == uomName && !item.Completed)
                    {
                        return index;
                    }
                }

                if (checker == "SKU")
                {
                    if (itemMaster.imastersku.ToLower() == code && item.UomName == uomName && !item.Completed)
                    {
                        return index;
                    }
                }

                if (checker == "UPC")
                {
                    if (itemMaster.imasterupc.ToLower() == code && item.UomName == uomName && !item.Completed)
                    {
                        return index;
                    }
                }

                if (checker == "UOM")
                {
                    if (item.imasterid == id && code.Equals(item.UomName, StringComparison.OrdinalIgnoreCase) && !item.Completed)
                    {
                        return index;
                    }
                }

                index++;
            }

            // Second pass, reached only when nothing open matched. It tells "all matches
            // completed" (-2) apart from "no match" (-1).
            int completed = 0;
            int totalScanned = 0;

            foreach (var item in items)
            {
                ItemMaster itemMaster = ItemMasterDataAccess.GetItemMasterById(item.imasterid);

                if (((checker == "ID" && (item.imasterid == id && item.UomName == uomName)) || (checker == "SKU" && (itemMaster.imastersku.ToLower() == code && item.UomName == uomName)) || (checker == "UPC" && (itemMaster.imasterupc.ToLower() == code && item.UomName == uomName)) || (checker == "UOM" && (item.imasterid == id && code.Equals(item.UomName, StringComparison.OrdinalIgnoreCase)))))
                {
                    totalScanned++;

                    if (item.Completed)
                    {
                        completed++;
                    }
                }
            }

            // Example: two rows match and both are completed, giving -2. No matching rows gives
            // -1.
            if (totalScanned != 0 && completed == totalScanned)
            {
                return -2;
            }

            return -1;
        }

        /// <summary>
        /// Lowercases the code and finds the row. ID and UOM lookups proceed by item id, SKU and
        /// UPC by code; -1 and -2 raise the item-not-found or fully-received message and clear the
        /// search text.
        /// </summary>
        async void CheckItemsReceived(int index, ZenObservableCollection<ReceivePOViewModel> items, string checker, string code = null, int id = -1)
        {
            int findIndexOfSku = (code == null ? FindIndexOfSku(index, items, checker, null, id) : FindIndexOfSku(index, items, checker, code.ToLower(), id));
            bool fullyReceivedCalled = false;
            if (findIndexOfSku != -1 && findIndexOfSku != -2)
            {
                switch (checker)
                {
                    case "UOM":
                    case "ID":
                        ExecuteItemReceivingById(findIndexOfSku, items, id);
                        break;
                    default:
                        ExecuteItemReceivingByCode(findIndexOfSku, items, checker, code.ToLower());
                        break;
                }
            }
            else
            {
                if (!fullyReceivedCalled)
                {
                    MainThread.BeginInvokeOnMainThread(delegate
                    {
                        PlayAudioAlert(findIndexOfSku == -2 ? mFullyReceived : mItemNotFound);
                        itemSearchBar.SearchBar.Text = null;
                    });
                    fullyReceivedCalled = true;
                }
            }
        }

        /// <summary>
        /// Re-reads the row's SKU or UPC through its polvitemno. If quantity remains and the code
        /// matches, it selects the row, which fires the handler SearchUnfocusTask attached. If the
        /// row is already at polqty and the next row has the same code, it moves on to that row.
        /// Otherwise it alerts.
        /// </summary>
        private async void ExecuteItemReceivingByCode(int index, ZenObservableCollection<ReceivePOViewModel> items, string checker, string code)
        {
            var item = items[index];
            string itemMasterSKU = checker == "SKU" ? ItemMasterDataAccess.GetItemMasterBySKU(item.polvitemno)[0].imastersku.ToLower() : ItemMasterDataAccess.GetItemMasterBySKU(item.polvitemno)[0].imasterupc.ToLower();
            string upNextItemMasterSku = null;

            // On the last row, index + 1 is past the end, so the next code stays null and cannot
            // match.
            try
            {
                upNextItemMasterSku = checker == "SKU" ? ItemMasterDataAccess.GetItemMasterBySKU(items[index + 1].polvitemno)[0].imastersku.ToLower() : ItemMasterDataAccess.GetItemMasterBySKU(items[index + 1].polvitemno)[0].imasterupc.ToLower();
            }
            catch (ArgumentOutOfRangeException)
            {

            }

            if (item.delivered < item.polqty && itemMasterSKU == code)
            {
                // Selects only while the search bar is unfocused, so text still being typed does
                // not open a dialog.
                if (!itemSearchBar.SearchBar.IsFocused)
                {
                    SearchUnfocusTask();
                    ItemsList.Table.SelectedItem = item;
                }
            }
            else if (item.delivered >= item.polqty && upNextItemMasterSku == code)
            {
                index++;
                ExecuteItemReceivingByCode(index, items, checker, code);
            }
            else if (isTransferOrder && (item.Shipped == 0))
            {
                // Posts the alert to the main thread from a pool task.
                await Task.Run(() =>
                    MainThread.BeginInvokeOnMainThread(() =>
                        PlayAudioAlert(mAwaitingShipmentFromOriginWarehouse)
                ));
            }
            else
            {
                await Task.Run(() =>
                    MainThread.BeginInvokeOnMainThread(() =>
                        PlayAudioAlert(mFullyReceived)
                ));
            }
        }

        /// <summary>
        /// The id-based counterpart of ExecuteItemReceivingByCode, comparing item master ids
        /// instead of codes. It follows the same rules for remaining quantity, moving to the next
        /// row and alerts.
        /// </summary>
        private async void ExecuteItemReceivingById(int index, ZenObservableCollection<ReceivePOViewModel> items, int id)
        {
            var item = items[index];
            var thisItemMasterId = ItemMasterDataAccess.GetItemMasterById(id).imasterid;
            int upNextItemMasterId = -1;

            try
            {
                upNextItemMasterId = ItemMasterDataAccess.GetItemMasterById(items[index + 1].imasterid).imasterid;
            }
            catch (ArgumentOutOfRangeException)
            {

            }

            if (item.delivered < item.polqty && thisItemMasterId == id)
            {
                if (!itemSearchBar.SearchBar.IsFocused)
                {
                    SearchUnfocusTask();
                    ItemsList.Table.SelectedItem = item;
                }
            }
            else if (item.delivered >= item.polqty && upNextItemMasterId == id)
            {
                index++;
                ExecuteItemReceivingById(index, items, id);
            }
            else if (isTransferOrder && item.Shipped == 0)
            {
                await Task.Run(() =>
                    MainThread.BeginInvokeOnMainThread(() =>
                        PlayAudioAlert(mAwaitingShipmentFromOriginWarehouse)
                ));
            }
            else
            {
                await Task.Run(() =>
                    MainThread.BeginInvokeOnMainThread(() =>
                        PlayAudioAlert(mFullyReceived)
                ));
            }
        }

        /// <summary>
        /// One-to-one mode: each scan receives a quantity of 1 with no dialog. Checks run in order:
        /// receive location, putaway location, selection, unshipped transfer row. Items that need
        /// serials, lots or expiry are sent to the dialog, and over-delivery asks for confirmation.
        /// The unit then merges into a matching staged entry or starts a new one, and the row's
        /// delivered goes up by one.
        /// </summary>
        async void ReceiveOneToOne(object sender, EventArgs e)
        {
            if (ReceiveLocationId <= 0)
            {
                var alert = new ZenAlert("", mNoLocationError, mOk, "", true);
                await alert.DisplayZenAlert();
                RemoveSearchUnfocusEvent();

                return;
            }
            if (App.LoggedInUser.specifyputaway == 1 && PutawayLocationId <= 0)
            {
                var alert = new ZenAlert("", mNoLocationError, mOk, "", true);
                await alert.DisplayZenAlert();
                RemoveSearchUnfocusEvent();

                return;
            }
            if (ItemsList.Table.SelectedItem == null)
            {
                await Task.Run(() =>
                    MainThread.BeginInvokeOnMainThread(() =>
                        PlayAudioAlert(mItemNotFound)
                ));
                return;
            }

            var itemModel = (ReceivePOViewModel)ItemsList.Table.SelectedItem;
            if (itemModel.Shipped == 0 && itemModel.TransferOrderItemId > 0)
            {
                var alert = new ZenAlert("", mAwaitingShipmentFromOriginWarehouse, mOk, "", true);
                await alert.DisplayZenAlert();
                RemoveSearchUnfocusEvent();
                return;
            }

            int itemModelIndex = ItemsModelList.IndexOf(itemModel);
            PurchaseOrderLine item = null;
            TransferOrderItemReceive toi = null;
            if (isTransferOrder)
            {
                toi = (OfflineManager.GetTransferOrderItemReceive(0, App.Settings.lastcompanyid, TransferOrder.OfflineTransferOrderReceiveId, itemModel.TransferOrderItemId));
            }
            else
            {
                // Depends on row index matching purchase order line index.
                item = PurchaseOrder.Items[itemModelIndex];
            }
            var itemMaster = ItemMasterDataAccess.GetItemMasterById(toi == null ? item.polimasterid : toi.ItemId);

            // Converting null text gives 0.
            decimal unitCost = Convert.ToDecimal(CostEntry.Text);
            double quantity = 1;
            if (quantity < 1)
            {
                var alert = new ZenAlert("", mNoQuantityError, mOk, "", true);
                await alert.DisplayZenAlert();
                ToggleDialogButtons();
                return;
            }

            // POs need extra data for lot-tracked, serialized or perishable items; transfer orders
            // only for serialized ones.
            if ((!isTransferOrder && (itemMaster.tracklot == 1 || itemMaster.serialized == 1 || itemMaster.perishable == 1)) || (isTransferOrder && (itemMaster.serialized == 1)))
            {
                RemoveSearchUnfocusEvent();
                ZenAlert requiredInfoModalResult = new ZenAlert("Information Required", "This item requires additional info", mOk, mCancel, true);
                await requiredInfoModalResult.DisplayZenAlert();
                if (requiredInfoModalResult.Result)
                {
                    // RemoveSearchUnfocusEvent has already cleared the selection, so setting it
                    // again raises ItemSelected once while the dialog handler is attached, and
                    // then the handler is removed.
                    ItemsList.Table.ItemSelected += ShowReceiveItemDialog;
                    ItemsList.Table.SelectedItem = itemModel;
                    ItemsList.Table.ItemSelected -= ShowReceiveItemDialog;
                }
                return;
            }

            double maxAmountAccepted = isTransferOrder ? itemModel.Shipped : itemModel.polqty;
            // Example: polqty 10 with 10 delivered leaves room for 0, so the single unit needs
            // confirmation.
            if (quantity > maxAmountAccepted - itemModel.delivered)
            {
                var overOrderAlert = new ZenAlert("", mOverDeliverError, mOk, mCancel, true);
                await overOrderAlert.DisplayZenAlert();
                if (!overOrderAlert.Result)
                {
                    RemoveSearchUnfocusEvent();
                    return;
                }
            }
            // Takes the shared lot entry's text, or an empty string when it is null.
            string lot = LotNumberEntry.Text == null ? "" : LotNumberEntry.Text;
            var locationId = GetItemsAssignedLocationId(itemMaster.imasterid);
            int chosenReceiveLocation = itemModel.LocationId > 0 ? itemModel.LocationId : ReceiveLocationId;
            itemModel.polocation = LocationDataAccess.GetInvLocation(chosenReceiveLocation).ilname;

            if (!isTransferOrder)
            {
                int chosenReceiveLocationWms = itemModel.LocationId > 0 ? itemModel.LocationId : ReceiveLocationId;
                // Merges on item, lot, the expiry picker's current date and the target location.
                // The target is the putaway location when putaway is specified.
                ReceivePOViewModel alreadyScanned = savedPOItems.Find(i => i.imasterid == itemMaster.imasterid && i.Lot == lot && i.ExpiryDate == ExpiryEntry.Date && i.LocationId == (App.LoggedInUser.specifyputaway == 1 ? PutawayLocationId : chosenReceiveLocationWms));

                if (alreadyScanned != null)
                {
                    alreadyScanned.delivered += quantity;
                }
                else
                {
                    var newItem = new ReceivePOViewModel(itemModel, quantity)
                    {
                        EditId = editItemId++,
                        LocationId = App.LoggedInUser.specifyputaway == 1 ? PutawayLocationId : chosenReceiveLocationWms
                    };
                    savedPOItems.Add(newItem);
                }
            }
            else
            {
                int chosenReceiveLocationWmsTrans = itemModel.LocationId > 0 ? itemModel.LocationId : ReceiveLocationId;
                // Transfer entries merge on item, row (ItemModelId) and target location only.
                ReceivePOViewModel alreadyScanned = savedTOItems.Find(i => i.imasterid == itemMaster.imasterid && i.ItemModelId == itemModel.ItemModelId && i.LocationId == (App.LoggedInUser.specifyputaway == 1 ? PutawayLocationId : chosenReceiveLocationWmsTrans));

                if (alreadyScanned != null)
                {
                    alreadyScanned.delivered += quantity;
                }
                else
                {
                    var newItem = new ReceivePOViewModel(itemModel, quantity)
                    {
                        EditId = editItemId++,
                        LocationId = App.LoggedInUser.specifyputaway == 1 ? PutawayLocationId : chosenReceiveLocationWmsTrans
                    };
                    savedTOItems.Add(newItem);
                }
            }

            itemModel.delivered += quantity;

            RemoveSearchUnfocusEvent();
        }

        /// <summary>
        /// Returns the item's assigned location id for the logged-in user's warehouse. Callers
        /// treat values of 0 or less as unassigned.
        /// </summary>
        int GetItemsAssignedLocationId(int itemId)
        {
            int whid = App.LoggedInUser.whid;
            return ItemMasterWarehouseDataAccess.GetItemsWarehouseLocationID(itemId, whid);
        }

        /// <summary>
        /// Preselects the dialog's location combo. A row without an item-level choice uses its
        /// assigned location, or the page location when unassigned; otherwise the row's own
        /// LocationId. With no matching entry nothing is selected.
        /// </summary>
        void SetAssignedItemLocation(int locationId, ReceivePOViewModel item)
        {
            int chosenReceiveLocation = locationId > 0 ? locationId : ReceiveLocationId;
            if (!item.ItemLevelStatus)
            {
                foreach (ComboBoxListData data in itemLevelComboBox.ListItems)
                {
                    if (data.Id == chosenReceiveLocation)
                    {
                        itemLevelComboBox.DropDown.SelectedItem = data;
                        itemLevelComboBox.SearchBar.Placeholder = "Location: " + data.RowText;
                    }
                }
            }
            else
            {
                foreach (ComboBoxListData data in itemLevelComboBox.ListItems)
                {
                    if (data.Id == item.LocationId)
                    {
                        itemLevelComboBox.DropDown.SelectedItem = data;
                        itemLevelComboBox.SearchBar.Placeholder = "Location: " + data.RowText;
                    }
                }
            }
        }

        /// <summary>
        /// Builds a new modal receive dialog for the selected row. It is wired to ItemTapped and,
        /// during scans, to ItemSelected, so dialogShown stops a second dialog from opening. The
        /// not-found path relies on PlayAudioAlert calling RemoveSearchUnfocusEvent to lower that
        /// flag.
        /// </summary>
        async void ShowReceiveItemDialog(object sender, EventArgs e)
        {
            if (dialogShown)
            {
                return;
            }
            dialogShown = true;

            if (ReceiveLocationId <= 0)
            {
                var alert = new ZenAlert("", mNoLocationError, mOk, "", true);
                await alert.DisplayZenAlert();
                RemoveSearchUnfocusEvent();
                return;
            }

            if (ItemsList.Table.SelectedItem == null)
            {
                await Task.Run(() =>
                    MainThread.BeginInvokeOnMainThread(() =>
                        PlayAudioAlert(mItemNotFound)
                ));
                return;
            }

            itemModel = (ReceivePOViewModel)ItemsList.Table.SelectedItem;

            // Don't allow to open Pop when there is no shipping data + inform user
            if (itemModel.Shipped == 0)
            {
                var alert = new ZenAlert("", mAwaitingShipmentFromOriginWarehouse, mOk, "", true);
                await alert.DisplayZenAlert();
                RemoveSearchUnfocusEvent();
                return;
            }

            PurchaseOrderLine item = null;
            TransferOrderItemReceive toi = null;
            if (isTransferOrder)
            {
                toi = (OfflineManager.GetTransferOrderItemReceive(0, App.Settings.lastcompanyid, TransferOrder.OfflineTransferOrderReceiveId, itemModel.TransferOrderItemId));
            }
            else
            {
                // Depends on row index matching purchase order line index.
                item = PurchaseOrder.Items[ItemsModelList.IndexOf(itemModel)];
            }
            var itemMaster = ItemMasterDataAccess.GetItemMasterById(toi == null ? item.polimasterid : toi.ItemId);

            // Both buttons are re-enabled, since an earlier save may have left them toggled off.
            SaveBtn.IsEnabled = true;
            CancelBtn.IsEnabled = true;

            var scrollView = new ScrollView
            {
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill,
            };

            var entryHolder = new StackLayout()
            {
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill,
                Spacing = 15
            };

            Grid entryGrid = new Grid()
            {
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill,
                RowSpacing = 30,
            };

            var alternateSizingList = new List<int> { 4, 6 };

            int count = 0;

            var SkuLabel = new PickerInputLabel(Lexicon.GetField("ITEMMASTER", "IMFSKU"));
            SkuLabel.SetAppThemeColor(VisualElement.BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);

            var SkuText = new PickerInputLabel(ItemMasterDataAccess.GetItemMasterById(itemModel.imasterid).imastersku);
            SkuText.SetAppThemeColor(VisualElement.BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);
            SkuText.HorizontalOptions = LayoutOptions.End;

            List<View> skuViews = new List<View>()
            {
                SkuLabel, SkuText
            };

            var deliveredLabel = new PickerInputLabel(ZenStrings.QTY);

            var receivingProgress = new Label();
            // Bound to the row, so the progress text updates whenever its delivered value changes.
            receivingProgress.BindingContext = itemModel;
            receivingProgress.SetBinding(Label.TextProperty, "PercentageComplete");
            deliveredLabel.SetAppThemeColor(VisualElement.BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);
            receivingProgress.SetAppThemeColor(VisualElement.BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);
            receivingProgress.SetAppThemeColor(Label.TextColorProperty, Colors.Black, AppColors.LabelTextDark);
            receivingProgress.HorizontalOptions = LayoutOptions.End;
            List<View> deliveredViews = new List<View>()
            {
                deliveredLabel, receivingProgress
            };
            entryGrid.Add(new InputGrid(skuViews, alternateSizingList), 0, count++);
            entryGrid.Add(new InputGrid(deliveredViews, alternateSizingList), 0, count++);

            if (App.LoggedInUser.specifyputaway == 1)
            {
                entryGrid.Children.Add(PutawayLocationRow);
            }

            var comboBoxActions = new ComboBoxActions
            {
                TextChanged = ItemLevelComboBox_TextChanged,
                SearchLostFocus = ItemLevelComboBox_TextChanged,
                SearchGainedFocus = ItemLevelComboBox_GainedFocus,
                ItemSelected = ItemLevelComboBox_ItemSelected,
            };

            // A new combo is created for each dialog over the shared comboBoxData entries, so
            // highlight colours set here also show in the main combo.
            itemLevelComboBox = new ComboBox<ComboBoxListData>(comboBoxData, comboBoxActions, false);
            itemLevelComboBox.SetAppThemeColor<Color>(VisualElement.BackgroundColorProperty, AppColors.EntryBackground, AppColors.EntryBackgroundDark);
            itemLevelComboBox.SearchBar.SetAppThemeColor(Entry.TextColorProperty, Colors.Black, Colors.White);
            itemLevelComboBox.SearchBar.SetAppThemeColor<Color>(VisualElement.BackgroundColorProperty, AppColors.EntryBackground, AppColors.EntryBackgroundDark);
            itemLevelComboBox.SearchBar.SetAppThemeColor<Color>(Entry.PlaceholderColorProperty, AppColors.SearchBarPlaceholder, AppColors.SearchBarPlaceholderDark);
            itemLevelComboBox.DropDown.SetAppThemeColor(VisualElement.BackgroundColorProperty, Colors.White, AppColors.ListCellBackgroundEvenDark);
            itemLevelComboBox.Page = this;
            int locationId = GetItemsAssignedLocationId(itemMaster.imasterid);
            SetAssignedItemLocation(locationId, itemModel);

            // Only PO dialogs show the location combo, but SaveReceiveItem reads its selection for
            // transfer orders too.
            if (!isTransferOrder)
            {
                entryGrid.Add(itemLevelComboBox, 0, count++);

                entryGrid.Add(new BoxView()
                {
                    Color = AppColors.PopupLineSeperator,
                    HeightRequest = 1,
                    HorizontalOptions = LayoutOptions.Fill,
                }, 0, count++);
            }
            double maxAmountAccepted = isTransferOrder ? itemModel.Shipped : itemModel.polqty;
            // The picker maximum is the remaining amount, never below 0. Example: Shipped 8 with 5
            // delivered gives 3, and 9 delivered gives 0. Convert.ToInt32 rounds halves to even,
            // so 2.5 gives 2.
            double quantityDelivered = Math.Max(maxAmountAccepted - itemModel.delivered, 0);
            DeliveredPicker = new ItemPicker(false, false);
            DeliveredPicker.PickerEntry.Max = Convert.ToInt32(quantityDelivered);
            entryGrid.Add(DeliveredPicker, 0, count++);

            var inputLabelSizing = new List<int> { 1, 1 };

            // The lot row is shown only for lot-tracked PO items and is prefilled with the row's
            // last lot.
            if (itemMaster.tracklot == 1 && !isTransferOrder)
            {
                var lotLabel = new DialogInputLabel(Lexicon.GetField("ITEMMASTER", "IMFLOTNO") + ":");
                lotLabel.SetAppThemeColor(VisualElement.BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);
                List<View> lotNumberViews = new List<View>()
                {
                   lotLabel, LotNumberEntry
                };
                LotNumberEntry.HeightRequest = 50;
                LotNumberEntry.Text = itemModel.Lot;
                LotNumberEntry.SetAppThemeColor(Entry.TextColorProperty, Colors.Black, Colors.White);
                LotNumberEntry.SetAppThemeColor<Color>(VisualElement.BackgroundColorProperty, Colors.White, AppColors.EntryBackgroundDark);
                entryGrid.Add(new InputGrid(lotNumberViews, inputLabelSizing), 0, count++);
            }

            var expiryLabel = new DialogInputLabel(mExpiryDate + ":");
            expiryLabel.SetAppThemeColor(VisualElement.BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);
            // The expiry row is shown only for perishable PO items; the shared picker keeps its
            // last date, which CloseReceiveItemDialog resets to today.
            if (itemMaster.perishable == 1 && !isTransferOrder)
            {
                List<View> expiryDateViews = new List<View>()
                {
                    expiryLabel, ExpiryEntry
                };
                ExpiryEntry.SetAppThemeColor(Entry.TextColorProperty, Colors.Black, Colors.White);
                ExpiryEntry.HeightRequest = 50;
                entryGrid.Add(new InputGrid(expiryDateViews, inputLabelSizing), 0, count++);
            }

            if (itemMaster.serialized == 1)
            {
                SerialScanButton scanSerial = new SerialScanButton(mScanSerial);
                bool serialClicked = false;
                // serialClicked stops a second popup from being pushed while one is open. The
                // panel gets the quantity currently in the delivered picker, and closing it copies
                // its serial list back into Serials.
                scanSerial.Clicked += async (object sender2, EventArgs e2) =>
                {
                    itemLevelComboBox.SearchBar.Text = string.Empty;
                    itemLevelComboBox.SearchBar.Unfocus();
                    await itemLevelComboBox.SearchBar.HideKeyboardAsync(CancellationToken.None);

                    if (!serialClicked)
                    {
                        serialClicked = true;
                        ReceivePOSerialLayout serialPanel = null;
                        if (item == null)
                        {
                            serialPanel = new ReceivePOSerialLayout(toi, Convert.ToDouble(DeliveredPicker.PickerEntry.Text), Serials);
                        }
                        else
                        {
                            serialPanel = new ReceivePOSerialLayout(item, Convert.ToDouble(DeliveredPicker.PickerEntry.Text), Serials);
                        }
                        serialPanel.CloseButton.Clicked += async (sender3, e3) =>
                        {
                            Serials = serialPanel.Serials;
                            await serialPopup.ClosePopupElement();
                            serialClicked = false;
                        };

                        var serialStackLayout = new StackLayout();
                        serialStackLayout.Children.Add(serialPanel);

                        serialPopup = new Core.Views.Elements.PopupElement(serialStackLayout, true, true);
                        await Navigation.PushModalAsync(serialPopup);
                    }
                };
                entryGrid.Add(scanSerial, 0, count++);
            }

            // Staged entries for this row, shown below the entry fields so they can be edited or
            // deleted.
            var serialsToList = isTransferOrder ? savedTOItems.FindAll(i => i.ItemModelId == this.itemModel.ItemModelId) : savedPOItems.FindAll(i => i.ItemModelId == this.itemModel.ItemModelId);
            if (serialsToList.Count > 0)
            {
                var gridHeader = new ZenGrid(true);

                var expiresLabel = new Label() { Text = "Expires", TextColor = AppColors.ListHeaderText };
                expiresLabel.BackgroundColor = AppColors.ListHeaderBackground;
                expiresLabel.VerticalTextAlignment = TextAlignment.Center;
                expiresLabel.HorizontalOptions = LayoutOptions.Center;

                var lotLabel = new Label() { Text = "Lot No.", TextColor = AppColors.ListHeaderText };
                lotLabel.BackgroundColor = AppColors.ListHeaderBackground;
                lotLabel.VerticalTextAlignment = TextAlignment.Center;
                lotLabel.HorizontalOptions = LayoutOptions.Center;

                var serialLabel = new Label() { Text = "Serial No.", TextColor = AppColors.ListHeaderText };
                serialLabel.BackgroundColor = AppColors.ListHeaderBackground;
                serialLabel.VerticalTextAlignment = TextAlignment.Center;
                serialLabel.HorizontalOptions = LayoutOptions.Center;

                var qtyLabel = new Label() { Text = "Quantity", TextColor = AppColors.ListHeaderText };
                qtyLabel.BackgroundColor = AppColors.ListHeaderBackground;
                qtyLabel.VerticalTextAlignment = TextAlignment.Center;
                qtyLabel.HorizontalOptions = LayoutOptions.Center;

                // PO items that are both perishable and lot-tracked get quantity, expiry and lot
                // columns. Other items get quantity plus at most one detail column, and transfer
                // orders show quantity only.
                if (!isTransferOrder && itemMaster.perishable == 1 && itemMaster.tracklot == 1)
                {
                    gridHeader.AddColumn(); // Quantity
                    gridHeader.AddColumn(); // Expiry
                    gridHeader.AddColumn(); // Lot number
                    gridHeader.AddColumn(width: 30); // Delete icon
                    gridHeader.AddRow(height: 25);
                    gridHeader.Add(qtyLabel, 0, 0);
                    gridHeader.Add(expiresLabel, 1, 0);
                    gridHeader.Add(lotLabel, 2, 0);
                }
                else
                {
                    gridHeader.AddColumn(); // Quantity
                    gridHeader.AddColumn(); // Expiry, lot number, or serial number
                    gridHeader.AddColumn(width: 30); // Delete icon
                    gridHeader.Add(qtyLabel, 0, 0);
                    if (!isTransferOrder)
                    {
                        if (itemMaster.perishable == 1)
                        {
                            gridHeader.Add(expiresLabel, 1, 0);
                        }
                        else if (itemMaster.serialized == 1)
                        {
                            gridHeader.Add(serialLabel, 1, 0);
                        }
                        else if (itemMaster.tracklot == 1)
                        {
                            gridHeader.Add(lotLabel, 1, 0);
                        }
                    }
                }

                gridHeader.BackgroundColor = AppColors.ListHeaderBackground;

                itemsToEdit = new SwipeCollectionView(SelectionMode.Single)
                {
                    Header = gridHeader,
                    ItemsSource = serialsToList,
                    ItemTemplate = new DataTemplate(() =>
                    {
                        // Each row's swipe view is keyed by EditId, which the edit and delete
                        // handlers receive as CommandParameter.
                        ZenSwipeView swipeView = new ZenSwipeView("EditId");
                        SwipeViewGrid grid = new SwipeViewGrid();

                        GridLabel expiryDate = new GridLabel("ExpiryDate", "{0:yyyy/MM/dd}");
                        GridLabel lbl = new GridLabel("Lot");
                        GridLabel ser = new GridLabel("SerialNumbers");
                        GridLabel qty = new GridLabel("delivered");

                        if (!isTransferOrder && (itemMaster.perishable == 1) && (itemMaster.tracklot == 1))
                        {
                            grid.AddColumn();// Quantity
                            grid.AddColumn();// Expiry
                            grid.AddColumn();// Lot number
                            grid.AddRow(75);
                            grid.AddLabel(qty, 0, 0);
                            grid.AddLabel(expiryDate, 1, 0);
                            grid.AddLabel(lbl, 2, 0);
                        }
                        else
                        {
                            grid.AddColumn();// Quantity
                            grid.AddColumn();// Expiry, lot number, or serial number
                            grid.AddRow(75);
                            grid.AddLabel(qty, 0, 0);
                            if (!isTransferOrder)
                            {
                                if (itemMaster.perishable == 1)
                                {
                                    grid.AddLabel(expiryDate, 1, 0);
                                }
                                else if (itemMaster.serialized == 1)
                                {
                                    grid.AddLabel(ser, 1, 0);
                                }
                                else if (itemMaster.tracklot == 1)
                                {
                                    grid.AddLabel(lbl, 1, 0);
                                }
                            }
                        }
                        grid.AddRightArrow(25);
                        // Serialized PO entries hold one serial each, so they can only be deleted,
                        // not edited.
                        if(itemMaster.serialized != 1 || this.isTransferOrder)
                        {
                            swipeView.AddEditSwipeItem(EditDeliveredQty, "EditId");
                        }
                        swipeView.AddDeleteSwipeItem(RemoveDeliveredQty, "EditId");
                        swipeView.SetSwipeItems();

                        var stack = new StackLayout { HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill, Children = { grid } };
                        stack.SetAppThemeColor(VisualElement.BackgroundColorProperty, AppColors.GridCellBackground, AppColors.GridCellBackgroundDark);
                        swipeView.Content = stack;

                        return swipeView;
                    }),
                    HeightRequest = 150
                };
                entryGrid.Add(itemsToEdit, 0, count++);
            }

            var buttonGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.End,
                RowDefinitions = new RowDefinitionCollection()
                {
                new RowDefinition{Height = new GridLength(50, GridUnitType.Absolute)},
                },
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                   new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) },
                   new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) },
                },
                ColumnSpacing = 10,
            };

            buttonGrid.Add(CancelBtn, 0, 0);
            buttonGrid.Add(SaveBtn, 1, 0);

            entryGrid.Add(buttonGrid, 0, count++);

            scrollView.Content = entryGrid;

            // Unfocuses the search bar before the modal opens, so its lost-focus lookup runs now
            // and not later.
            itemSearchBar.SearchBar.Unfocus();

            popupElement = new Core.Views.Elements.PopupElement(scrollView, true, true);

            await Navigation.PushModalAsync(popupElement);
        }

        /// <summary>
        /// Edits one staged entry. Its maximum is the cap minus what other entries of the row
        /// already hold; for example polqty 10, row delivered 7 and this entry 4 give 10 - (7 - 4)
        /// = 7. Saving a positive value replaces the entry's quantity, and 0 removes it. The row's
        /// total and the main picker's maximum are recomputed.
        /// </summary>
        async void EditDeliveredQty(object sender, EventArgs e)
        {
            bool editButtonsTapped = false;
            SwipeItemView swipeButton = (SwipeItemView)sender;
            int editId = (int)swipeButton.CommandParameter;

            var foundSavedItem = isTransferOrder ? savedTOItems.Find(i => i.EditId == editId) : savedPOItems.Find(i => i.EditId == editId);

            var editPicker = new ItemPicker(false, false);
            editPicker.PickerEntry.Max = (int)Math.Max(((isTransferOrder ? itemModel.Shipped : itemModel.polqty) - (itemModel.delivered - foundSavedItem.delivered)), 0); //Max amount less quantity already delivered to this PO;
            var editSaveButton = new EnhancedButton { Text = ZenStrings.Save, BackgroundColor = AppColors.SaveButtonBackground, TextColor = Colors.White };
            editSaveButton.Clicked += async (editSender, editEvent) =>
            {
                if (editButtonsTapped)
                {
                    return;
                }

                // Takes the old amount off first, so the new one can be added back whether the
                // entry is kept or removed.
                itemModel.delivered -= foundSavedItem.delivered;

                // The flag blocks double taps on Save or Cancel.
                editButtonsTapped = true;
                double editedDelivered = Convert.ToDouble(editPicker.PickerEntry.Text);
                if (editedDelivered > 0)
                {
                    foundSavedItem.delivered = editedDelivered;
                }
                else if (isTransferOrder)
                {
                    savedTOItems.Remove(foundSavedItem);
                }
                else
                {
                    savedPOItems.Remove(foundSavedItem);
                }
                itemModel.delivered += editedDelivered;
                // A freshly filtered collection becomes the list source, so removals show up.
                ZenObservableCollection<ReceivePOViewModel> itemsReturned = isTransferOrder ? savedTOItems.FindAll(i => i.ItemModelId == this.itemModel.ItemModelId) : savedPOItems.FindAll(i => i.ItemModelId == this.itemModel.ItemModelId);
                itemsToEdit.ItemsSource = itemsReturned;
                double quantityDelivered = isTransferOrder ? Math.Max(itemModel.Shipped - itemModel.delivered, 0) : Math.Max(itemModel.polqty - itemModel.delivered, 0);
                DeliveredPicker.PickerEntry.Max = Convert.ToInt32(quantityDelivered);
                await Navigation.PopModalAsync();
            };

            var editCancelButton = new EnhancedButton { Text = ZenStrings.Cancel, BackgroundColor = AppColors.CancelButtonBackground, TextColor = Colors.White };
            editCancelButton.Clicked += async (cancelSender, cancelEvent) =>
            {
                if (editButtonsTapped)
                {
                    return;
                }

                editButtonsTapped = true;
                await Navigation.PopModalAsync();
            };

            var editButtons = new StackLayout() { HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Center, Children = { editSaveButton, editCancelButton }, Spacing = 30 };
            editButtons.SetAppThemeColor(VisualElement.BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);

            var editFrame = new StackLayout() { HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill, Children = { editPicker, editButtons }, Spacing = 30 };
            editFrame.SetAppThemeColor(VisualElement.BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);
            var popupElement = new Core.Views.Elements.PopupElement(editFrame, true, true);
            await Navigation.PushModalAsync(popupElement);
        }

        /// <summary>
        /// Deletes the swiped staged entry, subtracts its quantity from the row, refreshes the edit
        /// list and raises the dialog's picker maximum. Example: polqty 10, delivered 7, deleting
        /// an entry of 3 leaves delivered 4 and a maximum of 6.
        /// </summary>
        void RemoveDeliveredQty(object sender, EventArgs e)
        {
            SwipeItemView swipeButton = (SwipeItemView)sender;
            int editId = (int)swipeButton.CommandParameter;

            var foundSavedItem = isTransferOrder ? savedTOItems.Find(i => i.EditId == editId) : savedPOItems.Find(i => i.EditId == editId);
            if (isTransferOrder)
            {
                savedTOItems.Remove(foundSavedItem);
            }
            else
            {
                savedPOItems.Remove(foundSavedItem);
            }

            itemModel.delivered -= foundSavedItem.delivered;
            ZenObservableCollection<ReceivePOViewModel> returnedItems = isTransferOrder ? savedTOItems.FindAll(i => i.ItemModelId == this.itemModel.ItemModelId) : savedPOItems.FindAll(i => i.ItemModelId == this.itemModel.ItemModelId);
            itemsToEdit.ItemsSource = returnedItems;
            double quantityDelivered = isTransferOrder ? Math.Max(itemModel.Shipped - itemModel.delivered, 0) : Math.Max(itemModel.polqty - itemModel.delivered, 0);
            DeliveredPicker.PickerEntry.Max = Convert.ToInt32(quantityDelivered);
        }

        /// <summary>
        /// Applies a chosen page location: highlights it, unhighlights the previous one, shows it
        /// in the placeholder, sets ReceiveLocationId and pushes it to rows without their own
        /// location. A null selection throws at the highlight step, and the catch ignores it.
        /// </summary>
        void MainComboBox_ItemSelected(object sender, EventArgs e)
        {
            try
            {
                NextSelectedItem = (ComboBoxListData)comboBox.DropDown.SelectedItem;
                if (LastSelectedItem != null)
                {
                    LastSelectedItem.BackgroundColor = comboBox.BackgroundColor;
                }
                NextSelectedItem.BackgroundColor = AppColors.SaveButtonBackground;
                LastSelectedItem = NextSelectedItem;

                comboBox.SearchBar.Placeholder = "Location: " + NextSelectedItem.RowText;
                comboBox.SearchBar.Text = string.Empty;
                ReceiveLocationId = NextSelectedItem.Id;
                SetLocationInList(NextSelectedItem);

                MainThread.BeginInvokeOnMainThread(() =>
                {
                    comboBox.Unfocus();
                });
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Changes the open dialog's row location at once. SaveReceiveItem then decides whether the
        /// row keeps it as its own item-level location.
        /// </summary>
        void ItemLevelComboBox_ItemSelected(object sender, EventArgs e)
        {
            try
            {
                NextSelectedItem = (ComboBoxListData)itemLevelComboBox.DropDown.SelectedItem;
                if (itemLevelLastSelected != null)
                {
                    itemLevelLastSelected.BackgroundColor = itemLevelComboBox.BackgroundColor;
                }
                NextSelectedItem.BackgroundColor = AppColors.SaveButtonBackground;
                itemLevelLastSelected = NextSelectedItem;

                itemLevelComboBox.SearchBar.Placeholder = "Location: " + NextSelectedItem.RowText;
                itemLevelComboBox.SearchBar.Text = string.Empty;
                // This changes itemModel, the row shown in the dialog, before Save is pressed.
                itemModel.LocationId = NextSelectedItem.Id;
                individualItemLocation = NextSelectedItem.Id;
                itemLevelLocationChanged = true;

                MainThread.BeginInvokeOnMainThread(() =>
                {
                    itemLevelComboBox.Unfocus();
                });
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Waits 150 ms and does nothing if the text has been cleared in the meantime, for example
        /// by a matching selection. Otherwise it vibrates, where supported, shows
        /// location-not-found and clears the text.
        /// </summary>
        async void ShowLocationNotFoundAlert(ComboBox<ComboBoxListData> box)
        {
            await Task.Delay(150);
            if (box.SearchBar.Text == string.Empty)
            {
                return;
            }

            try
            {
                Vibration.Vibrate();
            }
            catch (Exception) { }
            var alert = new ZenAlert("", mLocationNotFound, mOk, "", true);
            await alert.DisplayZenAlert();
            box.SearchBar.Text = string.Empty;
        }

        /// <summary>
        /// Shows the dropdown scrolled to the current choice and restores the scan prompt when the
        /// field is empty.
        /// </summary>
        void MainComboBox_GainedFocus(object sender, EventArgs e)
        {
            comboBox.DropDown.IsVisible = true;
            if (comboBox.DropDown.SelectedItem != null)
            {
                comboBox.DropDown.ScrollTo(comboBox.DropDown.SelectedItem, ScrollToPosition.MakeVisible, true);
            }
            ZenSearchEntry searchEntry = (ZenSearchEntry)sender;
            if (string.IsNullOrEmpty(searchEntry.Text) || string.IsNullOrWhiteSpace(searchEntry.Text))
            {
                searchEntry.Placeholder = mScanOrSearchLocation;
            }
        }

        void ItemLevelComboBox_GainedFocus(object sender, EventArgs e)
        {
            itemLevelComboBox.DropDown.IsVisible = true;
            if (itemLevelComboBox.DropDown.SelectedItem != null)
            {
                itemLevelComboBox.DropDown.ScrollTo(itemLevelComboBox.DropDown.SelectedItem, ScrollToPosition.MakeVisible, true);
            }
            ZenSearchEntry searchEntry = (ZenSearchEntry)sender;
            if (string.IsNullOrEmpty(searchEntry.Text) || string.IsNullOrWhiteSpace(searchEntry.Text))
            {
                searchEntry.Placeholder = mScanOrSearchLocation;
            }
        }

        /// <summary>
        /// Also runs on lost focus. Empty text restores the full list. "LOC+" text is a scanned
        /// location id that is turned into its name. While focused, the list is filtered by
        /// substring. Unfocused text must exactly match a location name, ignoring case, or the
        /// not-found alert runs.
        /// </summary>
        void MainComboBox_TextChanged(object sender, EventArgs e)
        {
            ZenSearchEntry bar = (ZenSearchEntry)sender;
            comboBox.DropDown.IsVisible = bar.IsFocused ? true : false;

            if (string.IsNullOrWhiteSpace(bar.Text))
            {
                comboBox.DropDown.ItemsSource = comboBoxData;
                // The dropdown shows at most three rows: 2 locations give 2 row heights, 5 give 3.
                comboBox.DropDown.HeightRequest = comboBoxData.Count < 3 ? (comboBox.DropDown.RowHeight * comboBoxData.Count) : (comboBox.DropDown.RowHeight * 3);
                var location = (ComboBoxListData)comboBox.DropDown.SelectedItem;
                if (location != null)
                {
                    bar.Placeholder = "Location: " + location.RowText;
                }
            }
            else if (bar.Text.StartsWith("LOC+"))
            {
                // Example: "LOC+12" yields "12". Writing the name back raises this handler again,
                // and once the field is unfocused the name goes through the exact-match branch.
                string locationId = bar.Text.Substring(4, bar.Text.Length - 4);

                try
                {
                    InvLocation location = LocationDataAccess.GetInvLocation(Convert.ToInt32(locationId));
                    bar.Text = location.ilname;
                }
                catch (Exception)
                {
                    // A non-numeric or unknown id alerts only once the field has lost focus, so
                    // partial typing is left alone.
                    if (!bar.IsFocused)
                    {
                        ShowLocationNotFoundAlert(comboBox);
                    }
                }
            }
            else if (bar.IsFocused)
            {
                List<ComboBoxListData> filteredLocations;
                // "L", "LO" and "LOC" are prefixes of the scan code; when they match no location
                // name, the dropdown is hidden instead of shown empty.
                if (bar.Text == "L" || bar.Text == "LO" || bar.Text == "LOC")
                {
                    filteredLocations = comboBoxData.FindAll(loc => loc.RowText.ToLower().Contains(bar.Text.ToLower()));
                    if (filteredLocations.Count == 0)
                    {
                        comboBox.DropDown.IsVisible = false;
                    }
                    else
                    {
                        comboBox.DropDown.ItemsSource = filteredLocations;
                    }
                }
                else
                {
                    filteredLocations = comboBoxData.FindAll(loc => loc.RowText.ToLower().Contains(bar.Text.ToLower()));
                    comboBox.DropDown.ItemsSource = filteredLocations;
                }
                comboBox.DropDown.HeightRequest = filteredLocations.Count < 3 ? (comboBox.DropDown.RowHeight * filteredLocations.Count) : (comboBox.DropDown.RowHeight * 3);
                if (filteredLocations.Count > 0)
                {
                    itemSearchBar.DropDown.ScrollTo(filteredLocations[0], position: ScrollToPosition.Start, animated: false);
                }
            }
            else
            {
                // The exact match is selected and highlighted, every other entry is reset to the
                // page background, and the text is moved into the placeholder.
                var selectedLocation = comboBoxData.Find(loc => loc.RowText.ToLower().Equals(bar.Text.ToLower()));
                if (selectedLocation != null)
                {
                    foreach (ComboBoxListData data in comboBoxData)
                    {
                        if (data == selectedLocation)
                        {
                            comboBox.DropDown.SelectedItem = data;
                            data.BackgroundColor = AppColors.SaveButtonBackground;
                            bar.Text = string.Empty;
                            bar.Placeholder = "Location: " + data.RowText;
                        }
                        else
                        {
                            data.BackgroundColor = BackgroundColor;
                        }
                    }
                }
                else
                {
                    ShowLocationNotFoundAlert(comboBox);
                    return;
                }
            }
        }

        /// <summary>
        /// Same rules as MainComboBox_TextChanged, applied to the dialog's item-level combo box.
        /// </summary>
        void ItemLevelComboBox_TextChanged(object sender, EventArgs e)
        {
            ZenSearchEntry bar = (ZenSearchEntry)sender;
            itemLevelComboBox.DropDown.IsVisible = bar.IsFocused ? true : false;

            if (string.IsNullOrWhiteSpace(bar.Text))
            {
                itemLevelComboBox.DropDown.ItemsSource = comboBoxData;
                itemLevelComboBox.DropDown.HeightRequest = comboBoxData.Count < 3 ? (itemLevelComboBox.DropDown.RowHeight * comboBoxData.Count) : (itemLevelComboBox.DropDown.RowHeight * 3);
                var location = (ComboBoxListData)itemLevelComboBox.DropDown.SelectedItem;
                if (location != null)
                {
                    bar.Placeholder = "Location: " + location.RowText;
                }
            }
            else if (bar.Text.StartsWith("LOC+"))
            {
                string locationId = bar.Text.Substring(4, bar.Text.Length - 4);

                try
                {
                    InvLocation location = LocationDataAccess.GetInvLocation(Convert.ToInt32(locationId));
                    bar.Text = location.ilname;
                }
                catch (Exception)
                {
                    if (!bar.IsFocused)
                    {
                        ShowLocationNotFoundAlert(itemLevelComboBox);
                    }
                }
            }
            else if (bar.IsFocused)
            {
                List<ComboBoxListData> filteredLocations;
                if (bar.Text == "L" || bar.Text == "LO" || bar.Text == "LOC")
                {
                    filteredLocations = comboBoxData.FindAll(loc => loc.RowText.ToLower().Contains(bar.Text.ToLower()));
                    if (filteredLocations.Count == 0)
                    {
                        itemLevelComboBox.DropDown.IsVisible = false;
                    }
                    else
                    {
                        itemLevelComboBox.DropDown.ItemsSource = filteredLocations;
                    }
                }
                else
                {
                    filteredLocations = comboBoxData.FindAll(loc => loc.RowText.ToLower().Contains(bar.Text.ToLower()));
                    itemLevelComboBox.DropDown.ItemsSource = filteredLocations;
                }
                itemLevelComboBox.DropDown.HeightRequest = filteredLocations.Count < 3 ? (itemLevelComboBox.DropDown.RowHeight * filteredLocations.Count) : (itemLevelComboBox.DropDown.RowHeight * 3);
                if (filteredLocations.Count > 0)
                {
                    itemSearchBar.DropDown.ScrollTo(filteredLocations[0], position: ScrollToPosition.Start, animated: false);
                }
            }
            else
            {
                var selectedLocation = comboBoxData.Find(loc => loc.RowText.ToLower().Equals(bar.Text.ToLower()));
                if (selectedLocation != null)
                {
                    foreach (ComboBoxListData data in comboBoxData)
                    {
                        if (data == selectedLocation)
                        {
                            itemLevelComboBox.DropDown.SelectedItem = data;
                            data.BackgroundColor = AppColors.SaveButtonBackground;
                            bar.Text = string.Empty;
                            bar.Placeholder = "Location: " + data.RowText;
                        }
                        else
                        {
                            data.BackgroundColor = BackgroundColor;
                        }
                    }
                }
                else
                {
                    ShowLocationNotFoundAlert(itemLevelComboBox);
                    return;
                }
            }
        }

        /// <summary>
        /// Stages the dialog's quantity. It runs a set of checks first: amount confirmation,
        /// putaway location, lot, serial count and over-delivery. It then copies lot, serials and
        /// expiry to the row and settles the row's location. Finally it adds entries to the staged
        /// list, raises the row's delivered total and closes the dialog.
        /// </summary>
        async void SaveReceiveItem(object sender, EventArgs e)
        {
            bool receiveAmountConfirmation = true;
            // The confirmation is shown only when the picker asks for it, and that request is
            // cleared after one showing.
            var alert = new ZenAlert("Receiving Confirmation", $"Is the amount {DeliveredPicker.PickerEntry.Text} out of {DeliveredPicker.PickerEntry.Max} correct?", "Yes", "No", true);
            if (DeliveredPicker.PickerEntry.ShowAlertForAmountPicked)
            {
                await alert.DisplayZenAlert();
                receiveAmountConfirmation = alert.Result;
                DeliveredPicker.PickerEntry.ShowAlertForAmountPicked = false;
            }

            if (App.LoggedInUser.specifyputaway == 1 && PutawayLocationId <= 0)
            {
                var locationAlert = new ZenAlert("", mNoLocationError, mOk, "", true);
                await locationAlert.DisplayZenAlert();
                CloseReceiveItemDialog();
                return;
            }

            if (receiveAmountConfirmation)
            {
                // Starting from both buttons enabled, the toggle turns both off; Save is then
                // forced off. Each later failure path toggles again, which turns both back on.
                ToggleDialogButtons();
                SaveBtn.IsEnabled = false;

                var itemModel = (ReceivePOViewModel)ItemsList.Table.SelectedItem;
                int itemModelIndex = ItemsModelList.IndexOf(itemModel);
                PurchaseOrderLine item = null;
                TransferOrderItemReceive toi = null;
                // POs replace this value with the line's unit cost; transfer orders keep the
                // entry's value, which is 0 when it is empty.
                decimal unitCost = Convert.ToDecimal(CostEntry.Text);
                if (isTransferOrder)
                {
                    toi = (OfflineManager.GetTransferOrderItemReceive(0, App.Settings.lastcompanyid, TransferOrder.OfflineTransferOrderReceiveId, itemModel.TransferOrderItemId));
                }
                else
                {
                    item = PurchaseOrder.Items[itemModelIndex];
                    unitCost = item.polunitcost;
                }
                var itemMaster = ItemMasterDataAccess.GetItemMasterById(toi == null ? item.polimasterid : toi.ItemId);

                double quantity = Convert.ToDouble(DeliveredPicker.PickerEntry.Text);

                itemSearchBar.SearchBar.Text = null;

                if (itemMaster.tracklot == 1 && string.IsNullOrEmpty(LotNumberEntry.Text) && !isTransferOrder)
                {
                    var lotAlert = new ZenAlert("", mNoLotNumberError, mOk, "", true);
                    await lotAlert.DisplayZenAlert();
                    ToggleDialogButtons();
                    return;

                }

                if (itemMaster.serialized == 1)
                {
                    string uom = toi == null ? item.poluom : toi.UOM;
                    // Serials needed equal quantity times the UOM multiplier. Example: quantity 2
                    // with multiplier 12 needs 24, so 25 scanned asks to remove 1 and 20 asks to
                    // scan 4 more.
                    double multiplier = quantity * ItemMasterUOMDataAccess.GetMultiplerForBaseUOM(itemMaster.imasterid, uom);
                    if (Serials.Count > multiplier)
                    {
                        double amount = Serials.Count - multiplier;
                        ToggleDialogButtons();
                        var BigAlert = new ZenAlert("", String.Format(mOverScanned, amount.ToString()), mOk, "", true);
                        await BigAlert.DisplayZenAlert();

                        return;
                    }

                    if (Serials.Count < multiplier)
                    {
                        double amount = multiplier - Serials.Count;
                        ToggleDialogButtons();
                        var SmallAlert = new ZenAlert("", String.Format(mUnderScanned, amount.ToString()), mOk, "", true);
                        await SmallAlert.DisplayZenAlert();

                        return;
                    }
                }

                double maxAmountAccepted = isTransferOrder ? itemModel.Shipped : itemModel.polqty;
                // Compares against OriginalDelivered rather than the running delivered total.
                // Example: polqty 10, OriginalDelivered 6 and quantity 5 give 5 > 4, so
                // confirmation is asked.
                if (quantity > maxAmountAccepted - itemModel.OriginalDelivered)
                {
                    var alert2 = new ZenAlert("", mOverDeliverError, mOk, mCancel, true);
                    await alert2.DisplayZenAlert();
                    if (!alert2.Result)
                    {
                        ToggleDialogButtons();
                        RemoveSearchUnfocusEvent();
                        CloseReceiveItemDialog();
                        return;
                    }
                }

                string lot = string.Empty;
                if (itemMaster.tracklot == 1 && !isTransferOrder)
                {
                    itemModel.Lot = LotNumberEntry.Text;
                    lot = itemModel.Lot;
                }

                if (itemMaster.serialized == 1)
                {
                    // Joins the scanned serials with commas, for example A, B, C become "A,B,C".
                    var SerialNumbers = "";
                    int i = 0;
                    foreach (var serialModel in Serials)
                    {
                        if (i == 0)
                        {
                            SerialNumbers += serialModel.SVM.SerialNumber;
                        }
                        else
                        {
                            SerialNumbers += "," + serialModel.SVM.SerialNumber;
                        }
                        i++;
                    }
                    itemModel.SerialNumbers = SerialNumbers;
                }

                if (itemMaster.perishable == 1 && !isTransferOrder)
                {
                    itemModel.ExpiryDate = ExpiryEntry.Date;
                }

                var itemLevelSelectedItem = (ComboBoxListData)itemLevelComboBox.DropDown.SelectedItem;
                ComboBoxListData mainPageSelectedItem = null;
                // Finds the entry for the page location, used when the main combo has no
                // selection.
                foreach (ComboBoxListData data in itemLevelComboBox.ListItems)
                {
                    if (data.Id == this.ReceiveLocationId)
                    {
                        mainPageSelectedItem = data;
                    }
                }
                // Reference comparison over the shared location entries. The row gets its own
                // location when the choice differs from an earlier item-level choice, or when
                // there is no earlier choice and it differs from the page location. After that
                // SetLocationInList leaves the row alone.
                if (itemModel.LastLocationSelected != itemLevelSelectedItem && itemModel.LastLocationSelected != null || itemModel.LastLocationSelected == null &&
                    itemLevelSelectedItem != (MainLevelLocationPicker.DropDown.SelectedItem == null ? mainPageSelectedItem : (ComboBoxListData)MainLevelLocationPicker.DropDown.SelectedItem))
                {
                    itemModel.LocationId = itemLevelSelectedItem.Id;
                    itemModel.LastLocationSelected = itemLevelSelectedItem;
                    itemModel.ItemLevelStatus = true;
                }

                int chosenReceiveLocation = itemModel.LocationId > 0 ? itemModel.LocationId : ReceiveLocationId;
                itemModel.polocation = LocationDataAccess.GetInvLocation(chosenReceiveLocation).ilname;

                itemModel.unitcost = unitCost;

                if (!isTransferOrder)
                {
                    // A quantity of 0 closes the dialog without staging anything.
                    if (quantity == 0)
                    {
                        SaveBtn.IsEnabled = true;
                        ToggleDialogButtons();
                        CloseReceiveItemDialog();

                        return;
                    }

                    if (itemMaster.serialized == 1)
                    {
                        // One staged entry per serial, each with delivered 1, while the row's
                        // total grows by the quantity. Example: quantity 3 with serials "A,B,C"
                        // adds three entries.
                        string[] serialNumbersArray = itemModel.SerialNumbers.Split(",");
                        for (int i = 0; i < serialNumbersArray.Length; i++)
                        {
                            string sn = serialNumbersArray[i];
                            var newItem = new ReceivePOViewModel(itemModel, quantity)
                            {
                                delivered = 1,
                                EditId = editItemId++,
                                LocationId = App.LoggedInUser.specifyputaway == 1 ? PutawayLocationId : chosenReceiveLocation,
                                SerialNumbers = sn
                            };
                            savedPOItems.Add(newItem);
                        }
                    }
                    else
                    {
                        // Non-serialized PO entries merge on item, lot, expiry date and target
                        // location.
                        ReceivePOViewModel alreadyScanned = savedPOItems.Find(i => i.imasterid == itemMaster.imasterid && i.Lot == lot && i.ExpiryDate == ExpiryEntry.Date && i.LocationId == (App.LoggedInUser.specifyputaway == 1 ? PutawayLocationId : chosenReceiveLocation));

                        if (alreadyScanned != null)
                        {
                            alreadyScanned.delivered += quantity;
                        }
                        else
                        {
                            var newItem = new ReceivePOViewModel(itemModel, quantity)
                            {
                                EditId = editItemId++,
                                LocationId = App.LoggedInUser.specifyputaway == 1 ? PutawayLocationId : chosenReceiveLocation
                            };
                            savedPOItems.Add(newItem);
                        }
                    }
                    itemModel.delivered += quantity;
                }
                else
                {
                    if (quantity == 0)
                    {
                        SaveBtn.IsEnabled = true;
                        ToggleDialogButtons();
                        CloseReceiveItemDialog();

                        return;
                    }
                    // Transfer entries merge on item, row and target location.
                    ReceivePOViewModel alreadyScanned = savedTOItems.Find(i => i.imasterid == itemMaster.imasterid && i.ItemModelId == itemModel.ItemModelId && i.LocationId == (App.LoggedInUser.specifyputaway == 1 ? PutawayLocationId : chosenReceiveLocation));

                    if (alreadyScanned != null)
                    {
                        alreadyScanned.delivered += quantity;
                    }
                    else
                    {
                        var newItem = new ReceivePOViewModel(itemModel, quantity)
                        {
                            EditId = editItemId++,
                            LocationId = App.LoggedInUser.specifyputaway == 1 ? PutawayLocationId : chosenReceiveLocation
                        };
                        savedTOItems.Add(newItem);
                    }
                    itemModel.delivered += quantity;
                }

                SaveBtn.IsEnabled = true;
                ToggleDialogButtons();
                CloseReceiveItemDialog();
            }
        }

        /// <summary>
        /// Resets everything one dialog used: the camera flag, list cell count, selection handlers,
        /// selection, item location, shared entries, serials and expiry date. It also raises
        /// receiveDialogClosed and closes both popup layers.
        /// </summary>
        async void CloseReceiveItemDialog()
        {
            cameraScanned = false;
            Core.Elements.ReceivePODataListCell.POCount = 0;
            receiveDialogClosed = true;
            itemSearchBar.SearchBar.Text = null;
            RemoveSearchUnfocusEvent();
            ItemsList.Table.ClearValue(ListView.SelectedItemProperty);
            individualItemLocation = 0;
            CostEntry.Text = null;
            LotNumberEntry.Text = null;
            Serials.Clear();
            Popup.DismissPopup();
            popupElement.ClosePopupElement();
            ExpiryEntry.Date = DateTime.Today;
            itemLevelLocationChanged = false;
        }

        /// <summary>
        /// Handles search text on the sender. An "IM+&lt;id&gt;" code receives by item id once the
        /// field is unfocused. Text that matches no rows raises not found, or while focused tries
        /// an alternate barcode. Text with matches looks for an exact SKU, UPC or alternate barcode
        /// on each row once unfocused.
        /// </summary>
        async void SearchReceiveItems(object sender, System.EventArgs args)
        {
            receiveDialogClosed = false;
            EntryKeyboardToggle search = (EntryKeyboardToggle)sender;
            if (string.IsNullOrWhiteSpace(search.Text))
            {
                ItemsList.ClearReceiveSearch(ItemsModelList);
            }
            else if (search.Text.StartsWith("IM+"))
            {
                // Example: "IM+42" yields "42"; text that is not a number leaves the id at 0, so
                // nothing happens.
                string searchText = search.Text.Substring(3, search.Text.Length - 3);
                if (searchText != "")
                {
                    int searchItemId = 0;
                    try
                    {
                        searchItemId = Convert.ToInt32(searchText);
                    }
                    catch (Exception) { }

                    if (searchItemId > 0 && !search.IsFocused)
                    {
                        try
                        {
                            ItemMaster foundItem = ItemMasterDataAccess.GetItemMasterById(searchItemId);
                            if (foundItem != null)
                            {
                                CheckItemsReceived(0, ItemsModelList, "ID", foundItem.imastersku, foundItem.imasterid);
                            }
                        }
                        catch (Exception)
                        {
                            await Task.Run(() =>
                                MainThread.BeginInvokeOnMainThread(async () =>
                                    PlayAudioAlert(mItemNotFound)
                            ));
                        }
                    }
                }
            }
            else if (ItemsList.SearchReceiveItems(search.Text, ItemsModelList) < 1)
            {
                // "I", "IM" and "IM+" are treated as the start of an item scan code, not as a
                // failed search.
                bool noMatchingCodeFound = search.Text == "I" || search.Text == "IM" || search.Text == "IM+";
                if (!noMatchingCodeFound && !search.IsFocused)
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                        PlayAudioAlert(mItemNotFound)
                    );
                }
                else if (!noMatchingCodeFound && search.IsFocused)
                {
                    try
                    {
                        var uomMaster = ItemMasterUOMDataAccess.GetItemMasterUOMByAltBarcode(search.Text);
                        var foundItem = ItemMasterDataAccess.GetItemMasterById(uomMaster.imasterid);
                        ItemsList.SearchReceiveItems(foundItem.imastersku, ItemsModelList);
                    }
                    catch (Exception) { }
                }
            }
            else
            {
                foreach (ReceivePOViewModel item in ItemsModelList)
                {
                    string itemMasterSKU = ItemMasterDataAccess.GetItemMasterBySKU(item.polvitemno)[0].imastersku;
                    string itemMasterUPC = ItemMasterDataAccess.GetItemMasterBySKU(item.polvitemno)[0].imasterupc;
                    ItemMasterUom uomMaster = ItemMasterUOMDataAccess.GetItemMasterUOMByAltBarcode(search.Text);

                    // SKU and UPC matches receive the first hit and stop the loop.
                    if (itemMasterSKU.ToLower() == search.Text.ToLower() && !search.IsFocused)
                    {
                        ItemsList.SearchReceiveItems(itemMasterSKU, ItemsModelList);
                        CheckItemsReceived(0, ItemsModelList, "SKU", itemMasterSKU);
                        return;
                    }
                    else if (itemMasterUPC.ToLower() == search.Text.ToLower() && !search.IsFocused)
                    {
                        ItemsList.SearchReceiveItems(itemMasterUPC, ItemsModelList);
                        CheckItemsReceived(0, ItemsModelList, "UPC", itemMasterUPC);
                        return;
                    }
                    else if (uomMaster != null && !search.IsFocused)
                    {
                        // Sets uomName so that FindIndexOfSku's UOM check matches the scanned
                        // unit.
                        uomName = UnitOfMeasurementDataAccess.GetById(uomMaster.uomid).uomname;
                        ItemMaster foundItem = ItemMasterDataAccess.GetItemMasterById(uomMaster.imasterid);
                        ItemsList.SearchReceiveItems(foundItem.imastersku, ItemsModelList);
                        CheckItemsReceived(0, ItemsModelList, "UOM", uomName, uomMaster.imasterid);
                    }
                }
            }

        }

        /// <summary>
        /// Debounced item search, also run on lost focus. Empty text restores the list, and "IM+"
        /// text is turned into the item's SKU. While focused, the list and suggestions are
        /// filtered. Unfocused text is resolved to an item and received, with an alternate barcode
        /// tried as a fallback and an item-not-found message if both fail.
        /// </summary>
        private async void ItemMasterComboBox_TextChanged(object sender, EventArgs e)
        {
            Entry bar = (Entry)sender;
            // Cancelling the earlier token makes that call's Task.Delay throw
            // TaskCanceledException, so typing "abc" quickly runs only the last change.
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

            await Dispatcher.DispatchAsync(() =>
            {
                // The dropdown is visible only while the field has focus.
                itemSearchBar.DropDown.IsVisible = bar.IsFocused ? true : false;
            });

            if (string.IsNullOrWhiteSpace(bar.Text))
            {
                await Dispatcher.DispatchAsync(() =>
                {
                    ItemsList.ClearReceiveSearch(ItemsModelList);
                    itemSearchBar.ListItems = itemSearchBar.AllData;

                });
                if(!bar.IsFocused)
                {
                    ItemsList.IsEnabled = true;
                }
            }
            else if (bar.Text.StartsWith("IM+"))
            {
                string itemMasterId = bar.Text.Substring(3, bar.Text.Length - 3);
                try
                {
                    ItemMaster item = ItemMasterDataAccess.GetItemMasterById(Convert.ToInt32(itemMasterId));
                    // Writing the SKU back raises this handler again, and the unfocused branch
                    // then receives it.
                    bar.Text = item.imastersku;
                }
                catch (Exception)
                {
                    if (!bar.IsFocused)
                    {
                        PlayAudioAlert(mItemNotFound);
                        return;
                    }
                }
            }
            else
            {
                string textToLower = bar.Text.ToLower();

                if (bar.IsFocused)
                {
                    await Dispatcher.DispatchAsync(() =>
                    {
                        ItemsList.SearchReceiveItems(bar.Text, ItemsModelList);
                        itemSearchBar.ListItems = ItemMasterDataAccess.GetFilteredItems(textToLower, false);
                    });
                }
                else
                {
                    // Once the field has lost focus, the first item matching the filter is
                    // received by id.
                    ItemMaster item = ItemMasterDataAccess.GetItemByFilter(textToLower, false);

                    if (item != null)
                    {
                        CheckItemsReceived(0, ItemsModelList, "ID", null, item.imasterid);
                        ItemsList.IsEnabled = true;
                    }
                    else
                    {
                        ItemMasterUom uomMaster = ItemMasterUOMDataAccess.GetItemMasterUOMByAltBarcode(bar.Text);
                        if (uomMaster != null)
                        {
                            uomName = UnitOfMeasurementDataAccess.GetById(uomMaster.uomid).uomname;
                            ItemMaster foundItem = ItemMasterDataAccess.GetItemMasterById(uomMaster.imasterid);
                            CheckItemsReceived(0, ItemsModelList, "UOM", uomName, uomMaster.imasterid);
                            ItemsList.IsEnabled = true;
                            return;
                        }

                        PlayAudioAlert(mItemNotFound);

                        ItemsList.IsEnabled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Clears the dropdown selection, so choosing the same item again still raises
        /// ItemSelected. With empty text it unfocuses and refocuses the search bar on the main
        /// thread.
        /// </summary>
        void ItemMasterComboBox_GainedFocus(object sender, EventArgs e)
        {
            if (itemSearchBar.DropDown.SelectedItem != null)
            {
                itemSearchBar.DropDown.SelectedItem = null;
            }

            Core.Elements.ZenSearchEntry searchEntry = (Core.Elements.ZenSearchEntry)sender;
            if (string.IsNullOrEmpty(searchEntry.Text) || string.IsNullOrWhiteSpace(searchEntry.Text))
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    itemSearchBar.Unfocus();
                    itemSearchBar.DropDown.Unfocus();
                    itemSearchBar.SearchBar.Focus();
                });
            }
        }

        /// <summary>
        /// Receives the chosen suggestion by id, then clears and unfocuses the search. A null
        /// selection, such as after focus clears it, throws and is ignored.
        /// </summary>
        void ItemMasterComboBox_ItemSelected(object sender, EventArgs e)
        {
            try
            {
                ComboBoxListData item = (ComboBoxListData)itemSearchBar.DropDown.SelectedItem;
                CheckItemsReceived(0, ItemsModelList, "ID", null, item.Id);
                itemSearchBar.SearchBar.Text = string.Empty;
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    itemSearchBar.Unfocus();
                });
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Flips both dialog buttons, so two calls return them to their earlier state.
        /// </summary>
        void ToggleDialogButtons()
        {
            SaveBtn.IsEnabled = !SaveBtn.IsEnabled;
            CancelBtn.IsEnabled = !CancelBtn.IsEnabled;
        }

        /// <summary>
        /// Builds every localized message and label before the constructor uses them.
        /// </summary>
        void InitLexicon()
        {
            mSelectLocation = string.Format(Core.TelriLia.ZenStrings.SelectLocation, Lexicon.GetConcept("LOCATION"));
            mCancel = Core.TelriLia.ZenStrings.Cancel;
            mSave = Core.TelriLia.ZenStrings.Save;
            mOk = Core.TelriLia.ZenStrings.Ok;
            mDelivered = Core.TelriLia.ZenStrings.Deliverd;
            mPer = Core.TelriLia.ZenStrings.Per;
            mDatabaseSaveError = Core.TelriLia.ZenStrings.DatabaseSaveError;
            mNoLocationError = string.Format(Core.TelriLia.ZenStrings.NoLocationError, Lexicon.GetConcept("LOCATION"));
            mNoQuantityError = string.Format(Core.TelriLia.ZenStrings.NoQuantityError, Lexicon.GetConcept("ITEMMASTER", false));
            mNoLotNumberError = string.Format(Core.TelriLia.ZenStrings.NoLotNumberError, Lexicon.GetField("ITEMMASTER", "IMFLOTNO"));
            mOverDeliverError = string.Format(Core.TelriLia.ZenStrings.OverDeliverError, Lexicon.GetConcept("ITEMMASTER", false), mOk);
            mExpiryDate = Core.TelriLia.ZenStrings.ExpiryDate;
            string serialLabel = Lexicon.GetField("ITEMMASTER", "IMFSERIALNO");
            // Adds "s" to the formatted serial-scan label.
            mScanSerial = $"{string.Format(Core.TelriLia.ZenStrings.ScanSerial, serialLabel)}s";
            string scanMore = string.Format(Core.TelriLia.ZenStrings.ScanMore, serialLabel);
            // The doubled braces leave a literal {0}, which SaveReceiveItem later fills with the
            // count. Example: "Remove {0} …" becomes "Remove 1 …".
            mOverScanned = $"{Core.TelriLia.ZenStrings.Remove} {{0}} {scanMore}";
            mUnderScanned = $"{Core.TelriLia.ZenStrings.Scan} {{0}} {scanMore}";
            mScanOrType = Core.TelriLia.ZenStrings.ScanOrType;
            mLocation = Core.TelriLia.ZenStrings.Location;
            mSearchBy = string.Format(Core.TelriLia.ZenStrings.PickOrderItemSearch, Lexicon.GetField("ITEMMASTER", "IMFSKU"));
            mFailedToScan = Core.TelriLia.ZenStrings.FailedToScan;
            mCameraOptional = Core.TelriLia.ZenStrings.CameraOptional;
            mPermissionDenied = Core.TelriLia.ZenStrings.PermissionDenied;
            mFullyReceived = Core.TelriLia.ZenStrings.FullyReceived;
            mItemNotFound = Core.TelriLia.ZenStrings.ItemNotInList;
            mLocationNotFound = Core.TelriLia.ZenStrings.LocationNotFound;
            mScanOrSearchLocation = Core.TelriLia.ZenStrings.ScanOrSearchLocation;
            mAwaitingShipmentFromOriginWarehouse = string.Format(Core.TelriLia.ZenStrings.AwaitingShipmentFromOriginWarehouse, Lexicon.GetConcept("SHIPMENT"), Lexicon.GetConcept("WAREHOUSE"));
            mTransferOrderNumber = Lexicon.GetField("TRANSFERORDER", "COFTRANSFERNO", true);
            mLeaveScreen = Core.TelriLia.ZenStrings.LeaveScreen;
            mLeaveScreenMessage = Core.TelriLia.ZenStrings.LeaveScreenMessage;
            mYes = Core.TelriLia.ZenStrings.Yes;
            mNo = Core.TelriLia.ZenStrings.No;
        }
    }
}
