/*
 * A screen for starting a receipt of goods without a purchase order, where the user enters a
 * receipt number, picks a supplier from a modal popup list, a warehouse (a picker shown only to
 * Administrator users) and a receive location from a searchable combobox. Static fields hold the
 * chosen location id, warehouse id, the new receipt and its item and serial lists, so other pages
 * can read them; the constructor replaces them each time it runs. The first OK in the supplier
 * popup appends the items and confirm pages to the parent carousel, and later saves only refresh
 * the supplier labels on those pages. The Next command checks supplier, warehouse and location in
 * that order, then broadcasts the chosen location name through MessagingCenter. The constructor
 * must call InitLexicon before it builds any control, because every label and message is read from
 * those localized fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Graphics.Platform;

using Core.Data;
using Core.Elements;
using Core.Views.Elements.DataLists.Cells;
using Core.TelriLia;
using Core.Views.Elements;
using Core.Views;
using Core.Lang;

namespace Core
{
    /// <summary>
    /// Content view hosted inside a ReceiveWithoutPOPage; the supplier OK handler casts Parent to
    /// that type to reach its carousel, so it must be the direct parent.
    /// </summary>
    public class ReceiveWithoutPOGeneralPage : ContentView
    {
        /// <summary>
        /// Localized texts filled by InitLexicon; mSelectSupplier also serves as the supplier
        /// button's placeholder and as the starting value of prevSupplierText.
        /// </summary>
        private string mAcceptDelivery;
        private string mReceiveWithoutPO;
        private string mNext;
        private string mSupplier;
        private string mReceiptNo;
        private string mWarehouse;
        private string mSelectSupplier;
        private string mSelectWarehouse;
        private string mSelectLocation;
        private string mNoLocationError;
        private string mLocation;
        private string mOk;
        private string mNoWarehouseError;
        private string mNoSupplierError;
        private string mLocationNotFound;
        private string mScanOrSearchLocation;

        /// <summary>
        /// Caption labels shown to the left of the receipt, supplier and warehouse inputs.
        /// </summary>
        public DialogInputLabel ReceiptLabel;
        public DialogInputLabel SupplierLabel;
        public DialogInputLabel WarehouseLabel;


        /// <summary>
        /// Static controls, so each new instance of this page replaces the ones the previous
        /// instance created.
        /// </summary>
        public static Picker Warehouse;
        public static ListView Supplier;
        public static InputEntry Receipt;
        public static InputRowPicker LocationRow;

        private ComboBox<ComboBoxListData> locationComboBox;

        /// <summary>
        /// Zero means no location is chosen, and the Next command refuses to continue while it is
        /// zero; it is set by the default-location lookup and by a dropdown selection, and reset to
        /// zero when the warehouse changes.
        /// </summary>
        public static int ReceiveLocationId = 0;
        /// <summary>
        /// Zero until a supplier is confirmed with the popup's OK button; the Next command tests
        /// this value, not the list's current selection.
        /// </summary>
        public int SupplierId = 0;
        /// <summary>
        /// Warehouse id that matches the picker's selected index, kept in step by the constructor
        /// and the SelectedIndexChanged handler.
        /// </summary>
        public static int WarehouseId;

        /// <summary>
        /// Locations of the current warehouse; reloaded on warehouse change and overwritten by
        /// AddLocationRow.
        /// </summary>
        private List<InvLocation> ReceiveInLocations;
        /// <summary>
        /// Shared receipt data; the constructor creates a fresh receipt and empty item and serial
        /// lists, so a newly built page starts an empty receipt.
        /// </summary>
        public static Receipt receipt;
        public static List<ReceivedNoPoItem> receivedItems;
        public static List<ReceivedNoPoSerial> receivedSerials;

        StackLayout WarehouseRow = null;
        public static string locationName;
        /// <summary>
        /// Name of the chosen location; cleared to null when the warehouse changes.
        /// </summary>
        private static string comboBoxLocationString;

        public ListView SuppList { get { return Supplier; } }
        public SupplierListData PrevSupp { get { return previousSupplierSelected; } }

        /// <summary>
        /// Location row currently highlighted, remembered so that its background can be reset when
        /// another row is picked.
        /// </summary>
        private ComboBoxListData previousLocationSelected;
        public ComboBoxListData PrevLoc { get { return previousLocationSelected; } }
        public static string LocationStringFromComboBox { get { return comboBoxLocationString; } }
        public ComboBox<ComboBoxListData> LocationComboBox { get { return locationComboBox; } }

        public static int IndividualReceiveLocationID = 0;

        /// <summary>
        /// A Label that acts as a button through a tap gesture; it shows the saved supplier name,
        /// or the placeholder at reduced opacity.
        /// </summary>
        private Label SupplierBtn;
        private StackLayout SupplierPopupStack;
        private StackLayout allContent;
        private SupplierListData previousSupplierSelected;

        /// <summary>
        /// Name of the supplier last confirmed with OK; Cancel looks it up by name to restore the
        /// list selection.
        /// </summary>
        string prevSupplierText;

        PopupElement supplierPopup;

        /// <summary>
        /// Master list of location rows; the dropdown's ItemsSource switches between this list and
        /// filtered subsets, and the warehouse handler refills it in place.
        /// </summary>
        List<ComboBoxListData> comboBoxData;

        public ReceiveWithoutPOGeneralPage()
        {
            var nav = new SettingsToolBarMenu();

            // Must run first: every text used below comes from the fields this call fills.
            InitLexicon();
            prevSupplierText = mSelectSupplier;

            SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);

            // Reset on each construction so a previous receipt's items and serials do not carry
            // into a new one.
            receipt = new Receipt();
            receivedItems = new List<ReceivedNoPoItem>();
            receivedSerials = new List<ReceivedNoPoSerial>();

            // Next-button command: it shows only the first failing check (supplier, then
            // warehouse, then location) and goes on only when all three pass.
            Command<Type> itemTappedCommand = new(async (Type pageType) =>
            {
                if (this.SupplierId == 0)
                {
                    try
                    {
                        var toReset = (SupplierListData)Supplier.SelectedItem;
                    }
                    catch(Exception) { }

                    // With no supplier saved, the popup selection and highlight tracking are
                    // cleared so the list reopens with nothing chosen.
                    Supplier.SelectedItem = null;
                    previousSupplierSelected = null;

                     var alert = new ZenAlert("", this.mNoSupplierError, this.mOk, "");
                     await alert.DisplayZenAlert();
                } 
                else if (Warehouse.SelectedIndex == -1)
                {
                    var alert = new ZenAlert("", this.mNoWarehouseError, this.mOk, "");
                    await alert.DisplayZenAlert();
                }
                else if (ReceiveLocationId == 0) 
                {
                    var alert = new ZenAlert("", this.mNoLocationError, this.mOk, "");
                    await alert.DisplayZenAlert();
                }
                else
                {
                    // Finds the saved supplier by id; the cast requires ItemsSource to still be
                    // the List<SupplierListData> assigned in this constructor.
                    SupplierListData supp = ((List<SupplierListData>)Supplier.ItemsSource).Find((SupplierListData s) => { return s.SupplierID == this.SupplierId; });

                    if(supp == null)
                    {
                        var alert = new ZenAlert("", "There was an error selecting this supplier", this.mOk, "");
                        await alert.DisplayZenAlert();
                        return;
                    }
                    // Reselects the saved supplier, so the list matches the confirmed choice even
                    // if the user moved the selection and then cancelled.
                    Supplier.SelectedItem = supp;

                    var parent = (ContentPage)this.Parent;
                    String s = string.Empty;
                    // Takes the location name from the dropdown's selected row; because a string
                    // argument is sent, only MessagingCenter subscribers registered for a string
                    // payload receive it, not those for the argument-less send in
                    // LocationPicker_ItemTapped.
                    s = ((ComboBoxListData)locationComboBox.DropDown.SelectedItem).RowText;

                    MessagingCenter.Send(this, "updateLocationsInList", s);
                }
            });

            //next button for general receive no po page
            EnhancedButton showNextBtn = new EnhancedButton()
            {
                Text = this.mNext,
                BackgroundColor = AppColors.PickerLabelBackground,
                TextColor = AppColors.ButtonText,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.End
            };

            // The button runs the validation command above instead of a Clicked handler.
            showNextBtn.Command = itemTappedCommand;

            // Initialize for confirm page
            ReceiveWithoutPOConfirmPage.Location = new DialogInputLabel("");

            // Init in locations
            ReceiveInLocations = Core.Data.LocationDataAccess.GetLocationsForWarehouse(App.LoggedInUser.whid);

            // Each location becomes a combobox row whose Id is the location id later stored in
            // ReceiveLocationId.
            comboBoxData = new List<ComboBoxListData>();
            foreach (InvLocation loc in ReceiveInLocations)
                comboBoxData.Add(new ComboBoxListData()
                {
                    RowText = loc.ilname,
                    Id = loc.ilid
                });

            // Lost focus runs the same handler as text changes; with the search bar no longer
            // focused, that handler takes its exact-name path, so leaving typed text either
            // selects a matching location or raises the not-found alert.
            ComboBoxActions actions = new ComboBoxActions
            {
                TextChanged = SearchView_TextChanged,

                //These functions essentially do the same thing - when you click outside, you always want some sort of pattern to default back to
                SearchLostFocus = SearchView_TextChanged,
                SearchGainedFocus = SearchView_GainedFocus,
                ItemSelected = LocationPicker_ItemTapped
            };

            locationComboBox = new ComboBox<ComboBoxListData>(comboBoxData, actions, false);
            locationComboBox.SearchBar.HorizontalTextAlignment = TextAlignment.Center;
            locationComboBox.SetAppThemeColor(BackgroundColorProperty, AppColors.EntryBackground, AppColors.EntryBackgroundDark);
            locationComboBox.DropDown.SetAppThemeColor(BackgroundColorProperty, AppColors.EntryBackground, AppColors.EntryBackgroundDark);
            // Preselects the default location of the logged-in user's warehouse when one exists.
            SetDefaultLocationForComboBox(previousLocationSelected);

            Picker locationPicker = new Picker();
            locationPicker.Title = this.mSelectLocation;

            LocationRow = new InputRowPicker(mLocation, locationPicker);
            LocationRow.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);
            locationPicker.SetAppThemeColor(BackgroundColorProperty, AppColors.DialogLabelBackground, AppColors.DialogLabelBackgroundDark);
            LocationRow.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.DialogLabelBackgroundDark);
            LocationRow.RowLabel.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.DialogLabelBackgroundDark);
            LocationRow.RowPicker.BackgroundColor = AppColors.DialogLabelBackground;

            // Caption for the receipt number entry, kept at least 200 wide so the rows line up.
            ReceiptLabel = new DialogInputLabel(this.mReceiptNo + ":");
            ReceiptLabel.SetAppThemeColor(BackgroundColorProperty, Colors.White, AppColors.PageBackgroundDark);
            ReceiptLabel.MinimumWidthRequest = 200;

            // Entry for a custom receipt number; it starts empty.
            Receipt = new InputEntry("InputEntry");
            Receipt.Text = "";
            Receipt.Placeholder = "Add Custom Receipt #";
            Receipt.SetAppThemeColor(Entry.PlaceholderColorProperty, AppColors.SearchBarPlaceholder, AppColors.SearchBarPlaceholderDark);
            Receipt.SetAppThemeColor(Entry.TextColorProperty, Colors.Black, Colors.White);
            Receipt.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.EntryBackgroundDark);
            Receipt.HorizontalOptions = LayoutOptions.FillAndExpand;

            // Copies the receipt number to the confirm page when the entry loses focus; any
            // exception from the copy is swallowed so editing is never interrupted.
            Receipt.Unfocused += (object sender, FocusEventArgs e) =>
            {
                try
                {
                    ReceiveWithoutPOConfirmPage.Receipt.Text = Receipt.Text;
                }
                catch (Exception ex) { }
            };

            // Supplier caption, kept at the same minimum width as the other captions.
            SupplierLabel = new DialogInputLabel(this.mSupplier + ":");
            SupplierLabel.SetAppThemeColor(BackgroundColorProperty, Colors.White, AppColors.PageBackgroundDark);
            SupplierLabel.MinimumWidthRequest = 200;
            SupplierLabel.SetAppThemeColor(Label.TextColorProperty, Colors.Black, Colors.White);

            WarehouseLabel = new DialogInputLabel(this.mWarehouse + ":");
            WarehouseLabel.SetAppThemeColor(Label.TextColorProperty, Colors.Black, Colors.White);
            WarehouseLabel.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.ListCellBackgroundEvenDark);
            WarehouseLabel.MinimumWidthRequest = 200;

            // Supplier list shown only inside the popup, with one SupplierListData row per
            // supplier.
            Supplier = new ListView();
            Supplier.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);

            EnhancedButton cancel = new EnhancedButton() { Text = "Cancel", BackgroundColor = AppColors.ZenCharcoalGray, TextColor = Colors.White};
            EnhancedButton save = new EnhancedButton() { Text = "OK", BackgroundColor = AppColors.SaveButtonBackground, TextColor = AppColors.PopupSaveText};

            // Cancel puts the selection back on the supplier last confirmed with OK, matched by
            // name against prevSupplierText, and clears it when nothing matches.
            cancel.Clicked += (object sender, EventArgs e) =>
            {
                    var selectedSupplier = (SupplierListData)Supplier.SelectedItem;
                    List<SupplierListData> allSuppliers = (List<SupplierListData>)Supplier.ItemsSource; 

                    SupplierListData oldSuccessfulSupplier = null;

                    try
                    {
                        oldSuccessfulSupplier = allSuppliers.Find(s => s.SupplierName == prevSupplierText);
                    }catch (Exception exception)
                    {
                        //Ignore crash from Find() if not found
                    }


                    //In case the selected supplier was never chosen, unselect current choice

                    MainThread.BeginInvokeOnMainThread(() => {
                            // Queued with BeginInvokeOnMainThread, so the selection change runs
                            // after this handler has finished.
                            Supplier.SelectedItem = (oldSuccessfulSupplier == null) ? null : oldSuccessfulSupplier;
                    });

                    // When no previous supplier text is held, the button goes back to the
                    // placeholder at 0.7 opacity.
                    if (String.IsNullOrEmpty(prevSupplierText))
                    {
                        try
                        {
                            // oldSuccessfulSupplier can be null here; the catch absorbs the
                            // resulting exception and the placeholder reset below still runs.
                            ReceiveWithoutPOConfirmPage.Supplier.Text = oldSuccessfulSupplier.SupplierName;
                            ReceiveWithoutPOItemsPage.Supplier.Text = oldSuccessfulSupplier.SupplierName;                            
                        }
                        catch (Exception exception)
                        {
                        }

                        SupplierBtn.Text = mSelectSupplier;
                        SupplierBtn.Opacity = 0.7;
                    }

                    // Both popup buttons close the popup through ClosePopupElement, which ends the
                    // modal that the supplier tap pushed.
                    supplierPopup.ClosePopupElement();
            };

            // OK closes the popup first, then applies the selected supplier; any exception in the
            // rest of the handler is swallowed.
            save.Clicked += (object sender, EventArgs e) =>
            {
                supplierPopup.ClosePopupElement();

                try
                {
                    SupplierListData supp = (SupplierListData)Supplier.SelectedItem;
                    SupplierBtn.Text = supp.SupplierName;

                    SupplierBtn.Opacity = 1;

                    if (supp != null)
                    {
                        // Setting a nonzero SupplierId is what lets the Next command get past its
                        // first check.
                        this.SupplierId = supp.SupplierID;

                        // The carousel lives on the parent page, which is why this view must sit
                        // directly in a ReceiveWithoutPOPage.
                        ReceiveWithoutPOPage receivePagecarousel = (ReceiveWithoutPOPage)Parent;

                        //Only adds when it isn't created before. Creates a carousel with items and confirm pages
                        if (receivePagecarousel.carousel.VisibleViews.Count < 3)
                        {
                            // Items page, created only on the first successful save.
                            ReceiveWithoutPOItemsPage receivePage = new ReceiveWithoutPOItemsPage()
                            {
                                Padding = new Thickness(5, 5, 5, 5)
                            };

                            ReceiveWithoutPOConfirmPage receiveConfirmPage = new ReceiveWithoutPOConfirmPage()
                            {
                                Padding = new Thickness(5, 5, 5, 5)
                            };
                            
                            // Adds the items and confirm pages after this page in the carousel.
                            receivePagecarousel.AddPageCarousel(new ContentView[] { receivePage, receiveConfirmPage });
                        }

                        //Update labels
                        ReceiveWithoutPOItemsPage.Supplier.Text = supp.SupplierName;
                        // Keeps the confirm page's supplier label in step with the items page.
                        ReceiveWithoutPOConfirmPage.Supplier.Text = supp.SupplierName;
                        // Recorded so a later Cancel can restore this supplier.
                        prevSupplierText = supp.SupplierName;
                    }
                }
                catch (Exception ex) { }
            };

            // Popup body: the supplier list above a row with the Cancel and OK buttons.
            SupplierPopupStack = new StackLayout();

            SupplierPopupStack.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);

            // Warehouse picker; its item positions follow the order of the warehouses list, which
            // the handlers use to map an index back to an id.
            Warehouse = new Picker();

            // Supplier records are turned into list rows carrying name, id and client id.
            List<Supplier> supplierDataList = SupplierDataAccess.GetSuppliers(false);

            DataTemplate supplierListCell = new DataTemplate(typeof(SupplierDataListCell));
            List<SupplierListData> suppliers = new List<SupplierListData>();
            List<Warehouse> warehouses = WarehouseDataAccess.GetWarehouses();

            foreach (Supplier sup in supplierDataList)
                suppliers.Add(new SupplierListData()
                {
                    SupplierName = sup.suppliername,
                    SupplierID = sup.supplierid,
                    ClientId = sup.clientid
                });

            Supplier.ItemsSource = suppliers;
            Supplier.ItemTemplate = supplierListCell;
            // Fixed row height of 75 for the supplier cells.
            Supplier.RowHeight = 75;
            // Highlight colour chosen by the app mode flag; it marks the selected supplier row and
            // colours the popup header text.
            Color appColors = App.QuaralixMode ? AppColors.QuaralixBlue : AppColors.ZenBlueGray;

            Supplier.SetAppThemeColor(ListView.SeparatorColorProperty, AppColors.ListSeperator, AppColors.ListSeperatorDark);

            // Picker position of the user's warehouse; it stays 0 when no warehouse matches, so
            // the first one is preselected.
            int preSelectedWhPos = 0;

            foreach (Warehouse wh in warehouses)
            {
                Warehouse.Items.Add(wh.whname);

                if (wh.whid == App.LoggedInUser.whid)
                {
                    // Example: for warehouses with ids 3 then 7 and a user warehouse of 7, the
                    // count is 2 after adding the second name, so the position is 1.
                    preSelectedWhPos = Warehouse.Items.Count - 1;
                }
            }

            // Header placed at the top of the supplier list inside the popup.
            Label selectionHeader = new Label() { Text = this.mSelectSupplier, FontSize = 36 };
            selectionHeader.SetAppThemeColor(Label.TextColorProperty, appColors, Colors.White);
            StackLayout headerStackLayout = new StackLayout() { HorizontalOptions = LayoutOptions.CenterAndExpand, Children = { selectionHeader } };
            headerStackLayout.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);
            Supplier.Header = headerStackLayout;

            Warehouse.Title = this.mSelectWarehouse;
            // The initial selection is made before the SelectedIndexChanged handler is attached,
            // so it does not reload locations; the constructor already loaded them for the user's
            // warehouse.
            if (Warehouse.Items != null && Warehouse.Items.Count > 0)
            {
                Warehouse.SelectedIndex = preSelectedWhPos;
                // Indexes warehouses by the same position as the picker items, turning the chosen
                // position into a warehouse id.
                WarehouseId = warehouses[preSelectedWhPos].whid;
            }

            // A warehouse change reloads its locations and clears every trace of the old location
            // choice, so a location from another warehouse cannot carry over.
            Warehouse.SelectedIndexChanged += (object sender, EventArgs e) =>
            {
                // Index -1 means no selection, for example when the items are cleared; nothing is
                // reloaded then.
                if (Warehouse.SelectedIndex < 0)
                    return;

                WarehouseId = warehouses[Warehouse.SelectedIndex].whid;
                ReceiveInLocations = LocationDataAccess.GetLocationsForWarehouse(WarehouseId);

                // The list is refilled in place, so the same instance stays shared with the
                // combobox and the search handler.
                comboBoxData.Clear();
                foreach (InvLocation loc in ReceiveInLocations)
                    comboBoxData.Add(new ComboBoxListData()
                    {
                        RowText = loc.ilname,
                        Id = loc.ilid
                    });

                locationComboBox.DropDown.SelectedItem = null;
                // Setting ItemsSource to null and back makes the dropdown read the list again,
                // since List<T> raises no change notifications after it is refilled in place.
                locationComboBox.DropDown.ItemsSource = null;
                locationComboBox.DropDown.ItemsSource = comboBoxData;
                previousLocationSelected = null;
                comboBoxLocationString = null;
                // With the id back at zero, Next refuses to continue until a new location is
                // picked.
                ReceiveLocationId = 0;
                ReceiveWithoutPOConfirmPage.Location.Text = String.Empty;
                locationComboBox.SearchBar.Placeholder = mScanOrSearchLocation;
            };

            // Warehouse caption and picker laid out side by side.
            WarehouseRow = new StackLayout
            {
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(5, 5, 5, 5),
                Children =
                {
                    WarehouseLabel, Warehouse
                }
            };
            WarehouseRow.SetAppThemeColor(BackgroundColorProperty, AppColors.EntryBackground, AppColors.PageBackgroundDark);

            // Users who are not Administrators cannot change warehouse and stay on the preselected
            // one.
            if (App.LoggedInUser.usertype != "Administrator")
            {
                Warehouse.IsVisible = false;
                WarehouseLabel.IsVisible = false;
                WarehouseRow.IsVisible = false;
            }

            // Highlights the newly selected supplier row and returns the previous row to the list
            // background colour.
            Supplier.ItemSelected += (object sender, SelectedItemChangedEventArgs e) =>
            {
                if (Supplier.SelectedItem != null)
                {
                    SupplierListData s = (SupplierListData)Supplier.SelectedItem;
                    try
                    {
                        s.BackgroundColor = appColors;
                        if (previousSupplierSelected != null)
                            previousSupplierSelected.BackgroundColor = Supplier.BackgroundColor;
                        previousSupplierSelected = s;
                    }
                    catch (Exception ex) { }
                }
            };

            // Fixed 350 by 40 so the supplier field keeps its size whether it shows the
            // placeholder or a long name.
            SupplierBtn = new Label()
            {
                Text = this.mSelectSupplier,
                FontSize = 18,
                VerticalTextAlignment = TextAlignment.Center,
                WidthRequest = 350,
                HeightRequest = 40,
                Padding = 5,
            };
            SupplierBtn.SetAppThemeColor(Label.TextColorProperty, Colors.Black, Colors.White);
            SupplierBtn.SetAppThemeColor(BackgroundColorProperty, AppColors.EntryBackground, AppColors.EntryBackgroundDark);
            TapGestureRecognizer SuppTap = new TapGestureRecognizer();

            // The popup wraps the supplier stack and is built once, then pushed each time the
            // supplier field is tapped.
            supplierPopup = new PopupElement(null, SupplierPopupStack, true);


            // Pushes the popup as a modal page; OK and Cancel close it.
            SuppTap.Tapped += async (object sender, TappedEventArgs e) =>
            {
                await Navigation.PushModalAsync(supplierPopup);
            };

            SupplierBtn.GestureRecognizers.Add(SuppTap);

            SupplierPopupStack.Orientation = StackOrientation.Vertical;
            SupplierPopupStack.HorizontalOptions = LayoutOptions.CenterAndExpand;

            // Popup order: the supplier list first, then the centred Cancel/OK row.
            SupplierPopupStack.Children.Add(Supplier);
            SupplierPopupStack.Children.Add(new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.CenterAndExpand, 
                Children = { cancel, save } 
            });

           
            // Receipt caption and entry in one horizontal row.
            StackLayout receiptStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(5, 5, 5, 5),
                Children =
                {
                    ReceiptLabel, Receipt
                }
            };
            receiptStack.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);

            // Supplier caption and tappable supplier field in one row.
            StackLayout suppStack = new StackLayout
                                    {
                                        VerticalOptions = LayoutOptions.End,
                                        HorizontalOptions = LayoutOptions.FillAndExpand,
                                        Orientation = StackOrientation.Horizontal,
                                        Padding = new Thickness(5, 5, 5, 5),
                                        Children =
                                        {
                                            SupplierLabel, SupplierBtn
                                        }
                                    };
            suppStack.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);

            // Top to bottom: receipt, supplier, warehouse row (hidden for non-Administrators),
            // location combobox, Next button.
            allContent = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(20),
                Children =
                {
                    receiptStack, 
                    suppStack, 
                    WarehouseRow,
                    LocationComboBox,
                    new StackLayout
                    {
                        VerticalOptions = LayoutOptions.End,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Orientation = StackOrientation.Horizontal,
                        Children =
                        {
                            showNextBtn
                        }
                    }
                }
            };
            allContent.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);

            // The assembled stack becomes the view's only content.
            this.Content = allContent;
        }


        /// <summary>
        /// Runs when a dropdown row is selected; it moves the highlight, records the name and id,
        /// shows the name as the placeholder with the text cleared, updates the confirm page,
        /// broadcasts the change and closes the keyboard.
        /// </summary>
        private void LocationPicker_ItemTapped(object sender, System.EventArgs e)
        {
            try
            {
                // Resetting previous cell color 
                if (previousLocationSelected != null)
                    previousLocationSelected.BackgroundColor = locationComboBox.DropDown.BackgroundColor;

                // If the selection is null, previousLocationSelected becomes null and reading
                // RowText throws into the catch, so the id and the texts stay unchanged.
                ComboBoxListData selectedData = (ComboBoxListData)locationComboBox.DropDown.SelectedItem;

                previousLocationSelected = selectedData;
                comboBoxLocationString = selectedData.RowText;

                selectedData.BackgroundColor = App.QuaralixMode ? AppColors.QuaralixBlue : AppColors.ZenBlueGray;
                locationComboBox.SearchBar.Placeholder = "Location: " + comboBoxLocationString;
                locationComboBox.SearchBar.Text = String.Empty;
                // This is the id the Next command checks.
                ReceiveLocationId = selectedData.Id;

                ReceiveWithoutPOConfirmPage.Location.Text = selectedData.RowText;


                // Sent without a payload, so it reaches only subscribers registered with no
                // argument type.
                MessagingCenter.Send(this, "updateLocationsInList");

                // Unfocusing is queued on the main thread so it happens after the selection
                // handling has finished.
                MainThread.BeginInvokeOnMainThread(() => { locationComboBox.Unfocus(); });
            }
            catch (Exception exc) { }
        }

        /// <summary>
        /// async void, so callers do not wait for it; the 150 ms delay lets a selection or exact
        /// match clear the text first, and in that case no alert is shown.
        /// </summary>
        private async void ShowLocationNotFoundAlert()
        {
            await Task.Delay(150);

            if (locationComboBox.SearchBar.Text == String.Empty)
                return;
            try
            {
                // Vibration can throw on devices or platforms that lack support; the failure is
                // ignored and the alert still shows.
                Vibration.Vibrate();
            }
            catch (Exception exc) { }
            var alert = new ZenAlert("", mLocationNotFound, mOk, "");
            await alert.DisplayZenAlert();

            // Clears the unmatched text after the user dismisses the alert.
            locationComboBox.SearchBar.Text = String.Empty;
        }

        /// <summary>
        /// When the search gains focus, the dropdown scrolls to the current selection; with empty
        /// text, focus is cycled on the main thread and the scan-or-search prompt is shown.
        /// </summary>
        private void SearchView_GainedFocus(object sender, EventArgs e)
        {
            if (locationComboBox.DropDown.SelectedItem != null)
                locationComboBox.DropDown.ScrollTo(locationComboBox.DropDown.SelectedItem, ScrollToPosition.Start, true);

            ZenSearchEntry searchbar = (ZenSearchEntry)sender;
            if (String.IsNullOrEmpty(searchbar.Text) || String.IsNullOrWhiteSpace(searchbar.Text))
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    locationComboBox.Unfocus();
                    locationComboBox.DropDown.Unfocus();
                    locationComboBox.SearchBar.Focus();
                });
                searchbar.Placeholder = mScanOrSearchLocation;
            }
        }

        /// <summary>
        /// Handles text changes and lost focus; empty text restores the full list, a "LOC+" prefix
        /// is looked up by id, focused text filters the list, and unfocused text must match a
        /// location name exactly.
        /// </summary>
        private void SearchView_TextChanged(object sender, EventArgs e)
        {

            ZenSearchEntry searchBar = (ZenSearchEntry)sender;

            //Checks if the combobox is focused. If it isn't focused, the dropdown stays closed. Else, it follows the same rule of combobox being focused.
            locationComboBox.DropDown.IsVisible = searchBar.IsFocused ? true : false;

            if (String.IsNullOrWhiteSpace(searchBar.Text))
            {
                locationComboBox.DropDown.ItemsSource = comboBoxData;
                // The dropdown is at most three rows tall; with a row height of 40, 5 locations
                // give 120 and 2 locations give 80.
                locationComboBox.DropDown.HeightRequest = ((comboBoxData.Count < 3) ? locationComboBox.DropDown.RowHeight * comboBoxData.Count : locationComboBox.DropDown.RowHeight * 3);

                var selectedItem = (ComboBoxListData)locationComboBox.DropDown.SelectedItem;

                if(selectedItem != null)
                    searchBar.Placeholder = "Location: " + selectedItem.RowText;

                return;
            }
            else if (searchBar.Text.StartsWith("LOC+"))
            {
                // Keeps what follows the four-character prefix; for example "LOC+12" gives "12".
                string strLoc = searchBar.Text.Substring(4, searchBar.Text.Length - 4);
                try
                {
                    // A non-numeric rest makes Convert.ToInt32 throw; any exception from the
                    // lookup goes to the catch below.
                    InvLocation il = LocationDataAccess.GetInvLocation(Convert.ToInt32(strLoc));

                    searchBar.Text = il.ilname;

                }
                catch (Exception exc)
                {
                    // While the bar is focused the user may still be typing, so the not-found
                    // alert appears only after focus is gone.
                    if(!searchBar.IsFocused)
                        ShowLocationNotFoundAlert();
                }
                return;
            }

            if(searchBar.IsFocused)
            {
                List<ComboBoxListData> foundItems = new List<ComboBoxListData>();

                // "L", "LO" and "LOC" are the steps toward typing the "LOC+" prefix; if no
                // location name contains them, the dropdown is hidden instead of showing an empty
                // list.
                if (searchBar.Text == "L" || searchBar.Text == "LO" || searchBar.Text == "LOC")
                {
                    foundItems = comboBoxData.FindAll(loc => loc.RowText.ToLower().Contains(searchBar.Text.ToLower()));
                    if(foundItems.Count == 0)
                    {
                        locationComboBox.DropDown.IsVisible = false;
                    }
                    else
                        locationComboBox.DropDown.ItemsSource = foundItems;
                }
                else
                {
                    // Case-insensitive substring match; for example "ec" finds "Receiving" and
                    // "Rec Dock".
                    foundItems = comboBoxData.FindAll(loc => loc.RowText.ToLower().Contains(searchBar.Text.ToLower()));

                    locationComboBox.DropDown.ItemsSource = foundItems;
                }


                // Uses the same three-row limit as the full list; zero matches give a height of 0.
                locationComboBox.DropDown.HeightRequest = ((foundItems.Count < 3) ? locationComboBox.DropDown.RowHeight * foundItems.Count : locationComboBox.DropDown.RowHeight * 3);


            }
            else
            {
                //Scenario where user enters the exact name of a location. We do a search for that location, color the cell, and set the code.
                ComboBoxListData foundItem = comboBoxData.Find(loc => loc.RowText.ToLower().Equals(searchBar.Text.ToLower()));

                // On an exact, case-insensitive name match, that row is selected and highlighted,
                // every other row's colour is reset, and the text moves into the placeholder.
                if (foundItem != null)
                {
                    foreach (ComboBoxListData item in comboBoxData)
                    {
                        if (item == foundItem)
                        {
                            locationComboBox.DropDown.SelectedItem = item;
                            item.BackgroundColor = App.QuaralixMode ? AppColors.QuaralixBlue : AppColors.ZenBlueGray;

                            searchBar.Text = String.Empty;
                            searchBar.Placeholder = "Location: " + item.RowText;
                        }
                        else
                            item.BackgroundColor = this.BackgroundColor;
                    }
                    return;
                }

                // No exact match for text left in an unfocused search bar raises the delayed
                // not-found alert.
                ShowLocationNotFoundAlert();
            }
        }

        /// <summary>
        /// Compares each combobox row with the default location of the user's warehouse by name,
        /// not by id; if several rows share that name, the last one stays selected, and with no
        /// default nothing is chosen.
        /// </summary>
        private void SetDefaultLocationForComboBox(ComboBoxListData lastSelectedlocation)
        {
            foreach (ComboBoxListData l in locationComboBox.ListItems)
            {
                if (LocationDataAccess.GetDefaultLocation(App.LoggedInUser.whid) != null)
                {
                    if (l.RowText == LocationDataAccess.GetDefaultLocation(App.LoggedInUser.whid).ilname)
                    {
                        comboBoxLocationString = l.RowText;
                        ReceiveLocationId = l.Id;
                        lastSelectedlocation = l;
                        locationComboBox.DropDown.SelectedItem = l;
                        locationComboBox.SearchBar.Placeholder = "Location: " + comboBoxLocationString;
                        locationComboBox.SearchBar.SetAppThemeColor(Entry.PlaceholderColorProperty, AppColors.SearchBarPlaceholder, AppColors.SearchBarPlaceholderDark);
                    }
                }
            }
        }
        //This method took location data and turn it into 2 picker rows. For some reason, you can't make over a pair of these
        //or the next row will override the previous row. If there are too many rows, you can't scroll down in the location .
        //Therefore, instead of doing a setup with a picker, we use a custom sorting/searching combobox.
        public InputRowPicker AddLocationRow(int whid, string sku)
        {
            // Reloads ReceiveInLocations for the given warehouse as a side effect, replacing the
            // list that the constructor or the warehouse handler loaded.
            ReceiveInLocations = LocationDataAccess.GetLocationsForWarehouse(whid);
            Picker locationPicker = new Picker();
            locationPicker.Title = this.mSelectLocation;
            locationPicker.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);
            // The default is taken from the logged-in user's warehouse rather than from the whid
            // argument.
            int defaultLocation = LocationDataAccess.GetDefaultLocation(App.LoggedInUser.whid).ilid;
            int selectedPos = 0;
            bool foundLoc = false;
            // Counts the rows before the default location; for example, a default in third
            // position leaves selectedPos at 2.
            foreach (InvLocation il in ReceiveInLocations)
            {
                locationPicker.Items.Add(il.ilname);
                if (il.ilid == defaultLocation)
                {
                    foundLoc = true;
                }
                if (!foundLoc)
                {
                    selectedPos++;
                }
            }

            // Wraps the picker in a labelled row styled like the page rows and returns it to the
            // caller without adding it to this view.
            InputRowPicker locationRow = new InputRowPicker(mLocation, locationPicker);
            locationRow.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);
            locationRow.RowLabel.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.ListCellBackgroundEvenDark);
            locationRow.RowPicker.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.ListCellBackgroundEvenDark);

            return locationRow;
        }

        /// <summary>
        /// Localized texts are built from shared format strings; the supplier and warehouse prompts
        /// and errors reuse the location formats with a different concept inserted.
        /// </summary>
        private void InitLexicon()
        {
            this.mReceiveWithoutPO = ZenStrings.Receive + " " +
                string.Format(ZenStrings.WithoutPO, Lexicon.GetConcept("PURCHASEORDER"));

            this.mNext = ZenStrings.Next;
            this.mSupplier = Lexicon.GetConcept("SUPPLIER");
            this.mWarehouse = Lexicon.GetConcept("WAREHOUSE");
            this.mReceiptNo = Lexicon.GetField("DELIVERY", "DFRECEIPTNO");
            this.mSelectSupplier = string.Format(ZenStrings.SelectLocation, Lexicon.GetConcept("SUPPLIER"));
            this.mSelectWarehouse = string.Format(ZenStrings.SelectLocation, Lexicon.GetConcept("WAREHOUSE"));
            this.mSelectLocation = string.Format(ZenStrings.SelectLocation, Lexicon.GetConcept("LOCATION"));
            this.mNoLocationError = string.Format(ZenStrings.NoLocationError, Lexicon.GetConcept("LOCATION"));
            this.mNoSupplierError = string.Format(ZenStrings.NoLocationError, Lexicon.GetConcept("SUPPLIER"));
            this.mNoWarehouseError = string.Format(ZenStrings.NoLocationError, Lexicon.GetConcept("WAREHOUSE"));
            this.mLocation = ZenStrings.Location;
            this.mOk = ZenStrings.Ok;
            this.mAcceptDelivery = ZenStrings.AcceptDelivery;
            this.mLocationNotFound = ZenStrings.LocationNotFound;
            this.mScanOrSearchLocation = ZenStrings.ScanOrSearchLocation;
        }

        /// <summary>
        /// Returns the static locationName, not the combobox selection held in
        /// comboBoxLocationString.
        /// </summary>
        public string GetLocationName()
        {
            return locationName;
        }

        /// <summary>
        /// Only passes the new size to the base view; this page changes no layout when it is
        /// resized.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

        }
    }
}
