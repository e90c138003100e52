/*
 * Runs the item-entry step of receiving stock without a purchase order. The user scans or types an
 * item, and the code finds its line in ItemsList or adds a new one; the confirm page's list is
 * given the same list instance. Quantities are recorded in
 * ReceiveWithoutPOGeneralPage.receivedItems and serials in receivedSerials. When the one-to-one
 * setting is 1 and the camera was not used, each scan adds one unit through ReceiveOneToOne;
 * otherwise ShowReceiveItemDialog opens a modal for quantity, location, lot, expiry and serials,
 * which SaveReceiveItem stores and CloseReceiveItemDialog tears down. The dialog path relies on
 * call order: ShowReceiveItemDialog sets workingPol and IMasterId before Save or Remove read them,
 * and closing clears them along with the flags that coordinate scans, taps and focus.
 */
using Core.Data;
using Core.Elements;
using Core.Lang;
using Core.Views;
using Core.Views.Elements;
using Core.Views.Elements.DataLists.Cells;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using System.Collections;
using XLabs.Forms.Controls;

namespace Core {
    /// <summary>
    /// A view placed in the parent page's carousel. Several members are static so that handlers and
    /// the sibling general and confirm pages reach one shared instance of them; building a second
    /// page replaces those statics.
    /// </summary>
    public class ReceiveWithoutPOItemsPage : ContentView {
        #region variable declarations and assignment

        /// <summary>
        /// Set by OnSizeAllocated to "ReceivePortrait" or "ReceiveLandscape" and sent as the
        /// MessagingCenter message name, so subscribers pick the layout by message name.
        /// </summary>
        public static string ScreenMode = "ReceivePortrait";

        // translations
        private string mReceiveWithoutPO;
        /// <summary>
        /// The translated strings below are filled by InitLexicon, which the constructor calls
        /// before any control is built, because button texts and labels read these fields at
        /// construction time.
        /// </summary>
        private string mNext;
        private string mPrevious;
        private string mSupplier;

        private string mSelectLocation;
        private string mLocation;

        private string mScanOrType;
        private string mFailedToScan;
        private string mOk;
        private string mNoLotNumberError;

        private string mExpiryDate;
        private string mScanSerial;
        private string mCancel;
        private string mSave;

        private string mNoLocationError;
        private string mNoQuantityError;
        private string mDatabaseSaveError;

        /// <summary>
        /// mOverScanned and mUnderScanned are composite format strings that keep a "{0}" slot for a
        /// serial count, so string.Format must be applied before they are shown.
        /// </summary>
        private string mOverScanned;
        private string mUnderScanned;

        private string mPermissionDenied;
        private string mCameraOptional;

        private string mItemNotFound;
        private string mLocationNotFound;
        private string mScanOrSearchLocation;
        // end translations

        // frontend declarations
        public DialogInputLabel SupplierLabel;
        /// <summary>
        /// Shows the supplier name taken from the general page's selected supplier at construction
        /// time; it is not refreshed if that selection changes later.
        /// </summary>
        public static DialogInputLabel Supplier;

        /// <summary>
        /// A hidden label rebuilt by every ShowReceiveItemDialog call that carries the dialog's
        /// item master id as text; the Save handler, RemoveBtn_Clicked and the zero-quantity branch
        /// of CloseReceiveItemDialog parse it back with Convert.ToInt32.
        /// </summary>
        public static PickerInputLabel IMasterId;

        Image Barcode;

        /// <summary>
        /// The item search combo. Its SearchBar text is the scan input that every lookup path reads
        /// and then clears, and its DropDown lists item SKUs.
        /// </summary>
        public static new ComboBox<ComboBoxListData> itemSearchBar;
        /// <summary>
        /// Item masters loaded once in the constructor; the dropdown filter and the exact-match
        /// lookup in ItemMasterComboBox_TextChanged search this in-memory list rather than the
        /// database.
        /// </summary>
        List<ItemMaster> comboBoxItemMasterData;
        /// <summary>
        /// One row per item master holding the SKU as text and the item master id; used as the
        /// unfiltered dropdown source and to map a found item back to its row before selecting it.
        /// </summary>
        List<ComboBoxListData> comboData;

        /// <summary>
        /// Read-only access for other code to the location chosen in the last saved dialog and to
        /// the dialog's location combo.
        /// </summary>
        public ComboBoxListData PrevLoc => previousLocationSelected;
        public ComboBox<ComboBoxListData> ItemLevelLocationComboBox => itemLevelLocationComboBox;

        ZenObservableCollection<ReceiveNoPOViewModel> ItemsModelList;
        /// <summary>
        /// The visible list of received lines. Its Table.ItemsSource is replaced with a new
        /// List&lt;ReceiveNoPOViewModel&gt; on every add or removal, and several methods cast
        /// ItemsSource back to that list type.
        /// </summary>
        DataList<ReceiveNoPOViewModel> ItemsList;

        /// <summary>
        /// Wraps allContent; CloseReceiveItemDialog calls DismissPopup on it when the item dialog
        /// closes.
        /// </summary>
        PopupLayout Popup;
        /// <summary>
        /// Quantity entry rebuilt for each dialog and set to null on close; the Save handler and
        /// the serial scan panel read its text while the dialog is open.
        /// </summary>
        ItemPicker DeliveredPicker;
        /// <summary>
        /// Lot and expiry controls are created once and reused by every dialog;
        /// ShowReceiveItemDialog prefills them from receivedItems and CloseReceiveItemDialog resets
        /// them to null and today.
        /// </summary>
        InputEntry LotNumberEntry;
        InputDatePicker ExpiryEntry;
        DialogButton SaveBtn;
        DialogButton CancelBtn;
        DialogButton RemoveBtn;

        /// <summary>
        /// Serials entered in the open dialog. Filled from receivedSerials when the dialog opens,
        /// replaced by the serial panel's list when that panel closes, turned into
        /// ReceivedNoPoSerial records on save and cleared on close.
        /// </summary>
        ObservableList<SerialViewModelContainer> Serials;
        /// <summary>
        /// Created in the constructor with a 1000 ms interval and enabled; FocusEvent has the
        /// Elapsed signature and refocuses the search bar.
        /// </summary>
        public System.Timers.Timer focusTimer;
        /// <summary>
        /// When true, FocusEvent leaves the search bar alone. Lookups set it true while a brand-new
        /// line opens its dialog or one-to-one receive, and false on increments, misses and empty
        /// input.
        /// </summary>
        public bool timerCurrentlyDismissed = false;

        /// <summary>
        /// Putaway controls exist only while LoggedInUser.specifyputaway is 1; the picker rows
        /// follow the PutawayLocations order, so SelectedIndex maps directly to a location.
        /// </summary>
        List<InvLocation> PutawayLocations;
        Picker PutawayLocationPicker;
        InputRowPicker PutawayLocationRow;

        /// <summary>
        /// Location chosen in the putaway picker; with putaway mode on, SaveReceiveItem refuses to
        /// save while it is zero or negative, and location assignment prefers it over the other
        /// location ids.
        /// </summary>
        int PutawayLocationId;

        /// <summary>
        /// Set by the lookup loops when the scanned item already has a line. It is also passed to
        /// CloseReceiveItemDialog as foundItem, so closing with zero quantity removes the line only
        /// when the scan had just added it.
        /// </summary>
        bool foundQuantityIncreased = false;

        PermissionStatus camAccess;
        /// <summary>
        /// Once set, it sends scans down the dialog path even when one-to-one scanning is on, and
        /// it widens the not-found alert in the unfocused lookup; lookups reset it to false when
        /// they finish.
        /// </summary>
        bool cameraUsed = false;
        /// <summary>
        /// True while a dialog opened from a list tap or a dropdown selection. EditQuantity ignores
        /// taps while it is set, and CloseReceiveItemDialog clears it instead of clearing and
        /// refocusing the search bar.
        /// </summary>
        bool itemTapped = false;

        bool widthModified = false;

        /// <summary>
        /// Location combo rebuilt inside every item dialog; its selected row decides the location
        /// name written to the lines on save.
        /// </summary>
        ComboBox<ComboBoxListData> itemLevelLocationComboBox;
        /// <summary>
        /// Holds the dropdown row selected when a dialog is saved for an item that already has
        /// received quantities.
        /// </summary>
        ComboBoxListData previousLocationSelected;

        /// <summary>
        /// Set by CloseReceiveItemDialog just before it calls RemoveReceivedItem, so that the
        /// removal does not try to close the dialog a second time.
        /// </summary>
        bool itemClosedWithZeroAmount = false;

        // used to modify the width of the search entry
        bool searchWidthSet = false;

        /// <summary>
        /// The page layout, used both as the page Content and as the Popup content.
        /// </summary>
        StackLayout allContent;

        /// <summary>
        /// Modal wrappers pushed with Navigation.PushModalAsync: serialPopup for the serial panel
        /// and itemPopup for the item dialog.
        /// </summary>
        PopupElement serialPopup;
        PopupElement itemPopup;

        /// <summary>
        /// Location rows of the user's warehouse, rebuilt per dialog; the unfiltered source for the
        /// location dropdown and the list searched for exact name matches.
        /// </summary>
        List<ComboBoxListData> comboBoxData;

        /// <summary>
        /// Guards ItemMasterComboBox_ItemSelected so that one selection is handled until the flag
        /// is reset by gaining focus, by a failed selection or by closing the dialog.
        /// </summary>
        bool comboBoxTapped = false;

        /// <summary>
        /// Item master UOM found by alternate barcode when the search loses focus. ReceiveItem and
        /// RemoveReceivedItem take its UOM name instead of "Each"; it is cleared after a one-to-one
        /// receive and when a dialog closes.
        /// </summary>
        private ItemMasterUom itemMasterUom = null;

        /// <summary>
        /// The line currently open in the dialog or being received one-to-one. SaveReceiveItem
        /// reads its poluom first, so it must be set before Save runs.
        /// </summary>
        PurchaseOrderLine workingPol;
        #endregion

        #region Buttons
        #region Button Event Handlers
        /// <summary>
        /// Checks the camera permission first and asks the user only when it is not already
        /// granted, returning whatever status results, for example Denied if the user refuses.
        /// </summary>
        public async Task<PermissionStatus> CameraPermissionAtRuntime() {

            var status = await Permissions.CheckStatusAsync<Permissions.Camera>();
            if (status != PermissionStatus.Granted) {
                status = await Permissions.RequestAsync<Permissions.Camera>();
            }

            return status;

        }

        /// <summary>
        /// Vibrates and shows a one-button alert with the message, then clears the search text.
        /// After a 150 ms wait it does nothing if the text is already empty, so no alert appears
        /// once another path has cleared the failed input.
        /// </summary>
        private async void PlayAudioAlert(string message) {

            await Task.Delay(150);

            if (itemSearchBar.SearchBar.Text == string.Empty) {
                return;
            }

            try {
                // Vibration can throw on hardware without a vibrator; the exception is swallowed
                // so the alert still appears.
                Microsoft.Maui.Devices.Vibration.Vibrate();
            } catch (Exception) {

            }

            var zAlert = new ZenAlert("", message, mOk, "", true, false);
            await zAlert.DisplayZenAlert();

            // Clearing the text lets the next scan start from an empty field.
            itemSearchBar.SearchBar.Text = string.Empty;
        }

        /// <summary>
        /// Takes the first item master with this SKU, looks up that item's location for the
        /// logged-in user's warehouse, stores it in
        /// ReceiveWithoutPOGeneralPage.IndividualReceiveLocationID and returns it. Callers treat 0
        /// as no item-specific location. First() throws when no item has the SKU.
        /// </summary>
        private int AssignIndividualLocationId(string sku) {

            int warehouseId = App.LoggedInUser.whid;

            ReceiveWithoutPOGeneralPage.IndividualReceiveLocationID = ItemMasterWarehouseDataAccess.GetItemsWarehouseLocationID(ItemMasterDataAccess.GetItemMasterBySKU(sku).First().imasterid, warehouseId);
            return ReceiveWithoutPOGeneralPage.IndividualReceiveLocationID;
        }

        /// <summary>
        /// Handles a finished search entry. Empty text only marks the focus timer dismissed; text
        /// starting with "IM+" is looked up by item master id; anything else goes to
        /// CheckSKUBeforeUPCPriority. It is async void but awaits nothing, so it runs to completion
        /// synchronously.
        /// </summary>
        private async void UnfocusTask(object sender, EventArgs e) {

            if (itemSearchBar.SearchBar.Text == null || itemSearchBar.SearchBar.Text == "") {
                timerCurrentlyDismissed = true;
                itemSearchBar.SearchBar.Text = "";

            }

            // when barcode representation specified
            else if (itemSearchBar.SearchBar.Text.StartsWith("IM+")) {
                // parse item master ID from string and search
                string scannedItemMasterId = itemSearchBar.SearchBar.Text.Substring(3, itemSearchBar.SearchBar.Text.Length - 3);   // discard prefix
                // For "IM+42" the prefix is cut with Substring(3, 5 - 3), leaving "42"; a bare
                // "IM+" leaves an empty string and skips the whole lookup.
                System.Diagnostics.Debug.WriteLine("Item Master ID: {0}", scannedItemMasterId);

                if (scannedItemMasterId != "") {
                    // A non-numeric remainder makes Convert.ToInt32 throw; the catch keeps
                    // itemMasterId at 0, which leads to the not-found alert below.
                    int itemMasterId = 0;
                    try {
                        itemMasterId = Convert.ToInt32(scannedItemMasterId);
                        System.Diagnostics.Debug.WriteLine("Item Master ID SUCCESS: {0}", itemMasterId);
                    } catch (Exception) {

                    }
                    if (itemMasterId > 0) {

                        // search for item by id and use same lookup behavior as we do for SKU
                        try {

                            int count = 0;
                            ItemMaster? founditem = ItemMasterDataAccess.GetItemMasterById(itemMasterId);
                            if (founditem != null) {

                                // if item has been found
                                IEnumerable curlist = ItemsList.Table.ItemsSource;
                                // Reapplies the theme background for light and dark mode before
                                // the list content changes.
                                ItemsList.Table.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);
                                foundQuantityIncreased = false;
                                List<ReceiveNoPOViewModel> tempList = new List<ReceiveNoPOViewModel>();
                                // Walks the current lines, renumbering colorIndex by position (0,
                                // 1, 2, ...) and flagging the line whose SKU matches the found
                                // item.
                                foreach (ReceiveNoPOViewModel line in curlist) {

                                    line.colorIndex = count;
                                    if (line.polvitemno == founditem.imastersku) {

                                        // Adds 1 only when one-to-one scanning is on and the
                                        // camera was not used; otherwise it adds 0 because the
                                        // dialog will set the count. Example: one-to-one on,
                                        // quantity 3 becomes 4.
                                        line.polqty += !(App.Settings.enableonetoonescanning == 1 && !cameraUsed) ? 0 : 1;
                                        foundQuantityIncreased = true;
                                    }
                                    tempList.Add(line);
                                    count++;
                                }

                                //  brand new product not found so add new item
                                if (!foundQuantityIncreased) {

                                    // A new zero-quantity line for an item not yet in the list;
                                    // its colorIndex is count, the next position after the
                                    // existing lines.
                                    PurchaseOrderLine pol = new PurchaseOrderLine();
                                    pol.delivered = 0;
                                    pol.locationid = 0;
                                    pol.location = string.Empty;
                                    pol.polqty = 0;
                                    pol.polvitemno = founditem.imastersku;
                                    pol.polimasterid = founditem.imasterid;
                                    pol.poldesc = founditem.imasterdesc;
                                    pol.poluom = founditem.imasteruom;
                                    pol.colorIndex = count;
                                    // Called for its side effect of setting
                                    // IndividualReceiveLocationID, which the dialog's default
                                    // location and the one-to-one receive read.
                                    AssignIndividualLocationId(pol.polvitemno);

                                    ReceiveNoPOViewModel itemToAdd = new ReceiveNoPOViewModel(pol);

                                    timerCurrentlyDismissed = true;
                                    tempList.Add(itemToAdd);

                                    // Both pages get the same list instance, so later edits to a
                                    // line's fields show on the confirm page as well.
                                    ItemsList.Table.ItemsSource = tempList;
                                    ReceiveWithoutPOConfirmPage.ItemsList.Table.ItemsSource = tempList;

                                    if (App.Settings.enableonetoonescanning == 1 && !cameraUsed) {
                                        ReceiveOneToOne(pol.polimasterid, pol, itemToAdd);
                                        // Reset after a one-to-one receive so the next scan does
                                        // not inherit this item's location.
                                        ReceiveWithoutPOGeneralPage.IndividualReceiveLocationID = 0;
                                    } else {
                                        ShowReceiveItemDialog(pol, pol.polimasterid);
                                    }
                                }

                                // incrementing quantity
                                else if (foundQuantityIncreased) {
                                    timerCurrentlyDismissed = false;

                                    // update overall list of previously-received items
                                    foreach (var receivedItem in ReceiveWithoutPOGeneralPage.receivedItems) {
                                        if (receivedItem.imasterid == founditem.imasterid && App.Settings.enableonetoonescanning == 1 && !cameraUsed) {

                                            // The location lookup runs twice, once to test and
                                            // once to store; a non-zero warehouse location
                                            // replaces the entry's invlocationid, a zero keeps
                                            // what it had.
                                            if (AssignIndividualLocationId(ItemMasterDataAccess.GetItemMasterById(receivedItem.imasterid).imastersku) != 0) {
                                                receivedItem.invlocationid = AssignIndividualLocationId(ItemMasterDataAccess.GetItemMasterById(receivedItem.imasterid).imastersku);
                                            }

                                            ReceiveWithoutPOGeneralPage.IndividualReceiveLocationID = 0;
                                            // The received total is incremented and then copied
                                            // onto the matching visible lines, so their quantity
                                            // is set from receivedItems rather than incremented a
                                            // second time.
                                            receivedItem.deliveredquantity += 1;
                                            itemSearchBar.SearchBar.Text = string.Empty;
                                            // Puts the cursor back in the search bar on the UI
                                            // thread so the next scan lands there.
                                            Device.BeginInvokeOnMainThread(() => {
                                                itemSearchBar.Focus();
                                            });

                                            // update SKU-specific line in active list
                                            foreach (ReceiveNoPOViewModel activeprod in ItemsList.Table.ItemsSource) {
                                                if (activeprod.polvitemno == founditem.imastersku) {
                                                    activeprod.polqty = receivedItem.deliveredquantity;
                                                }
                                            }

                                            // update SKU-specific line in confirmation page list
                                            foreach (ReceiveNoPOViewModel activeprod in ReceiveWithoutPOConfirmPage.ItemsList.Table.ItemsSource) {
                                                if (activeprod.polvitemno == founditem.imastersku) {
                                                    activeprod.polqty = receivedItem.deliveredquantity;
                                                }
                                            }
                                        } else if (receivedItem.imasterid == founditem.imasterid) {                 // one to one scanning not enabled
                                                                                                                    // must show the dialog
                                            if (App.Settings.enableonetoonescanning == 0 || cameraUsed) {
                                                AssignIndividualLocationId(ItemMasterDataAccess.GetItemMasterById(receivedItem.imasterid).imastersku);

                                                // Matching below uses the lowercase copy of the
                                                // item, because the visible line SKUs are lowered
                                                // before comparing.
                                                List<ItemMasterContainer> AllSkusAndUpcs = ItemMasterDataAccess.GetAllSkusAndUpcsToLower();
                                                int currentClientId = ((SupplierListData)ReceiveWithoutPOGeneralPage.Supplier.SelectedItem).ClientId;
                                                ItemMaster santizedItemMaster = AllSkusAndUpcs.Find(allItems => allItems.ItemMasterToLower.imasterid == founditem.imasterid).ItemMasterToLower;

                                                PurchaseOrderLine pol = new PurchaseOrderLine();
                                                // Fills the dialog line from the visible line with
                                                // this SKU, carrying over its location and quantity;
                                                // if several lines share the SKU, the last one wins.
                                                foreach (ReceiveNoPOViewModel activeprod in ItemsList.Table.ItemsSource) {
                                                    if (activeprod.polvitemno.ToLower() == santizedItemMaster.imastersku)
                                                    {
                                                        pol.delivered = receivedItem.deliveredquantity;
                                                        pol.locationid = activeprod.LocationId;
                                                        pol.location = activeprod.polocation;
                                                        pol.polqty = activeprod.polqty;
                                                        pol.polvitemno = founditem.imastersku;
                                                        pol.polimasterid = founditem.imasterid;
                                                        pol.poldesc = founditem.imasterdesc;
                                                        pol.poluom = founditem.imasteruom;
                                                    }
                                                }
                                                ShowReceiveItemDialog(pol, receivedItem.imasterid);
                                            }
                                        }
                                    }
                                }
                                // Camera use applies to a single lookup only.
                                cameraUsed = false;
                            } else {
                                timerCurrentlyDismissed = false;

                                // The alert is posted to the UI thread from a background task, so
                                // this handler returns without waiting for the user to dismiss it.
                                Task.Run(() => { Device.BeginInvokeOnMainThread(() => { PlayAudioAlert(mItemNotFound); }); });
                                return;
                            }
                        } catch (Exception) {
                            // Any exception during the lookup, including a database error, is
                            // reported as item not found.
                            timerCurrentlyDismissed = false;

                            Task.Run(() => { Device.BeginInvokeOnMainThread(() => { PlayAudioAlert(mItemNotFound); }); });
                            return;
                        }
                    } else {
                        timerCurrentlyDismissed = false;

                        // display item not found
                        Task.Run(() => { Device.BeginInvokeOnMainThread(() => { PlayAudioAlert(mItemNotFound); }); });
                        return;
                    }
                    itemSearchBar.SearchBar.Text = "";
                }

            } else {
                CheckSKUBeforeUPCPriority();
            }
        }
        #endregion
        #endregion

        #region Core Functionality

        /// <summary>
        /// Resolves the search text to an item of the current supplier's client, trying SKU first
        /// and UPC second, both compared in lower case. It then increments the existing line, or
        /// adds a new line and hands it to one-to-one receive or to the dialog. Requires a supplier
        /// to be selected on the general page.
        /// </summary>
        public void CheckSKUBeforeUPCPriority() {
            List<ItemMasterContainer> AllSkusAndUpcs = ItemMasterDataAccess.GetAllSkusAndUpcsToLower();
            ItemMaster? founditem = null;
            ItemMaster? itemUom = null;
            int currentClientId = ((SupplierListData)ReceiveWithoutPOGeneralPage.Supplier.SelectedItem).ClientId;

            try {
                // List.Find returns null when nothing matches, and reading ItemMasterToLower on
                // null throws; the empty catch turns that into founditem staying null.
                founditem = AllSkusAndUpcs.Find(skus => skus.ItemMasterToLower.imastersku == itemSearchBar.SearchBar.Text.ToLower() && skus.ItemMasterToLower.clientid == currentClientId).ItemMasterToLower;
            } catch (Exception) { }

            bool wasBarcode = false;
            //find product quantity based on UPC
            if (founditem == null || AllSkusAndUpcs.Count <= 0) {
                // Marks that the match came from the UPC, so the line matching below compares UPCs
                // instead of SKUs.
                wasBarcode = true;
                try {
                    founditem = AllSkusAndUpcs.Find(upcs => upcs.ItemMasterToLower.imasterupc == itemSearchBar.SearchBar.Text.ToLower() && upcs.ItemMasterToLower.clientid == currentClientId).ItemMasterToLower;

                } catch (Exception) {

                }
            }

            try {
                // The original, non-lowered record of the same item; new lines are built from it
                // so they show the stored casing, while matching keeps using the lowered copy.
                itemUom = AllSkusAndUpcs.Find(im => im.Original.imasterid == founditem.imasterid && im.Original.clientid == currentClientId).Original;
            } catch (Exception) { }

            if (founditem != null && AllSkusAndUpcs.Count > 0) {
                // if item has been found
                int count = 0;
                ItemMaster? findItem = founditem;
                IEnumerable curlist = ItemsList.Table.ItemsSource;
                foundQuantityIncreased = false;

                List<ReceiveNoPOViewModel> tempItemList = new List<ReceiveNoPOViewModel>();
                if (!wasBarcode) {
                    foreach (ReceiveNoPOViewModel lineItem in curlist) {
                        // below we iterate, and focus on 'line item'. We assign the item a color, which is changed later.
                        lineItem.colorIndex = count;
                        // founditem.imastersku is already lower case, so only the line's SKU needs
                        // lowering. Example: line "AB-1" lowered to "ab-1" matches scanned "Ab-1".
                        if (lineItem.polvitemno.ToLower() == founditem.imastersku) {
                            lineItem.polqty += !(App.Settings.enableonetoonescanning == 1 && !cameraUsed) ? 0 : 1;
                            foundQuantityIncreased = true;
                        }
                        tempItemList.Add(lineItem);
                        count++;
                    }
                } else {
                    foreach (ReceiveNoPOViewModel lineItem in curlist) {
                        lineItem.colorIndex = count;
                        // For a UPC scan, each line's code is looked up again, the record for the
                        // scanned item's client is chosen, and its lowered UPC is compared with
                        // the scanned item's UPC.
                        if (ItemMasterDataAccess.GetItemMasterByCode(lineItem.polvitemno).Find(lineItem => lineItem.clientid == findItem.clientid).imasterupc.ToLower() == findItem.imasterupc) {
                            lineItem.polqty += !(App.Settings.enableonetoonescanning == 1 && !cameraUsed) ? 0 : 1;
                            foundQuantityIncreased = true;
                        }
                        tempItemList.Add(lineItem);
                        count++;
                    }
                }

                //  brand new product not found so add new item
                if (!foundQuantityIncreased) {
                    // Switches to the original-cased record before building the new line.
                    founditem = itemUom;

                    PurchaseOrderLine pol = new PurchaseOrderLine();
                    pol.delivered = 0;
                    pol.locationid = 0;
                    pol.location = string.Empty;
                    pol.polqty = 0;
                    pol.polvitemno = founditem.imastersku;
                    pol.polimasterid = founditem.imasterid;
                    pol.poldesc = founditem.imasterdesc;
                    pol.poluom = founditem.imasteruom;
                    pol.colorIndex = count;
                    AssignIndividualLocationId(pol.polvitemno);
                    ReceiveNoPOViewModel itemToAdd = new ReceiveNoPOViewModel(pol);

                    timerCurrentlyDismissed = true;
                    tempItemList.Add(itemToAdd);

                    ItemsList.Table.ItemsSource = tempItemList;
                    ReceiveWithoutPOConfirmPage.ItemsList.Table.ItemsSource = tempItemList;

                    if (App.Settings.enableonetoonescanning == 1 && !cameraUsed) {
                        ReceiveOneToOne(pol.polimasterid, pol, itemToAdd);
                        ReceiveWithoutPOGeneralPage.IndividualReceiveLocationID = 0;
                    } else {
                        ShowReceiveItemDialog(pol, pol.polimasterid);
                    }
                }

                // incrementing quantity
                else if (foundQuantityIncreased) {
                    timerCurrentlyDismissed = false;
                    foreach (var receivedItem in ReceiveWithoutPOGeneralPage.receivedItems) {
                        // One-to-one without the camera: bump the received total by one and copy
                        // it onto the matching lines of both pages.
                        if (receivedItem.imasterid == founditem.imasterid && App.Settings.enableonetoonescanning == 1 && !cameraUsed) {
                            receivedItem.deliveredquantity++;

                            if (AssignIndividualLocationId(ItemMasterDataAccess.GetItemMasterById(receivedItem.imasterid).imastersku) != 0) {
                                receivedItem.invlocationid = AssignIndividualLocationId(ItemMasterDataAccess.GetItemMasterById(receivedItem.imasterid).imastersku);
                            }

                            ReceiveWithoutPOGeneralPage.IndividualReceiveLocationID = 0;

                            itemSearchBar.SearchBar.Text = string.Empty;
                            foreach (ReceiveNoPOViewModel activeprod in ItemsList.Table.ItemsSource) {
                                if (activeprod.polvitemno.ToLower() == founditem.imastersku) {
                                    activeprod.polqty = receivedItem.deliveredquantity;
                                }
                            }
                            foreach (ReceiveNoPOViewModel activeprod in ReceiveWithoutPOConfirmPage.ItemsList.Table.ItemsSource) {
                                if (activeprod.polvitemno.ToLower() == founditem.imastersku) {
                                    activeprod.polqty = receivedItem.deliveredquantity;
                                }
                            }

                            // 1.23.10 - experimental; iOS scanners fail to focus when app regains focus if only inside timer tick
                            Device.BeginInvokeOnMainThread(() => {
                                itemSearchBar.SearchBar.Focus();
                            });
                        } else if (receivedItem.imasterid == founditem.imasterid)                 // one to one scanning not enabled
                         {                                                                       // must show the dialog
                            // Dialog path: prefill the dialog from the existing visible line so
                            // the user edits its current quantity and location.
                            if (App.Settings.enableonetoonescanning == 0 || cameraUsed) {
                                AssignIndividualLocationId(ItemMasterDataAccess.GetItemMasterById(receivedItem.imasterid).imastersku);

                                ItemMaster santizedItemMaster = AllSkusAndUpcs.Find(container => container.ItemMasterToLower.imastersku == founditem.imastersku.ToLower() && container.ItemMasterToLower.clientid == currentClientId).ItemMasterToLower;

                                PurchaseOrderLine pol = new PurchaseOrderLine();
                                foreach (ReceiveNoPOViewModel activeprod in ItemsList.Table.ItemsSource) {
                                    if (activeprod.polvitemno.ToLower() == founditem.imastersku)
                                    {
                                        pol.delivered = receivedItem.deliveredquantity;
                                        pol.locationid = activeprod.LocationId;
                                        pol.location = activeprod.polocation;
                                        pol.polqty = activeprod.polqty;
                                        // The SKU comes from itemUom to keep its stored casing;
                                        // the other fields come from the lowered record.
                                        pol.polvitemno = itemUom.imastersku;
                                        pol.polimasterid = founditem.imasterid;
                                        pol.poldesc = founditem.imasterdesc;
                                        pol.poluom = founditem.imasteruom;
                                    }
                                }
                                ShowReceiveItemDialog(pol, receivedItem.imasterid);
                            }
                        }
                    }
                } else {
                    timerCurrentlyDismissed = false;
                }

                // Clearing the search text and resetting cameraUsed readies the bar for the next
                // scan.
                itemSearchBar.SearchBar.Text = string.Empty;
                cameraUsed = false;
            } else {
                timerCurrentlyDismissed = false;

                //display item not found
                Task.Run(() => { Device.BeginInvokeOnMainThread(() => { PlayAudioAlert(mItemNotFound); }); });
                return;
            }

            // defensive text-clear; allow searches
            itemSearchBar.SearchBar.Text = string.Empty;
        }

        /// <summary>
        /// Receives an item picked in the dropdown. Unlike the scan paths, it keys lines and
        /// received entries by both SKU and UOM name: "Each" unless an alternate-barcode UOM was
        /// stored in itemMasterUom, in which case that UOM's name is used. Example: the same SKU
        /// received as "Each" and as a case UOM gives two separate lines.
        /// </summary>
        private void ReceiveItem(ItemMaster founditem) {
            string uomName = "Each";
            if (itemMasterUom != null) {
                uomName = UnitOfMeasurementDataAccess.GetById(itemMasterUom.uomid).uomname;
            }
            if (founditem != null) {

                // if item has been found
                IEnumerable curlist = ItemsList.Table.ItemsSource;
                ItemsList.Table.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);
                foundQuantityIncreased = false;

                List<ReceiveNoPOViewModel> tempItemList = new List<ReceiveNoPOViewModel>();

                foreach (ReceiveNoPOViewModel line in curlist) {

                    // SKU comparison here is exact and case-sensitive, and the UOM name must match
                    // as well.
                    if (line.polvitemno == founditem.imastersku && line.UomName == uomName) {
                        line.polqty += !(App.Settings.enableonetoonescanning == 1 && !cameraUsed) ? 0 : 1;
                        foundQuantityIncreased = true;
                    }
                    tempItemList.Add(line);
                }

                //  brand new product not found so add new item
                if (!foundQuantityIncreased) {

                    PurchaseOrderLine pol = new PurchaseOrderLine();
                    pol.delivered = 0;
                    pol.locationid = 0;
                    pol.location = string.Empty;
                    pol.polqty = 0;
                    pol.polvitemno = founditem.imastersku;
                    pol.polimasterid = founditem.imasterid;
                    pol.poldesc = founditem.imasterdesc;
                    // The line's UOM is the resolved uomName, not the item's base UOM, so later
                    // matches by UomName find this line.
                    pol.poluom = uomName;

                    AssignIndividualLocationId(pol.polvitemno);

                    ReceiveNoPOViewModel itemToAdd = new ReceiveNoPOViewModel(pol);

                    timerCurrentlyDismissed = true;
                    tempItemList.Add(itemToAdd);

                    ItemsList.Table.ItemsSource = tempItemList;
                    ReceiveWithoutPOConfirmPage.ItemsList.Table.ItemsSource = tempItemList;

                    if (App.Settings.enableonetoonescanning == 1 && !cameraUsed) {
                        // The UOM name is passed on so the received entry created or updated is
                        // keyed by item and UOM.
                        ReceiveOneToOne(pol.polimasterid, pol, itemToAdd, uomName);
                        ReceiveWithoutPOGeneralPage.IndividualReceiveLocationID = 0;
                    } else {
                        ShowReceiveItemDialog(pol, pol.polimasterid);
                    }
                }

                // incrementing quantity
                else if (foundQuantityIncreased) {
                    timerCurrentlyDismissed = false;

                    // update overall list of previously-received items
                    foreach (var receivedItem in ReceiveWithoutPOGeneralPage.receivedItems) {
                        // Only the received entry with the same UOM is incremented; entries for
                        // other UOMs of the item stay as they were.
                        if (receivedItem.imasterid == founditem.imasterid && App.Settings.enableonetoonescanning == 1 && !cameraUsed && receivedItem.delivereduom == uomName) {

                            if (AssignIndividualLocationId(ItemMasterDataAccess.GetItemMasterById(receivedItem.imasterid).imastersku) != 0) {
                                receivedItem.invlocationid = AssignIndividualLocationId(ItemMasterDataAccess.GetItemMasterById(receivedItem.imasterid).imastersku);
                            }

                            ReceiveWithoutPOGeneralPage.IndividualReceiveLocationID = 0;
                            receivedItem.deliveredquantity += 1;
                            itemSearchBar.SearchBar.Text = string.Empty;
                            Device.BeginInvokeOnMainThread(() => {
                                itemSearchBar.Focus();
                            });

                            // update SKU-specific line in active list
                            foreach (ReceiveNoPOViewModel activeprod in ItemsList.Table.ItemsSource) {
                                if (activeprod.polvitemno == founditem.imastersku && activeprod.UomName == uomName) {
                                    activeprod.polqty = receivedItem.deliveredquantity;
                                }
                            }

                            // update SKU-specific line in confirmation page list
                            foreach (ReceiveNoPOViewModel activeprod in ReceiveWithoutPOConfirmPage.ItemsList.Table.ItemsSource) {
                                if (activeprod.polvitemno == founditem.imastersku && activeprod.UomName == uomName) {
                                    activeprod.polqty = receivedItem.deliveredquantity;
                                }
                            }
                        } else if (receivedItem.imasterid == founditem.imasterid)                 // one to one scanning not enabled
                         {                                                                       // must show the dialog
                            if (App.Settings.enableonetoonescanning == 0 || cameraUsed) {
                                // The dialog opens only for the entry whose UOM matches, so an
                                // item received in two UOMs does not open two dialogs.
                                if (receivedItem.delivereduom == uomName) {
                                    AssignIndividualLocationId(ItemMasterDataAccess.GetItemMasterById(receivedItem.imasterid).imastersku);

                                    List<ItemMasterContainer> AllSkusAndUpcs = ItemMasterDataAccess.GetAllSkusAndUpcsToLower();
                                    int currentClientId = ((SupplierListData)ReceiveWithoutPOGeneralPage.Supplier.SelectedItem).ClientId;
                                    ItemMaster santizedItemMaster = AllSkusAndUpcs.Find(allItems => allItems.ItemMasterToLower.imasterid == founditem.imasterid).ItemMasterToLower;

                                    PurchaseOrderLine pol = new PurchaseOrderLine();
                                    foreach (ReceiveNoPOViewModel activeprod in ItemsList.Table.ItemsSource) {
                                        if (activeprod.polvitemno.ToLower() == santizedItemMaster.imastersku && activeprod.UomName == uomName)
                                        {
                                            pol.delivered = receivedItem.deliveredquantity;
                                            pol.locationid = activeprod.LocationId;
                                            pol.location = activeprod.polocation;
                                            pol.polqty = activeprod.polqty;
                                            pol.polvitemno = founditem.imastersku;
                                            pol.polimasterid = founditem.imasterid;
                                            pol.poldesc = founditem.imasterdesc;
                                            pol.poluom = uomName;
                                        }
                                    }
                                    ShowReceiveItemDialog(pol, receivedItem.imasterid);
                                }
                            }
                        }
                    }
                }
                cameraUsed = false;
            }
        }

        /// <summary>
        /// Wired to both TextChanged and SearchLostFocus. While the entry is focused, it filters
        /// the dropdown by substring; once focus is lost, as after a scan completes, it looks for
        /// an exact match and selects that row, which drives ItemMasterComboBox_ItemSelected.
        /// </summary>
        private void ItemMasterComboBox_TextChanged(object sender, EventArgs e) {

            // Method regarding dropDown visibility

            ZenSearchEntry searchBar = (ZenSearchEntry)sender;
            // The dropdown shows only while the entry has focus.
            ReceiveWithoutPOItemsPage.itemSearchBar.DropDown.IsVisible = searchBar.IsFocused ? true : false;

            if (string.IsNullOrWhiteSpace(searchBar.Text)) {
                //User cleared out the text
                ReceiveWithoutPOItemsPage.itemSearchBar.DropDown.ItemsSource = comboData;
                // Height is RowHeight times min(count, 3). Example: with RowHeight 40, two rows
                // give 80 and ten rows give 120.
                ReceiveWithoutPOItemsPage.itemSearchBar.DropDown.HeightRequest = comboData.Count < 3 ? (ReceiveWithoutPOItemsPage.itemSearchBar.DropDown.RowHeight * comboData.Count) : (ReceiveWithoutPOItemsPage.itemSearchBar.DropDown.RowHeight * 3);
                return;
            } else {
                //User typed something

                // check for possible barcode scan
                if (searchBar.Text.StartsWith("IM+")) {
                    // parse item master ID from string and search
                    string scannedItemMasterId = searchBar.Text.Substring(3, searchBar.Text.Length - 3);   // discard prefix
                    // "IM+17" resolves to item 17 and the text is replaced with its SKU; setting
                    // Text raises TextChanged again, and that pass takes the SKU branch.
                    try {
                        ItemMaster item = ItemMasterDataAccess.GetItemMasterById(Convert.ToInt32(scannedItemMasterId));
                        searchBar.Text = item.imastersku;
                    } catch (Exception) {

                        // The alert is held back while the user is still typing in the focused
                        // entry.
                        if (!searchBar.IsFocused) {
                            PlayAudioAlert(mItemNotFound);
                        }
                    }
                } else {
                    string textToLower = searchBar.Text.ToLower();

                    if (searchBar.IsFocused) {
                        // find by sku or UPC (only lowercase comparison at this time)
                        List<ItemMaster> estimatedItems = comboBoxItemMasterData.FindAll(im =>
                            im.imastersku.ToLower().Contains(textToLower) ||
                            im.imasterupc.ToLower().Contains(textToLower) ||
                            im.userfield1.ToLower().Contains(textToLower) ||
                            im.userfield2.ToLower().Contains(textToLower) ||
                            im.userfield3.ToLower().Contains(textToLower) ||
                            im.userfield4.ToLower().Contains(textToLower) ||
                            im.userfield5.ToLower().Contains(textToLower)
                        );
                        //above we try and find matches with the product's skus, upcs and user fields

                        if (estimatedItems.Count == 0) {
                            // With no direct match, the text is tried as an alternate barcode of
                            // an item master UOM. This local variable shadows the field, so
                            // filtering while typing does not change the UOM used for receiving.
                            ItemMasterUom? itemMasterUom = ItemMasterUOMDataAccess.GetItemMasterUOMByAltBarcode(searchBar.Text);
                            if (itemMasterUom != null) {
                                estimatedItems = comboBoxItemMasterData.FindAll(im => im.imasterid == itemMasterUom.imasterid);
                            }
                        }
                        List<ComboBoxListData> filteredList = new();
                        foreach (ItemMaster im in estimatedItems) {
                            filteredList.Add(new ComboBoxListData { RowText = im.imastersku, Id = im.imasterid });
                        }
                        itemSearchBar.DropDown.ItemsSource = filteredList;
                        itemSearchBar.DropDown.HeightRequest = estimatedItems.Count < 3 ? (itemSearchBar.DropDown.RowHeight * estimatedItems.Count) : (itemSearchBar.DropDown.RowHeight * 3);

                        if (filteredList.Count > 0) {
                            // Scrolls the filtered dropdown back to its first row.
                            itemSearchBar.DropDown.ScrollTo(filteredList[0], ScrollToPosition.Start, false);
                        }
                    } else {
                        // find by sku or UPC (only lowercase comparison at this time)
                        ItemMaster founditem = comboBoxItemMasterData.Find(im =>
                            im.imastersku.ToLower().Equals(textToLower) ||
                            im.imasterupc.ToLower().Equals(textToLower) ||
                            im.userfield1.ToLower().Equals(textToLower) ||
                            im.userfield2.ToLower().Equals(textToLower) ||
                            im.userfield3.ToLower().Equals(textToLower) ||
                            im.userfield4.ToLower().Equals(textToLower) ||
                            im.userfield5.ToLower().Equals(textToLower));
                        // Stores the alternate-barcode UOM for ReceiveItem; it becomes null when
                        // the text is not an alternate barcode, so the receive falls back to
                        // "Each".
                        this.itemMasterUom = ItemMasterUOMDataAccess.GetItemMasterUOMByAltBarcode(searchBar.Text);
                        if (founditem != null) {
                            ComboBoxListData itemToPass = comboData.Find(item => item.Id == founditem.imasterid);
                            // The text is cleared before the row is selected, so the selection
                            // starts from an empty search bar.
                            searchBar.Text = string.Empty;

                            itemSearchBar.DropDown.SelectedItem = itemToPass;
                        } else if (founditem == null && itemMasterUom != null) {
                            ComboBoxListData itemToPass = comboData.Find(item => item.Id == itemMasterUom.imasterid);
                            searchBar.Text = string.Empty;

                            itemSearchBar.DropDown.SelectedItem = itemToPass;
                        } else if (cameraUsed) {
                            PlayAudioAlert(mItemNotFound);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resets the selection guard and clears any dropdown selection, so choosing the same item
        /// again counts as a new selection. With empty text it refocuses the search entry on the UI
        /// thread.
        /// </summary>
        private void ItemMasterComboBox_GainedFocus(object sender, EventArgs e) {
            comboBoxTapped = false;

            if (itemSearchBar.DropDown.SelectedItem != null) {
                itemSearchBar.DropDown.SelectedItem = null;
            }

            ZenSearchEntry searchBar = (ZenSearchEntry)sender;
            if (string.IsNullOrEmpty(searchBar.Text) || string.IsNullOrWhiteSpace(searchBar.Text)) {
                Device.BeginInvokeOnMainThread(async () => {
                    itemSearchBar.Unfocus();
                    itemSearchBar.DropDown.Unfocus();
                    itemSearchBar.SearchBar.Focus();
                });
            }
        }

        /// <summary>
        /// Handles a dropdown selection on the UI thread. The comboBoxTapped guard lets one
        /// selection through until the flag is reset; itemTapped makes the later dialog close skip
        /// clearing and refocusing the search bar.
        /// </summary>
        private void ItemMasterComboBox_ItemSelected(object sender, EventArgs e) {
            MainThread.BeginInvokeOnMainThread(() => {
                if (!comboBoxTapped) {
                    comboBoxTapped = true;

                    try {
                        ComboBoxListData itemInList = (ComboBoxListData)itemSearchBar.DropDown.SelectedItem;
                        ItemMaster founditem = ItemMasterDataAccess.GetItemMasterById(itemInList.Id);

                        itemTapped = true;
                        itemSearchBar.SearchBar.Text = string.Empty;
                        MainThread.BeginInvokeOnMainThread(() => {
                            ReceiveItem(founditem);
                        });
                        // In one-to-one mode the flag is cleared again, so later closes behave as
                        // they do for scans.
                        if (App.Settings.enableonetoonescanning == 1) {
                            itemTapped = false;
                        }
                    } catch (Exception) {
                        // A missing selection makes the cast or the Id read fail; resetting the
                        // guard lets the next selection be handled.
                        comboBoxTapped = false;
                    }
                }
            });
        }

        #endregion
        #region Item Dialog

        /// <summary>
        /// Builds the page. InitLexicon runs first because the controls read the translated fields,
        /// and the supplier label requires a supplier to be selected on the general page, since its
        /// SupplierName is read immediately.
        /// </summary>
        public ReceiveWithoutPOItemsPage() {
            new Core.Views.SettingsToolBarMenu();
            InitLexicon();
            this.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);
            popupDisplayed = false;

            // The navigation commands move the parent page's carousel by one position; they assume
            // this view sits two levels below a ReceiveWithoutPOPage, and the Type argument is not
            // used.
            Command<Type> navigationNextCommand = new Command<Type>((pageType) => {
                ((ReceiveWithoutPOPage)this.Parent.Parent).carousel.Position += 1;
            });

            Command<Type> navigationBackCommand = new Command<Type>((pageType) => {
                ((ReceiveWithoutPOPage)this.Parent.Parent).carousel.Position -= 1;
            });

            EnhancedButton navigationBackBtn = new EnhancedButton {
                Text = mPrevious,
                BackgroundColor = AppColors.PickerLabelBackground,
                TextColor = AppColors.ButtonText,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Start,
                WidthRequest = 125
            };
            navigationBackBtn.Command = navigationBackCommand;

            EnhancedButton navigationNextBtn = new EnhancedButton {
                Text = mNext,
                BackgroundColor = AppColors.PickerLabelBackground,
                TextColor = AppColors.ButtonText,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.End
            };
            navigationNextBtn.Command = navigationNextCommand;

            SupplierLabel = new DialogInputLabel(mSupplier + ":");
            SupplierLabel.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);

            Supplier = new DialogInputLabel(((SupplierListData)ReceiveWithoutPOGeneralPage.Supplier.SelectedItem).SupplierName);
            Supplier.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);

            ItemsModelList = new ZenObservableCollection<ReceiveNoPOViewModel>();
            ItemsList = new DataList<ReceiveNoPOViewModel>(ItemsModelList, DataListType.ReceiveNoPODataList);
            ItemsList.Table.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);
            // Tapping a row opens the dialog to edit that line.
            ItemsList.Table.ItemTapped += EditQuantity;

            focusTimer = new System.Timers.Timer(1000);
            focusTimer.Enabled = false;
            if (!focusTimer.Enabled) {
                focusTimer.Enabled = true;
            }

            // Loaded once, so items added to the database later do not appear in the search until
            // the page is rebuilt.
            comboBoxItemMasterData = ItemMasterDataAccess.GetItemMasters(true);

            comboData = new List<ComboBoxListData>();
            foreach (ItemMaster item in comboBoxItemMasterData) {
                comboData.Add(new ComboBoxListData { RowText = item.imastersku, Id = item.imasterid });
            }

            // Losing focus reuses the text-changed handler, which then runs its exact-match
            // branch.
            ComboBoxActions boxActions = new ComboBoxActions() {
                TextChanged = ItemMasterComboBox_TextChanged,
                SearchLostFocus = ItemMasterComboBox_TextChanged,
                SearchGainedFocus = ItemMasterComboBox_GainedFocus,
                ItemSelected = ItemMasterComboBox_ItemSelected

            };

            itemSearchBar = new ComboBox<ComboBoxListData>(comboData, boxActions);
            itemSearchBar.VerticalOptions = LayoutOptions.Start;
            itemSearchBar.HorizontalOptions = LayoutOptions.Fill;
            itemSearchBar.SearchBar.Placeholder = TelriLia.ZenStrings.ScanOrSearchItems;

            LotNumberEntry = new InputEntry { ClassId = "Lot Number Entry" };
            LotNumberEntry.SetAppThemeColor(Label.TextColorProperty,
                Colors.Black,
                Colors.White);
            LotNumberEntry.SetAppThemeColor(BackgroundColorProperty, AppColors.EntryBackground, AppColors.EntryBackgroundDark);

            ExpiryEntry = new InputDatePicker { ClassId = "Expiry Entry" };
            ExpiryEntry.SetAppThemeColor(DatePicker.TextColorProperty,
                Colors.Black,
                Colors.White);
            ExpiryEntry.SetAppThemeColor(BackgroundColorProperty, AppColors.EntryBackground, AppColors.EntryBackgroundDark);
            // Allows any past date to be chosen as the expiry.
            ExpiryEntry.MinimumDate = DateTime.MinValue;

            Serials = new ObservableList<SerialViewModelContainer>();

            CancelBtn = new DialogButton(mCancel);
            CancelBtn.BackgroundColor = AppColors.ZenCharcoalGray;
            CancelBtn.TextColor = Colors.White;
            CancelBtn.VerticalOptions = LayoutOptions.End;

            RemoveBtn = new DialogButton("Remove");
            RemoveBtn.SetAppThemeColor(BackgroundColorProperty, AppColors.PopupCancelBackground, AppColors.PopupCancelBackgroundDark);
            RemoveBtn.SetAppThemeColor(Button.TextColorProperty, AppColors.PopupCancelText, AppColors.PopupCancelTextDark);
            RemoveBtn.VerticalOptions = LayoutOptions.End;

            SaveBtn = new DialogButton(mSave);
            SaveBtn.BackgroundColor = AppColors.PopupSaveBackground;
            SaveBtn.TextColor = AppColors.PopupSaveText;
            SaveBtn.VerticalOptions = LayoutOptions.End;
            // Subscribed once; it reads the IMasterId and DeliveredPicker current at click time,
            // which every dialog replaces. Empty quantity text becomes 0, which SaveReceiveItem
            // rejects.
            SaveBtn.Clicked += async (sender, e) => SaveReceiveItem(Convert.ToInt32(IMasterId.Text), string.IsNullOrEmpty(DeliveredPicker.PickerEntry.Text) ? 0 : Convert.ToInt32(DeliveredPicker.PickerEntry.Text));

            StackLayout barcodeContent = new StackLayout();

            barcodeContent.HorizontalOptions = LayoutOptions.Fill;
            barcodeContent.Orientation = StackOrientation.Horizontal;
            barcodeContent.Padding = new Thickness(5, 5, 5, 5);
            barcodeContent.Children.Add(SupplierLabel);
            barcodeContent.Children.Add(Supplier);

            barcodeContent.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);

            //Main Content
            allContent = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = 20,
                Children =
                {
                    barcodeContent,
                    itemSearchBar,
                    ItemsList,
                    new StackLayout
                    {
                        VerticalOptions = LayoutOptions.End,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            navigationBackBtn, navigationNextBtn
                        }
                    }
                }
            };

            allContent.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);
            Popup = new PopupLayout(true) { Content = allContent };
            Content = allContent;

        }
        #endregion

        #region Others

        /// <summary>
        /// Removes one item and UOM from the session: the visible lines, the confirm page lines,
        /// the item's serials for that UOM and its received entries. The UOM comes from poline if
        /// given (whose quantity is also zeroed), otherwise from the alternate-barcode UOM,
        /// otherwise "Each".
        /// </summary>
        private async void RemoveReceivedItem(int imasterid, PurchaseOrderLine? poline = null) {

            string uomName = "Each";
            if (poline != null) {
                poline.polqty = 0;
                uomName = poline.poluom;

            } else if (itemMasterUom != null) {
                uomName = UnitOfMeasurementDataAccess.GetById(itemMasterUom.uomid).uomname;

            }

            // Disables the dialog buttons during removal; the second toggle below restores them.
            ToggleDialogButtons();

            // remove from list
            ItemMaster itemToDelete = ItemMasterDataAccess.GetItemMasterById(imasterid);
            if (itemToDelete != null) {
                IEnumerable activeList = ItemsList.Table.ItemsSource;

                List<ReceiveNoPOViewModel> newCurrentList = new List<ReceiveNoPOViewModel>();

                int count = 0;
                foreach (ReceiveNoPOViewModel item in (List<ReceiveNoPOViewModel>)ItemsList.Table.ItemsSource) {

                    item.colorIndex = count;
                    // Keeps lines of other SKUs and lines of this SKU in another UOM. Example:
                    // removing SKU "A" in "Each" keeps "A" in a case UOM.
                    if(item.polvitemno != itemToDelete.imastersku || (item.polvitemno == itemToDelete.imastersku && item.UomName != uomName)) {
                        newCurrentList.Add(item);
                    }
                }

            
                // The visible list is swapped on the UI thread, while the confirm page is assigned
                // directly.
                Device.BeginInvokeOnMainThread(() => {
                    ItemsList.Table.ItemsSource = newCurrentList;
                    ItemsList.Table.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.ListCellBackgroundEvenDark);
                });
                ReceiveWithoutPOConfirmPage.ItemsList.Table.ItemsSource = newCurrentList;

                if (itemToDelete.serialized == 1) {

                    List<ReceivedNoPoSerial> newSerials = new List<ReceivedNoPoSerial>();
                    // Iterates a ToList snapshot because removing from the list being enumerated
                    // would throw InvalidOperationException.
                    foreach (ReceivedNoPoSerial receivedSerial in ReceiveWithoutPOGeneralPage.receivedSerials.ToList()) {
                        if (receivedSerial.imasterid == itemToDelete.imasterid && receivedSerial.tiedWithUom == uomName) {
                            ReceiveWithoutPOGeneralPage.receivedSerials.Remove(receivedSerial);
                        }
                    }
                }
            }

            List<ReceivedNoPoItem>? newItemsList = new List<ReceivedNoPoItem>();
            // Same snapshot rule for removing received entries.
            foreach (var receivedItem in ReceiveWithoutPOGeneralPage.receivedItems.ToList()) {
                if (receivedItem.imasterid == imasterid && receivedItem.delivereduom == uomName) {
                    ReceiveWithoutPOGeneralPage.receivedItems.Remove(receivedItem);

                }
            }



            ToggleDialogButtons();
            // When CloseReceiveItemDialog called this method, it is already closing the dialog, so
            // this step is skipped.
            if (!itemClosedWithZeroAmount) {
                Device.BeginInvokeOnMainThread(() => {
                    CloseReceiveItemDialog();
                });
            }
        }

        /// <summary>
        /// Removes the item of the open dialog using the id in IMasterId and the working line's
        /// UOM.
        /// </summary>
        private void RemoveBtn_Clicked(object sender, EventArgs e) {
            RemoveReceivedItem(Convert.ToInt32(IMasterId.Text), workingPol);
        }

        /// <summary>
        /// Builds and pushes the modal item dialog for one line: SKU, optional putaway picker,
        /// location combo, quantity, then lot, expiry and serial inputs as the item requires, with
        /// Save, Cancel and Remove. The handler is removed before it is added so repeated openings
        /// keep a single subscription.
        /// </summary>
        private async void ShowReceiveItemDialog(PurchaseOrderLine poline, int imasterid) {
            workingPol = poline;
            RemoveBtn.Clicked -= RemoveBtn_Clicked;
            RemoveBtn.Clicked += RemoveBtn_Clicked;

            popupDisplayed = true;

            // A receive location must be set on the general page; without it the user gets an
            // error and no dialog opens.
            if (ReceiveWithoutPOGeneralPage.ReceiveLocationId <= 0) {
                var zAlert = new ZenAlert("", mNoLocationError, mOk, "", true, false);
                await zAlert.DisplayZenAlert();
                return;
            }

            //make hidden
            IMasterId = new PickerInputLabel(imasterid.ToString());
            IMasterId.IsVisible = false;

            ReceiveNoPOViewModel itemModel = new ReceiveNoPOViewModel(poline);
            ItemMaster? foundItemMaster = ItemMasterDataAccess.GetItemMasterById(imasterid);

            //reset button clicks
            SaveBtn.IsEnabled = true;
            CancelBtn.IsEnabled = true;
            RemoveBtn.IsEnabled = true;

            ScrollView scroll = new ScrollView();

            StackLayout receiveDialogContent = new StackLayout();
            StackLayout transparentEntryRows = new StackLayout();

            List<int> enableWidthRequest = new List<int>() { 4, 6 };

            PickerInputLabel skuLabel = new PickerInputLabel(Lexicon.GetField("ITEMMASTER", "IMFSKU"));
            PickerInputLabel skuLabelValue = new PickerInputLabel(itemModel.polvitemno);
            skuLabel.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, BackgroundColor);
            skuLabelValue.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, BackgroundColor);
            skuLabelValue.HorizontalOptions = LayoutOptions.End;

            List<View> productInfo = new List<View>();
            productInfo.Add(skuLabel);
            productInfo.Add(skuLabelValue);

            transparentEntryRows.Children.Add(new InputGrid(productInfo, enableWidthRequest));

            if (App.LoggedInUser.specifyputaway == 1) {
                PutawayLocations = LocationDataAccess.GetLocationsForWarehouse(ReceiveWithoutPOGeneralPage.WarehouseId);

                PutawayLocationPicker = new Picker();
                PutawayLocationPicker.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.DialogFrameBackgroundDark);
                PutawayLocationPicker.MinimumWidthRequest = 100;
                PutawayLocationPicker.Title = mSelectLocation;

                PutawayLocations.ForEach(loc => PutawayLocationPicker.Items.Add(loc.ilname));

                PutawayLocationRow = new InputRowPicker(mLocation, PutawayLocationPicker);
                PutawayLocationRow.RowLabel.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.DialogFrameBackgroundDark);
                PutawayLocationRow.RowPicker.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.DialogFrameBackgroundDark);
                PutawayLocationRow.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.DialogFrameBackgroundDark);
                PutawayLocationRow.RowPicker.SetAppThemeColor(Picker.TextColorProperty,
                    Colors.Black,
                    Colors.White);

                // Picker rows follow the PutawayLocations order, so the selected index maps
                // straight to a location id.
                PutawayLocationRow.RowPicker.SelectedIndexChanged += (sender, e) => {
                    PutawayLocationId = PutawayLocations[PutawayLocationRow.RowPicker.SelectedIndex].ilid;
                };

                transparentEntryRows.Children.Add(PutawayLocationRow);
            }

            // The location combo always uses the logged-in user's warehouse, while the putaway
            // picker above uses the general page's WarehouseId.
            PutawayLocations = LocationDataAccess.GetLocationsForWarehouse(App.LoggedInUser.whid);

            comboBoxData = new List<ComboBoxListData>();
            foreach (InvLocation itemToAdd in PutawayLocations) {
                comboBoxData.Add(new ComboBoxListData { RowText = itemToAdd.ilname, Id = itemToAdd.ilid });
            }

            ComboBoxActions boxActions = new ComboBoxActions() {
                TextChanged = SearchView_TextChanged,
                SearchLostFocus = SearchView_TextChanged,
                SearchGainedFocus = SearchView_GainedFocus,
                ItemSelected = LocationPicker_ItemTapped
            };

            itemLevelLocationComboBox = new ComboBox<ComboBoxListData>(comboBoxData, boxActions, false);
            itemLevelLocationComboBox.SetAppThemeColor(BackgroundColorProperty, AppColors.EntryBackground, AppColors.EntryBackgroundDark);
            itemLevelLocationComboBox.SearchBar.HorizontalTextAlignment = TextAlignment.Center;
            itemLevelLocationComboBox.SearchBar.SetAppThemeColor(Entry.TextColorProperty, Colors.Black, Colors.White);
            itemLevelLocationComboBox.SearchBar.SetAppThemeColor(BackgroundColorProperty, AppColors.EntryBackground, AppColors.EntryBackgroundDark);

            itemLevelLocationComboBox.SetAppThemeColor(BackgroundColorProperty, AppColors.EntryBackground, AppColors.EntryBackgroundDark);
            itemLevelLocationComboBox.DropDown.SetAppThemeColor(BackgroundColorProperty, AppColors.EntryBackground, AppColors.EntryBackgroundDark);
            // Selects the starting location row: the line's own location if it has one, otherwise
            // the item's warehouse location or the general receive location.
            SetDefaultLocationForComboBox(previousLocationSelected, foundItemMaster.imastersku, itemModel);

            transparentEntryRows.Children.Add(itemLevelLocationComboBox);

            BoxView hlineView = new BoxView { Color = AppColors.PopupLineSeperator };
            hlineView.HeightRequest = 1;
            hlineView.WidthRequest = 800;
            transparentEntryRows.Children.Add(hlineView);

            double maxWidthOfScreen = 999999d;

            DeliveredPicker = new ItemPicker(false, false);
            DeliveredPicker.PickerEntry.Max = Convert.ToInt32(maxWidthOfScreen);
            // Prefills the line's current quantity, or 1 for a new line whose quantity is 0.
            if (poline.polqty > 0)
                DeliveredPicker.PickerEntry.Text = Convert.ToString(poline.polqty);
            else {
                DeliveredPicker.PickerEntry.Text = "1";
            }

            receiveDialogContent.Children.Add(DeliveredPicker);

            List<int> itemInfoPrecentages = new List<int>() { 1, 1 };
            // Lot-tracked items prefill the lot from the received entry with the same item and
            // UOM; with several matches the last one wins.
            if (foundItemMaster.tracklot == 1) {
                foreach (var item in ReceiveWithoutPOGeneralPage.receivedItems) {
                    if (foundItemMaster.imasterid == item.imasterid && item.delivereduom == itemModel.UomName) {
                        LotNumberEntry.Text = item.lotnumber;
                    }
                }

                DialogInputLabel lotNumberLabel = new DialogInputLabel($"{Lexicon.GetField("ITEMMASTER", "IMFLOTNO")}:");
                lotNumberLabel.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);

                List<View> lotInfo = new List<View>();
                lotInfo.Add(lotNumberLabel);
                lotInfo.Add(LotNumberEntry);

                receiveDialogContent.Children.Add(new InputGrid(lotInfo, itemInfoPrecentages));

            }

            if (foundItemMaster.perishable == 1) {
                foreach (var item in ReceiveWithoutPOGeneralPage.receivedItems) {
                    if (foundItemMaster.imasterid == item.imasterid && item.delivereduom == itemModel.UomName) {
                        // Expiry dates are stored as "yyyy-MM-dd HH:mm:ss" strings by the save
                        // code and parsed back here.
                        ExpiryEntry.Date = DateTime.Parse(item.expirydate);
                    }
                }

                DialogInputLabel expiryLabel = new DialogInputLabel(mExpiryDate + ":");

                expiryLabel.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);

                List<View> expiryInfo = new List<View>();
                expiryInfo.Add(expiryLabel);
                expiryInfo.Add(ExpiryEntry);

                receiveDialogContent.Children.Add(new InputGrid(expiryInfo, itemInfoPrecentages));

            }

            if (foundItemMaster.serialized == 1) {
                foreach (var item in ReceiveWithoutPOGeneralPage.receivedSerials) {
                    if (item.imasterid == foundItemMaster.imasterid && item.tiedWithUom == poline.poluom) {
                        SerialViewModel itemToAdd = new SerialViewModel(item.serialno, new Command<string>((s) => { this.RemoveSerial(s); }));
                        // Serials are inserted at index 0, so they appear in reverse of their
                        // order in receivedSerials.
                        Serials.Insert(0, new SerialViewModelContainer(item.serialno, itemToAdd));
                    }
                }

                SerialScanButton cameraSerialBtn = new SerialScanButton(mScanSerial);
                cameraSerialBtn.Clicked += (sender2, e2) => {
                    ReceiveNoPOSerialLayout serialPanel = new ReceiveNoPOSerialLayout(imasterid, Convert.ToDouble(DeliveredPicker.PickerEntry.Text), Serials, poline.poluom);
                    serialPanel.CloseButton.Clicked += (sender3, e3) => {
                        // Takes back the panel's serial list so saving uses what was scanned
                        // there.
                        Serials = serialPanel.Serials;

                        serialPopup.ClosePopupElement();
                    };

                    StackLayout serialStackLayout = new StackLayout() {
                        Children = {
                            serialPanel
                        }
                    };

                    serialPopup = new PopupElement(serialStackLayout);

                    Navigation.PushModalAsync(serialPopup);
                };

                receiveDialogContent.Children.Add(cameraSerialBtn);
            }

            receiveDialogContent.Children.Add(new StackLayout {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    SaveBtn, CancelBtn, RemoveBtn
                }
            });
            scroll.Content = receiveDialogContent;
            transparentEntryRows.Children.Add(scroll);

            // Keeps the quantity the line had when opened; Cancel passes it on so a new line still
            // at 0 is removed.
            quantityAmount = poline.polqty;

            // Example: a newly scanned item has polqty 0 and foundQuantityIncreased false, so
            // Cancel removes its placeholder line; an existing line has foundQuantityIncreased
            // true and stays.
            CancelBtn.Command = new Command(() => {
                Device.BeginInvokeOnMainThread(() => {
                    CloseReceiveItemDialog(quantityAmount, foundQuantityIncreased, poline);
                });

            });

            itemPopup = new PopupElement(transparentEntryRows);//autoSize parameter to fix scrolling in iOS
            itemLevelLocationComboBox.Page = itemPopup;
            await Navigation.PushModalAsync(itemPopup);
        }

        /// <summary>
        /// Keeps only lines with a non-zero quantity and gives the same new list to both pages.
        /// </summary>
        public void RemoveEmptyLine() {
            List<ReceiveNoPOViewModel>? newCurrentList = new List<ReceiveNoPOViewModel>();
            foreach (ReceiveNoPOViewModel item in (List<ReceiveNoPOViewModel>)ItemsList.Table.ItemsSource) {
                if (item.polqty != 0) {
                    newCurrentList.Add(item);
                }
            }
            ItemsList.Table.ItemsSource = newCurrentList;
            ReceiveWithoutPOConfirmPage.ItemsList.Table.ItemsSource = newCurrentList;
        }

        /// <summary>
        /// Closes the item dialog and resets its state. The defaults (-1, true) mean nothing is
        /// removed; a zero quantity with foundItem false removes the item and UOM first.
        /// </summary>
        private async void CloseReceiveItemDialog(double quantity = -1, bool foundItem = true, PurchaseOrderLine? poline = null) {
            RemoveBtn.Clicked -= RemoveBtn_Clicked;

            if (quantity == 0 && !foundItem) {
                itemClosedWithZeroAmount = true;
                // The flag set above stops RemoveReceivedItem from closing the dialog again.
                RemoveReceivedItem(Convert.ToInt32(IMasterId.Text), poline);
                quantityAmount = -1;

            }

            // Quantity entry and item-specific location are cleared so the next dialog or scan
            // starts fresh.
            DeliveredPicker = null;
            ReceiveWithoutPOGeneralPage.IndividualReceiveLocationID = 0;

            LotNumberEntry.Text = null;
            Serials.Clear();

            popupDisplayed = false;
            Popup.DismissPopup();
            itemPopup.ClosePopupElement();

            // After a tap-opened dialog only the flag is reset; after a scan the search bar is
            // cleared and refocused for the next scan.
            if (itemTapped) {
                itemTapped = false;
            } else {
                itemSearchBar.SearchBar.Text = string.Empty;
                itemSearchBar.SearchBar.Focus();
            }

            itemClosedWithZeroAmount = false;
            ExpiryEntry.Date = DateTime.Today;
            comboBoxTapped = false;
            itemMasterUom = null;
            workingPol = null;
        }

        /// <summary>
        /// Flips each button's enabled state, so two calls restore it. After a save, Save is left
        /// disabled; ShowReceiveItemDialog re-enables all three on the next opening.
        /// </summary>
        private void ToggleDialogButtons() {
            SaveBtn.IsEnabled = !SaveBtn.IsEnabled;
            CancelBtn.IsEnabled = !CancelBtn.IsEnabled;
            RemoveBtn.IsEnabled = !RemoveBtn.IsEnabled;
        }

        /// <summary>
        /// Matches the timer's Elapsed signature and runs on a timer thread, so the focus change is
        /// marshalled to the UI thread; it focuses the search bar unless it is focused already or
        /// the timer is dismissed.
        /// </summary>
        private void FocusEvent(object source, System.Timers.ElapsedEventArgs e) {
            Device.BeginInvokeOnMainThread(async () => {
                if (!itemSearchBar.SearchBar.IsFocused && !timerCurrentlyDismissed) {
                    itemSearchBar.SearchBar.Focus();

                }
            });


        }

        // Edit Quantity 
        private async void EditQuantity(object sender, EventArgs e) {
            Device.BeginInvokeOnMainThread(async () => {
                if (!itemTapped) {
                    ReceiveNoPOViewModel SelectedItem = (ReceiveNoPOViewModel)ItemsList.Table.SelectedItem;

                    List<ItemMaster> undeliveredItemSKu = ItemMasterDataAccess.GetItemMasterBySKU(SelectedItem.polvitemno);
                    PurchaseOrderLine poLinItem = new PurchaseOrderLine();

                    if (undeliveredItemSKu != null) {
                        if (undeliveredItemSKu.Count > 0) {
                            ItemMaster imasterid = undeliveredItemSKu.First();

                            if (imasterid != null) {
                                poLinItem.polimasterid = imasterid.imasterid;
                                poLinItem.poluom = SelectedItem.UomName;
                            }
                        }
                    }
                    // Set before the dialog opens so another tap does not open a second dialog.
                    itemTapped = true;
                    poLinItem.locationid = SelectedItem.LocationId;
                    poLinItem.location = SelectedItem.polocation;
                    poLinItem.delivered = SelectedItem.polqty;
                    poLinItem.polqty= SelectedItem.polqty;
                    poLinItem.polvitemno = SelectedItem.polvitemno;
                    poLinItem.poldesc = SelectedItem.poldesc;
                    poLinItem.colorIndex = SelectedItem.colorIndex;
                    ReceiveNoPOViewModel itemToPass = new ReceiveNoPOViewModel(poLinItem);

                    ShowReceiveItemDialog(poLinItem, poLinItem.polimasterid);
                }
            });
        }
        #endregion

        #region Initialization

        /// <summary>
        /// Fills the translated strings. Example: mScanSerial is ScanSerial formatted with the
        /// serial-number field name, followed by "s".
        /// </summary>
        private void InitLexicon() {
            mReceiveWithoutPO = TelriLia.ZenStrings.Receive + " " + string.Format(TelriLia.ZenStrings.WithoutPO, Lexicon.GetConcept("PURCHASEORDER", true, true));
            mNext = TelriLia.ZenStrings.Next;
            mPrevious = TelriLia.ZenStrings.Previous;
            mSupplier = Lexicon.GetConcept("SUPPLIER");

            mScanOrType = string.Format(Lexicon.GetField("ITEMMASTER", "IMFSKU")) + " / " + string.Format(Lexicon.GetField("ITEMMASTER", "IMFUPCEAN"));
            mItemNotFound = TelriLia.ZenStrings.ItemNotFound;
            mOk = TelriLia.ZenStrings.Ok;
            mCancel = TelriLia.ZenStrings.Cancel;
            mSave = TelriLia.ZenStrings.Save;
            mFailedToScan = TelriLia.ZenStrings.FailedToScan;

            mNoLocationError = string.Format(TelriLia.ZenStrings.NoLocationError, Lexicon.GetConcept("LOCATION"));
            mNoQuantityError = string.Format(TelriLia.ZenStrings.NoQuantityError, Lexicon.GetConcept("ITEMMASTER", false));
            mDatabaseSaveError = TelriLia.ZenStrings.DatabaseSaveError;

            var serialStr = Lexicon.GetField("ITEMMASTER", "IMFSERIALNO");
            mScanSerial = string.Format(TelriLia.ZenStrings.ScanSerial, serialStr) + "s";
            var moreScans = string.Format(TelriLia.ZenStrings.ScanMore, serialStr);
            mOverScanned = TelriLia.ZenStrings.Remove + " {0} " + moreScans;
            mUnderScanned = TelriLia.ZenStrings.Scan + " {0} " + moreScans;

            mExpiryDate = TelriLia.ZenStrings.ExpiryDate;

            mSelectLocation = string.Format(TelriLia.ZenStrings.SelectLocation, Lexicon.GetConcept("LOCATION"));
            mLocation = TelriLia.ZenStrings.Location;

            mPermissionDenied = TelriLia.ZenStrings.PermissionDenied;
            mCameraOptional = TelriLia.ZenStrings.CameraOptional;
            mNoLotNumberError = string.Format(TelriLia.ZenStrings.NoLotNumberError, Lexicon.GetField("ITEMMASTER", "IMFLOTNO"));
            mLocationNotFound = TelriLia.ZenStrings.LocationNotFound;
            mScanOrSearchLocation = TelriLia.ZenStrings.ScanOrSearchLocation;
        }
        #endregion

        /// <summary>
        /// Width greater than height counts as landscape. The search bar width is the available
        /// width minus a fixed margin that depends on the barcode-application setting and, in
        /// landscape, the platform. Example: portrait, width 400, setting 0 gives 325.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height) {
            base.OnSizeAllocated(width, height);

            if (width > height) {
                //landscape

                ScreenMode = "ReceiveLandscape";

                itemSearchBar.WidthRequest = (App.Settings.enablebarcodeapplication == 0) ?
                ((DeviceInfo.Current.Platform == DevicePlatform.iOS)
                ? width - 75 : width - 75)
                : ((DeviceInfo.Current.Platform == DevicePlatform.iOS)
                ? width - 165 : width - 125);

            } else {
                // portrait

                ScreenMode = "ReceivePortrait";

                itemSearchBar.WidthRequest = (App.Settings.enablebarcodeapplication == 0) ? width - 75 : width - 125;
            }

            // Sent after every size change, so subscribers receive the mode even when it did not
            // change.
            MessagingCenter.Send<ReceiveWithoutPOItemsPage>(this, ScreenMode);
        }

        /// <summary>
        /// True from the start of ShowReceiveItemDialog until CloseReceiveItemDialog; static so
        /// other code can see if a dialog is up.
        /// </summary>
        public static bool popupDisplayed = false;

        /// <summary>
        /// Quantity of the line when its dialog opened; -1 means none is recorded.
        /// </summary>
        private static double quantityAmount = -1;

        #region One 2 One Experimental

        /// <summary>
        /// Removes the first container whose serial number matches and sends "updateSerials" only
        /// when the removal succeeded.
        /// </summary>
        private void RemoveSerial(string serialNo) {

            SerialViewModelContainer container = null;
            foreach (SerialViewModelContainer c in Serials) {
                if (c.SVM.SerialNumber == serialNo) {
                    container = c;
                    break;
                }
            }

            if (container != null) {
                if (Serials.Remove(container)) {
                    MessagingCenter.Send(this, "updateSerials");
                }
            }
        }

        // callback whenever we select an item from the dropdown
        private void LocationPicker_ItemTapped(object sender, EventArgs e) {
            try {
                foreach (var listItem in itemLevelLocationComboBox.ListItems) {
                    listItem.BackgroundColor = itemLevelLocationComboBox.DropDown.BackgroundColor;
                }
                // get selected item from dropdown
                ComboBoxListData selectedLocation = (ComboBoxListData)itemLevelLocationComboBox.DropDown.SelectedItem;
                selectedLocation.BackgroundColor = App.QuaralixMode ? AppColors.QuaralixBlue : AppColors.ZenBlueGray;
                itemLevelLocationComboBox.SearchBar.Placeholder = "Location: " + selectedLocation.RowText;
                itemLevelLocationComboBox.SearchBar.Text = string.Empty;
                ReceiveWithoutPOGeneralPage.IndividualReceiveLocationID = selectedLocation.Id;

                Device.BeginInvokeOnMainThread(() => {
                    itemLevelLocationComboBox.Unfocus();
                });
            } catch (Exception) {

            }
        }

        /// <summary>
        /// Same pattern as PlayAudioAlert: after 150 ms, if the location text is still there,
        /// vibrate, alert and clear it.
        /// </summary>
        private async void ShowLocationNotFoundAlert() {
            await Task.Delay(150);

            if (itemLevelLocationComboBox.SearchBar.Text == string.Empty) {
                return;
            }
            try {
                Microsoft.Maui.Devices.Vibration.Vibrate();
            } catch (Exception) {

            }

            var zAlert = new ZenAlert("", mLocationNotFound, mOk, "", true, false);
            await zAlert.DisplayZenAlert();

            itemLevelLocationComboBox.SearchBar.Text = string.Empty;
        }

        /* picker events */
        private void SearchView_GainedFocus(object sender, EventArgs e) {
            if (itemLevelLocationComboBox.DropDown.SelectedItem != null) {
                itemLevelLocationComboBox.DropDown.ScrollTo(itemLevelLocationComboBox.DropDown.SelectedItem, ScrollToPosition.MakeVisible, animated: true);
            }
            ZenSearchEntry searchBar = (ZenSearchEntry)sender;
            if (string.IsNullOrEmpty(searchBar.Text) || string.IsNullOrWhiteSpace(searchBar.Text)) {
                Device.BeginInvokeOnMainThread(async () => {
                    itemLevelLocationComboBox.Unfocus();
                    itemLevelLocationComboBox.DropDown.Unfocus();
                    itemLevelLocationComboBox.SearchBar.Focus();
                });
                searchBar.Placeholder = mScanOrSearchLocation;
            }
        }

        /* picker events */
        private void SearchView_TextChanged(object sender, EventArgs e) {

            // Method regarding dropDown visibility
            ZenSearchEntry bar = (ZenSearchEntry)sender;
            itemLevelLocationComboBox.DropDown.IsVisible = bar.IsFocused ? true : false;

            if (string.IsNullOrWhiteSpace(bar.Text)) {
                //User cleared out the text
                itemLevelLocationComboBox.DropDown.ItemsSource = comboBoxData;
                itemLevelLocationComboBox.DropDown.HeightRequest = comboBoxData.Count < 3 ? (itemLevelLocationComboBox.DropDown.RowHeight * comboBoxData.Count) : (itemLevelLocationComboBox.DropDown.RowHeight * 3);
                // Clearing the text restores the full list and shows the current selection in the
                // placeholder.
                ComboBoxListData selectedLocation = (ComboBoxListData)itemLevelLocationComboBox.DropDown.SelectedItem;
                if (selectedLocation != null) {
                    bar.Placeholder = "Location: " + selectedLocation.RowText;
                }
                return;
            } else {
                //User typed something

                // check for possible barcode scan
                if (bar.Text.StartsWith("LOC+")) {
                    // parse location ID from string and search
                    string scannedItemMasterId = bar.Text.Substring(4, bar.Text.Length - 4);   // discard prefix
                    try {
                        InvLocation item = LocationDataAccess.GetInvLocation(Convert.ToInt32(scannedItemMasterId));
                        bar.Text = item.ilname;
                    } catch (Exception) {
                        if (!bar.IsFocused) {
                            ShowLocationNotFoundAlert();
                        }
                    }
                } else if (bar.IsFocused) {
                    List<ComboBoxListData> filteredList = new List<ComboBoxListData>();

                    // For "L", "LO" or "LOC" the dropdown is hidden when no name contains the text
                    // instead of showing an empty list.
                    if (bar.Text == "L" || bar.Text == "LO" || bar.Text == "LOC") {

                        filteredList = comboBoxData.FindAll(loc => loc.RowText.ToLower().Contains(bar.Text.ToLower()));
                        if (filteredList.Count == 0) {
                            itemLevelLocationComboBox.DropDown.IsVisible = false;
                        } else {
                            itemLevelLocationComboBox.DropDown.ItemsSource = filteredList;
                        }
                    } else {
                        filteredList = comboBoxData.FindAll(loc => loc.RowText.ToLower().Contains(bar.Text.ToLower()));
                        itemLevelLocationComboBox.DropDown.ItemsSource = filteredList;
                    }
                    // Dropdown height is RowHeight times min(count, 3), as in the item search.
                    itemLevelLocationComboBox.DropDown.HeightRequest = filteredList.Count < 3 ? (itemLevelLocationComboBox.DropDown.RowHeight * filteredList.Count) : (itemLevelLocationComboBox.DropDown.RowHeight * 3);
                } else {
                    // An exact case-insensitive name match selects and highlights that row and
                    // un-highlights the others; no match shows the location-not-found alert.
                    ComboBoxListData ble = comboBoxData.Find(loc => loc.RowText.ToLower().Equals(bar.Text.ToLower()));
                    if (ble != null) {
                        foreach (ComboBoxListData c in comboBoxData) {
                            if (c == ble) {
                                itemLevelLocationComboBox.DropDown.SelectedItem = c;
                                c.BackgroundColor = AppColors.SaveButtonBackground;
                                bar.Text = string.Empty;
                                bar.Placeholder = "Location: " + c.RowText;
                            } else { c.BackgroundColor = BackgroundColor; }
                        }
                    } else {
                        ShowLocationNotFoundAlert();
                    }

                }
            }
        }

        /// <summary>
        /// Picks the default row. While the line has no location (LocationId 0), it selects the row
        /// for the item's warehouse location, falling back to the general receive location;
        /// otherwise it selects the row for the line's own location. Example: warehouse location 0
        /// and ReceiveLocationId 5 select the row with Id 5. The selection also sets
        /// IndividualReceiveLocationID.
        /// </summary>
        private void SetDefaultLocationForComboBox(ComboBoxListData lastSelectedlocation, string itemID, ReceiveNoPOViewModel? itemModel = null) {
            foreach (ComboBoxListData location in itemLevelLocationComboBox.ListItems) {
                // The lookups give the same result for every row; they sit inside the loop, so
                // they run once per row until a match returns.
                var itemMasterId = ItemMasterDataAccess.GetItemMasterBySKU(itemID).First().imasterid;
                var firstId = ItemMasterWarehouseDataAccess.GetItemsWarehouseLocationID(itemMasterId, App.LoggedInUser.whid);
                var secondId = (firstId > 0) ? firstId : ReceiveWithoutPOGeneralPage.ReceiveLocationId;
                if (location.Id == secondId && itemModel.LocationId == 0) {
                    ReceiveWithoutPOGeneralPage.IndividualReceiveLocationID = location.Id;
                    location.BackgroundColor = AppColors.SaveButtonBackground;
                    // Assigning the parameter changes only the local copy; the field
                    // previousLocationSelected is updated in SaveReceiveItem.
                    lastSelectedlocation = location;
                    itemLevelLocationComboBox.DropDown.SelectedItem = location;
                    itemLevelLocationComboBox.SearchBar.Placeholder = "Location: " + location.RowText;
                    return;
                } else if (location.Id == itemModel.LocationId) {
                    ReceiveWithoutPOGeneralPage.IndividualReceiveLocationID = location.Id;
                    location.BackgroundColor = AppColors.SaveButtonBackground;
                    lastSelectedlocation = location;
                    itemLevelLocationComboBox.DropDown.SelectedItem = location;
                    itemLevelLocationComboBox.SearchBar.Placeholder = "Location: " + location.RowText;
                    return;
                }
            }
        }

        /* Receive One to One logic */
        private async void ReceiveOneToOne(int imasterid, PurchaseOrderLine poline, ReceiveNoPOViewModel itemCard, string uomName = "Each") {
            workingPol = poline;

            bool isFound = false;
            ReceivedNoPoItem itemFound;
            foreach (var item in ReceiveWithoutPOGeneralPage.receivedItems) {
                if (item.imasterid == imasterid && item.delivereduom == uomName) {
                    // Location priority: the putaway location in putaway mode, else the
                    // item-specific location when non-zero, else the general receive location.
                    // Example: putaway off, individual 0, general 3 gives 3.
                    item.deliveredquantity += 1;
                    if (App.LoggedInUser.specifyputaway == 1) {
                        item.invlocationid = PutawayLocationId;
                    } else if (ReceiveWithoutPOGeneralPage.IndividualReceiveLocationID != 0) {
                        item.invlocationid = ReceiveWithoutPOGeneralPage.IndividualReceiveLocationID;
                    } else {
                        item.invlocationid = ReceiveWithoutPOGeneralPage.ReceiveLocationId;
                    }
                    isFound = true;
                    itemFound = item;

                    // Gives every received entry of this item and UOM the same total and location.
                    foreach (var item2 in ReceiveWithoutPOGeneralPage.receivedItems) {
                        if (item2.imasterid == imasterid && item2.delivereduom == uomName) {
                            item2.deliveredquantity = item.deliveredquantity;
                            if (App.LoggedInUser.specifyputaway == 1) {
                                item2.invlocationid = PutawayLocationId;
                            } else if (ReceiveWithoutPOGeneralPage.IndividualReceiveLocationID != 0) {
                                item2.invlocationid = ReceiveWithoutPOGeneralPage.IndividualReceiveLocationID;
                            } else {
                                item2.invlocationid = ReceiveWithoutPOGeneralPage.ReceiveLocationId;
                            }
                        }
                    }

                    if (ItemMasterDataAccess.GetItemMasterById(imasterid).serialized == 1) {
                        List<ReceivedNoPoSerial> newSerials = new List<ReceivedNoPoSerial>();
                        // Keeps serials of other items or UOMs and replaces this item and UOM's
                        // serials with the ones in Serials.
                        foreach (ReceivedNoPoSerial receivedSerial in ReceiveWithoutPOGeneralPage.receivedSerials) {

                            if (receivedSerial.imasterid != imasterid || receivedSerial.tiedWithUom != uomName) {
                                newSerials.Add(receivedSerial);
                            }
                        }

                        foreach (SerialViewModelContainer serial in Serials) {
                            ReceivedNoPoSerial serialModel = new ReceivedNoPoSerial();

                            serialModel.imasterid = imasterid;
                            if (App.LoggedInUser.specifyputaway == 1) {
                                serialModel.invlocationid = PutawayLocationId;
                            } else if (ReceiveWithoutPOGeneralPage.IndividualReceiveLocationID != 0) {
                                serialModel.invlocationid = ReceiveWithoutPOGeneralPage.IndividualReceiveLocationID;
                            } else {
                                serialModel.invlocationid = ReceiveWithoutPOGeneralPage.ReceiveLocationId;
                            }
                            serialModel.ponumber = ReceiveWithoutPOGeneralPage.Receipt.Text;
                            serialModel.receiptid = 0;
                            serialModel.serialno = serial.SN;
                            serialModel.tiedWithUom = uomName;

                            newSerials.Add(serialModel);
                        }
                        ReceiveWithoutPOGeneralPage.receivedSerials = newSerials;
                    }
                }
            }

            if (!isFound) {
                var receivedItem = new ReceivedNoPoItem();
                receivedItem.datedelivered = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.UtcNow);
                receivedItem.deliveredquantity = 0;
                ItemMaster foundItemMaster = ItemMasterDataAccess.GetItemMasterById(imasterid);
                receivedItem.delivereduom = uomName;
                receivedItem.imasterid = imasterid;
                receivedItem.purchasedprice = foundItemMaster.imasterprice;
                poline.delivered = 0;
                // Zeroed so a dialog opened for required data prefills the quantity with 1.
                poline.polqty = 0;
                if (App.LoggedInUser.specifyputaway == 1) {
                    receivedItem.invlocationid = PutawayLocationId;
                } else if (ReceiveWithoutPOGeneralPage.IndividualReceiveLocationID != 0) {
                    receivedItem.invlocationid = ReceiveWithoutPOGeneralPage.IndividualReceiveLocationID;
                } else {
                    receivedItem.invlocationid = ReceiveWithoutPOGeneralPage.ReceiveLocationId;
                }

                ItemMaster itemWithOptions = ItemMasterDataAccess.GetItemMasterById(imasterid);
                // Lot, serial and expiry data cannot be captured by a bare count, so the user must
                // confirm before the dialog opens.
                if (itemWithOptions.tracklot == 1 || itemWithOptions.serialized == 1 || itemWithOptions.perishable == 1) {
                    ZenAlert requiredInfoModalResult = new ZenAlert("Information Required", "This item requires additional info", mOk, mCancel, true, false);
                    await requiredInfoModalResult.DisplayZenAlert();
                    if (requiredInfoModalResult.Result) {
                        ShowReceiveItemDialog(poline, imasterid);
                    } else {
                        // remove the line from the list
                        List<ReceiveNoPOViewModel> UomList = new List<ReceiveNoPOViewModel>();
                        foreach (ReceiveNoPOViewModel item in (List<ReceiveNoPOViewModel>)ItemsList.Table.ItemsSource) {
                            // Declining drops the scanned card from the list and sets its quantity
                            // to 0 on the confirm page's copy.
                            if (item != itemCard || item.UomName != uomName) {
                                UomList.Add(item);
                            } else {
                                item.polqty = 0;
                            }
                        }
                        foreach (ReceiveNoPOViewModel item in (List<ReceiveNoPOViewModel>)ReceiveWithoutPOConfirmPage.ItemsList.Table.ItemsSource) {
                            if (item == itemCard && item.UomName == itemCard.UomName) {
                                item.polqty = 0;
                            }
                        }

                        ItemsList.Table.ItemsSource = UomList;
                        ReceiveWithoutPOGeneralPage.receivedItems.Remove(receivedItem);
                        ReceiveWithoutPOConfirmPage.ItemsList.Table.ItemsSource = UomList;
                    }
                    return;
                } else {
                    receivedItem = new ReceivedNoPoItem();
                    receivedItem.datedelivered = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.UtcNow);
                    // The new entry starts at 0, so this gives 1 and the line shows 1.
                    receivedItem.deliveredquantity += 1;
                    poline.polqty = receivedItem.deliveredquantity;
                    foundItemMaster = ItemMasterDataAccess.GetItemMasterById(imasterid);
                    receivedItem.delivereduom = uomName;
                    receivedItem.imasterid = imasterid;
                    receivedItem.purchasedprice = foundItemMaster.imasterprice;
                    if (App.LoggedInUser.specifyputaway == 1) {
                        receivedItem.invlocationid = PutawayLocationId;
                    } else if (ReceiveWithoutPOGeneralPage.IndividualReceiveLocationID != 0) {
                        receivedItem.invlocationid = ReceiveWithoutPOGeneralPage.IndividualReceiveLocationID;
                    } else {
                        receivedItem.invlocationid = ReceiveWithoutPOGeneralPage.ReceiveLocationId;
                    }
                    receivedItem.ponumber = ReceiveWithoutPOGeneralPage.Receipt.Text;
                    receivedItem.receiptid = 0;

                    ReceiveWithoutPOGeneralPage.receivedItems.Add(receivedItem);

                    foreach (ReceiveNoPOViewModel item in ItemsList.Table.ItemsSource) {
                        if (item.polvitemno == foundItemMaster.imastersku && item != null && item.UomName == uomName) {
                            item.polqty = receivedItem.deliveredquantity;
                        }
                    }
                }
            }

            // update location and serials of the matching lines
            ItemMaster foundItemMaster2 = ItemMasterDataAccess.GetItemMasterById(imasterid);
            if (foundItemMaster2 != null) {
                foreach (ReceiveNoPOViewModel item in ItemsList.Table.ItemsSource) {
                    if (item.polvitemno == foundItemMaster2.imastersku && item != null && item.UomName == uomName) {
                        int location = ItemMasterWarehouseDataAccess.GetItemsWarehouseLocationID(ItemMasterDataAccess.GetItemMasterBySKU(item.polvitemno)[0].imasterid, App.LoggedInUser.whid);
                        int defaultLocation = LocationDataAccess.GetDefaultLocation(App.LoggedInUser.whid).ilid;
                        // The location name is the item's warehouse location, or the general
                        // receive location when the item has none.
                        string locationName = LocationDataAccess.GetInvLocation((location > 0) ? location : ReceiveWithoutPOGeneralPage.ReceiveLocationId).ilname;
                        item.polocation = locationName;
                        // Lines get a reference to the whole receivedSerials list, not only this
                        // item's serials.
                        item.poserials = ReceiveWithoutPOGeneralPage.receivedSerials;
                    }
                }
                foreach (ReceiveNoPOViewModel item in ReceiveWithoutPOConfirmPage.ItemsList.Table.ItemsSource) {
                    if (item.polvitemno == foundItemMaster2.imastersku && item != null && item.UomName == uomName) {
                        int location = ItemMasterWarehouseDataAccess.GetItemsWarehouseLocationID(ItemMasterDataAccess.GetItemMasterBySKU(item.polvitemno)[0].imasterid, App.LoggedInUser.whid);
                        int defaultLocation = LocationDataAccess.GetDefaultLocation(App.LoggedInUser.whid).ilid;
                        string locationName = LocationDataAccess.GetInvLocation((location > 0) ? location : ReceiveWithoutPOGeneralPage.ReceiveLocationId).ilname;
                        item.polocation = locationName;
                        item.poserials = ReceiveWithoutPOGeneralPage.receivedSerials;
                    }
                }
            }

            itemSearchBar.SearchBar.Text = string.Empty;
            Device.BeginInvokeOnMainThread(() => {
                itemSearchBar.SearchBar.Focus();
            });

            // Clears the alternate-barcode UOM and working line once the unit is recorded.
            itemMasterUom = null;
            workingPol = null;
        }

        /// <summary>
        /// Stores the dialog's values for the working line's item and UOM. An existing received
        /// entry gets the quantity set (not added), the location, lot, expiry and serials;
        /// otherwise a new entry is created. Matching lines on both pages then show the quantity,
        /// the chosen location name and the serials before the dialog closes.
        /// </summary>
        private async void SaveReceiveItem(int imasterid, int quantity) {
            string uomName = workingPol.poluom;

            // In putaway mode a putaway location must be chosen first.
            if (App.LoggedInUser.specifyputaway == 1) {
                if (PutawayLocationId <= 0) {
                    var zAlert = new ZenAlert("", mNoLocationError, mOk, "", true, false);
                    await zAlert.DisplayZenAlert();
                    return;
                }
            }

            // A zero or negative quantity shows an alert and leaves the dialog open for
            // correction.
            if (quantity <= 0) {
                await new ZenAlert("", "Item Count is empty or 0", mOk, "", true, false).DisplayZenAlert();

                SaveBtn.Clicked -= async (sender, e) => SaveReceiveItem(imasterid, string.IsNullOrEmpty(DeliveredPicker.PickerEntry.Text) ? 0 : Convert.ToInt32(DeliveredPicker.PickerEntry.Text));
            } else {
                // Disables the buttons while saving so repeat clicks do nothing.
                ToggleDialogButtons();
                SaveBtn.IsEnabled = false;
                bool isFound = false;
                ReceivedNoPoItem newReceivedNoPoItem = null;

                foreach (var receivedItem in ReceiveWithoutPOGeneralPage.receivedItems) {
                    if (receivedItem.imasterid == imasterid && receivedItem.delivereduom == uomName) {
                        // The combo's selected row becomes the item-specific location; a row must
                        // be selected, since its Id is read here.
                        previousLocationSelected = (ComboBoxListData)itemLevelLocationComboBox.DropDown.SelectedItem;
                        ReceiveWithoutPOGeneralPage.IndividualReceiveLocationID = previousLocationSelected.Id;
                        // Replaces the total rather than adding to it. Example: stored 3 and
                        // dialog 5 gives 5.
                        receivedItem.deliveredquantity = Convert.ToDouble(quantity);
                        isFound = true;
                        newReceivedNoPoItem = receivedItem;
                        foreach (var item in ReceiveWithoutPOGeneralPage.receivedItems) {
                            if (item.imasterid == imasterid && item.delivereduom == uomName) {
                                item.deliveredquantity = Convert.ToDouble(quantity);
                                if (App.LoggedInUser.specifyputaway == 1) {
                                    item.invlocationid = PutawayLocationId;
                                } else if (ReceiveWithoutPOGeneralPage.IndividualReceiveLocationID != 0) {
                                    item.invlocationid = ReceiveWithoutPOGeneralPage.IndividualReceiveLocationID;
                                } else {
                                    item.invlocationid = ReceiveWithoutPOGeneralPage.ReceiveLocationId;
                                }
                            }
                        }

                        ItemMaster foundItemMaster = ItemMasterDataAccess.GetItemMasterById(imasterid);
                        if (foundItemMaster.perishable == 1) {
                            // Written as "yyyy-MM-dd HH:mm:ss", the form ShowReceiveItemDialog
                            // parses back.
                            newReceivedNoPoItem.expirydate = string.Format("{0:yyyy-MM-dd HH:mm:ss}", ExpiryEntry.Date);
                        }
                        if (foundItemMaster.tracklot == 1) {
                            newReceivedNoPoItem.lotnumber = LotNumberEntry.Text;
                        }

                        if (foundItemMaster.serialized == 1) {
                            // Keeps serials of other items or UOMs and swaps this item and UOM's
                            // serials for the dialog's list.
                            List<ReceivedNoPoSerial> newSerials = new List<ReceivedNoPoSerial>();
                            foreach (ReceivedNoPoSerial receivedSerial in ReceiveWithoutPOGeneralPage.receivedSerials) {

                                if (receivedSerial.imasterid != imasterid || receivedSerial.tiedWithUom != uomName) {
                                    newSerials.Add(receivedSerial);
                                }
                            }

                            foreach (SerialViewModelContainer serial in Serials) {
                                ReceivedNoPoSerial serialModel = new ReceivedNoPoSerial();

                                serialModel.imasterid = imasterid;
                                if (App.LoggedInUser.specifyputaway == 1) {
                                    serialModel.invlocationid = PutawayLocationId;
                                } else if (ReceiveWithoutPOGeneralPage.IndividualReceiveLocationID != 0) {
                                    serialModel.invlocationid = ReceiveWithoutPOGeneralPage.IndividualReceiveLocationID;
                                } else {
                                    serialModel.invlocationid = ReceiveWithoutPOGeneralPage.ReceiveLocationId;
                                }
                                serialModel.ponumber = ReceiveWithoutPOGeneralPage.Receipt.Text;
                                serialModel.receiptid = 0;
                                serialModel.serialno = serial.SN;
                                serialModel.tiedWithUom = uomName;

                                newSerials.Add(serialModel);
                            }

                            ReceiveWithoutPOGeneralPage.receivedSerials = newSerials;
                        }

                        // The message name carries the SKU, so a subscriber for that SKU's line
                        // can refresh its location.
                        MessagingCenter.Send(this, "updateLocationsInList" + ItemMasterDataAccess.GetItemMasterById(receivedItem.imasterid).imastersku);
                    }


                }

                // New entry: the location comes from IndividualReceiveLocationID as set by
                // SetDefaultLocationForComboBox or LocationPicker_ItemTapped, unless putaway mode
                // applies.
                if (isFound == false) {
                    newReceivedNoPoItem = new ReceivedNoPoItem();
                    newReceivedNoPoItem.datedelivered = string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.UtcNow);
                    newReceivedNoPoItem.deliveredquantity = Convert.ToDouble(quantity);
                    ItemMaster foundItemMaster = ItemMasterDataAccess.GetItemMasterById(imasterid);
                    newReceivedNoPoItem.delivereduom = uomName;

                    if (foundItemMaster.perishable == 1) {
                        newReceivedNoPoItem.expirydate = string.Format("{0:yyyy-MM-dd HH:mm:ss}", ExpiryEntry.Date);
                    }
                    if (foundItemMaster.tracklot == 1) {
                        newReceivedNoPoItem.lotnumber = LotNumberEntry.Text;
                    }

                    if (foundItemMaster.serialized == 1) {
                        foreach (SerialViewModelContainer serial in Serials) {
                            ReceivedNoPoSerial serialModel = new ReceivedNoPoSerial();

                            serialModel.imasterid = imasterid;
                            if (App.LoggedInUser.specifyputaway == 1) {
                                serialModel.invlocationid = PutawayLocationId;
                            } else if (ReceiveWithoutPOGeneralPage.IndividualReceiveLocationID != 0) {
                                serialModel.invlocationid = ReceiveWithoutPOGeneralPage.IndividualReceiveLocationID;
                            } else {
                                serialModel.invlocationid = ReceiveWithoutPOGeneralPage.ReceiveLocationId;
                            }
                            serialModel.ponumber = ReceiveWithoutPOGeneralPage.Receipt.Text;
                            serialModel.receiptid = 0;
                            serialModel.serialno = serial.SN;
                            serialModel.tiedWithUom = uomName;

                            // Serials are appended directly, since no entry for this item and UOM
                            // existed before.
                            ReceiveWithoutPOGeneralPage.receivedSerials.Add(serialModel);
                        }
                    }

                    newReceivedNoPoItem.imasterid = imasterid;
                    newReceivedNoPoItem.purchasedprice = foundItemMaster.imasterprice;
                    if (App.LoggedInUser.specifyputaway == 1) {
                        newReceivedNoPoItem.invlocationid = PutawayLocationId;
                    } else if (ReceiveWithoutPOGeneralPage.IndividualReceiveLocationID != 0) {
                        newReceivedNoPoItem.invlocationid = ReceiveWithoutPOGeneralPage.IndividualReceiveLocationID;
                    } else {
                        newReceivedNoPoItem.invlocationid = ReceiveWithoutPOGeneralPage.ReceiveLocationId;
                    }
                    newReceivedNoPoItem.ponumber = ReceiveWithoutPOGeneralPage.Receipt.Text;
                    newReceivedNoPoItem.receiptid = 0;

                    ReceiveWithoutPOGeneralPage.receivedItems.Add(newReceivedNoPoItem);
                    MessagingCenter.Send(this, "updateLocationsInList" + ItemMasterDataAccess.GetItemMasterById(newReceivedNoPoItem.imasterid).imastersku);

                }
                ItemMaster foundItemMaster2 = ItemMasterDataAccess.GetItemMasterById(imasterid);

                if (foundItemMaster2 != null) {
                    foreach (ReceiveNoPOViewModel item in ItemsList.Table.ItemsSource) {
                        if (item.polvitemno == foundItemMaster2.imastersku && item != null && item.UomName == uomName) {
                            item.polqty = Convert.ToDouble(quantity);
                            // The shown location is the combo's selected row, so a row must be
                            // selected when saving.
                            ComboBoxListData loc = (ComboBoxListData)itemLevelLocationComboBox.DropDown.SelectedItem;
                            item.polocation = loc.RowText;
                            item.poserials = ReceiveWithoutPOGeneralPage.receivedSerials;
                        }
                    }
                    foreach (ReceiveNoPOViewModel item in ReceiveWithoutPOConfirmPage.ItemsList.Table.ItemsSource) {
                        if (item.polvitemno == foundItemMaster2.imastersku && item != null && item.UomName == uomName) {
                            item.polqty = Convert.ToDouble(quantity);
                            ComboBoxListData loc = (ComboBoxListData)itemLevelLocationComboBox.DropDown.SelectedItem;
                            item.polocation = loc.RowText;
                            item.poserials = ReceiveWithoutPOGeneralPage.receivedSerials;
                        }
                    }
                }

                SaveBtn.IsEnabled = true;
                ToggleDialogButtons();
                Device.BeginInvokeOnMainThread(() => {
                    // Passes the saved quantity, which is above 0 here, so the close removes
                    // nothing.
                    CloseReceiveItemDialog(quantity, foundQuantityIncreased, null);
                });

            }
        }
        #endregion
    }

}
