/*
 * Shows a searchable list of purchase orders and transfer orders that can be received, and opens a
 * receiving page for the one the user taps. Each time the page appears, it registers for a refresh
 * message and rebuilds the full list from the data access layer and the offline manager. When
 * supplier restriction is on, purchase orders from suppliers the user may not see are left out.
 * Typing in the search bar replaces the bound list with matches, and clearing the text restores
 * the full list. A separate button opens receiving without an order, and the barcode image
 * publishes a camera-permission message.
 */
using CommunityToolkit.Mvvm.Messaging;
using Core;
using Core.Classes;
using Core.Data;
using Core.Elements;
using Core.Helpers;
using Core.Lang;
using Core.Rest;
using Core.Views;
using Core.TelriLia;
using Microsoft.Maui.ApplicationModel;
using iOS = Microsoft.Maui.Controls.PlatformConfiguration.iOS;
using iOSPage = Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific.Page;
using static Core.TelriLia.ZenStrings;

namespace Core
{
    public class ReceivePage : ContentPage
    {
        #region Strings

        string mWithPO;
        string mWithoutPO;
        string mScanOrType;
        string mFailedToScan;
        string mOk;
        string mReceive;
        string mPermissionDenied;
        string mCameraOptional;

        #endregion

        #region Variables

        public static string ScreenMode = "Portrait";

        List<PurchaseOrderHeader> PurchaseOrders;
        List<TransferOrderReceive> TransferOrders;
        /// <summary>
        /// Full, unfiltered list built by ReloadPage; SearchOrders filters from it and restores it
        /// when the search text is empty.
        /// </summary>
        List<Receivable> Receivables;

        Image Barcode;
        ReceiveDataList PurchaseOrdersList;
        public static Grid searchGrid;
        public ZenSearchBar purchaseOrderSearchBar;
        bool searchWidthSet;
        bool searchWidthReset;
        /// <summary>
        /// Set while a selection is being handled, so repeated selection events don't push a second
        /// order page.
        /// </summary>
        bool itemClicked;
        public static EnhancedButton receiveWithoutPOButton;
        /// <summary>
        /// Guards the no-PO button so a second tap can't push another page while the first push is
        /// still being awaited.
        /// </summary>
        bool savePressed = false;
        PermissionStatus camAccess;

        #endregion

        #region Camera Permission

        /// <summary>
        /// Prompts the user only when the camera permission isn't already granted, and returns the
        /// final status, which may still be denied.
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

        #endregion

        #region ScanCommand
        /// <summary>
        /// Each get builds a new command; running it publishes the current camAccess value under
        /// the GetCamPermission key.
        /// </summary>
        public Command MessageScan
        {
            get
            {
                return new Command(async () =>
                    {
                        MessagingCenter.Send(this, "GetCamPermission", camAccess);
                    }
                );
            }
        }


        #endregion

        /// <summary>
        /// Binding context of the list view; assigning its Receivables swaps the rows that are
        /// shown.
        /// </summary>
        ReceivableOrders receivableOrders = new ReceivableOrders();

        ListView itemList;
        public ReceivePage()
        {
            HideSoftInputOnTapped = true;
            var settingstoolbarmenu = new SettingsToolBarMenu();
            settingstoolbarmenu.AddSettingsToolBar(this);

            Title = ZenStrings.Receiving;
            iOSPage.SetUseSafeArea(On<iOS>(), true);

            this.SetAppThemeColor(BackgroundColorProperty,
                            AppColors.PageBackground,
                            AppColors.PageBackgroundDark);

            /***********  LIST VIEW SETUP  ***********/
            itemList = new ListView();
            itemList.BindingContext = receivableOrders;
            itemList.ItemTemplate = new DataTemplate(typeof(ReceiveDataListCell));
            // Binds to receivableOrders.Receivables, so the rows change whenever ReloadPage or
            // SearchOrders assigns a new list.
            itemList.SetBinding(ListView.ItemsSourceProperty, "Receivables");
            itemList.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);
            itemList.ItemSelected += async (sender, e) =>
            {
                ItemClickEvent(sender, e, this);
            };

            // Must run before the search bar and the button are built, because they read the
            // localized strings this fills.
            InitLexicon();

            searchWidthSet = false;
            searchWidthReset = false;
            Barcode = new Image()
            {
                HorizontalOptions = LayoutOptions.Fill,
                Source = "barcodescan.png"
            };

            Barcode.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = MessageScan
            });

            // SearchBar change
            purchaseOrderSearchBar = new Core.Elements.ZenSearchBar(mScanOrType, true);
            purchaseOrderSearchBar.HorizontalOptions = LayoutOptions.Fill;
            purchaseOrderSearchBar.VerticalOptions = LayoutOptions.Start;
            purchaseOrderSearchBar.Entry.TextChanged += SearchOrders;
            searchGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start
            };
            // With barcode scanning enabled, the search bar and the scan image share one row in a
            // 3:1 split (1.5 and 0.5 star).
            if (App.Settings.enablebarcodeapplication == 1)
            {
                searchGrid.AddColumnDefinition(new ColumnDefinition()
                {
                    Width = new GridLength(1.5, GridUnitType.Star)
                });
                searchGrid.AddColumnDefinition(new ColumnDefinition()
                {
                    Width = new GridLength(0.5, GridUnitType.Star)
                });
                searchGrid.Add(purchaseOrderSearchBar, 0, 0);
                searchGrid.Add(Barcode, 1, 0);
            }
            else
            {
                searchGrid.Add(purchaseOrderSearchBar);
            }

            // No PO button
            receiveWithoutPOButton = new EnhancedButton()
            {
                Text = mReceive + " " + mWithoutPO,
                BackgroundColor = AppColors.PickerLabelBackground,
                TextColor = AppColors.ButtonText,
                HorizontalOptions = LayoutOptions.Fill,
            };

            receiveWithoutPOButton.Clicked += async (sender, e) =>
            {
                if (savePressed == false)
                {
                    savePressed = true;

                    await Navigation.PushAsync(new ReceiveWOPOGeneralPage());

                    // Reset only after the push completes, so taps made during navigation are
                    // ignored.
                    savePressed = false;
                }
            };

            /***********        PAGE SETUP         ***********/
            // Page Grid

            Grid grid = new Grid
            {
                RowDefinitions = new RowDefinitionCollection()
                {
                    new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute)},
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star)},
                    new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute)}
                },
                Padding = 10,
                RowSpacing = 10
            };
            // Rows are a 50-unit search bar, the list filling the remaining height, and a 50-unit
            // button.
            grid.Add(purchaseOrderSearchBar, 0, 0);
            grid.Add(itemList, 0, 1);
            grid.Add(receiveWithoutPOButton, 0, 2);
            grid.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);

            Content = grid;
        }

        /// <summary>
        /// Opens a ReceivePOPage for the selected receivable unless one is already on the
        /// navigation stack; itemClicked drops further selection events until the push finishes or
        /// fails.
        /// </summary>
        public void ItemClickEvent(object sender, SelectedItemChangedEventArgs e, ContentPage page = null)
        {
            if (e.SelectedItem != null && !itemClicked)
            {
                itemClicked = true;
                if (page.Navigation.NavigationStack.OfType<ReceivePOPage>().ToList().Count <= 0)
                {
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        try
                        {
                            Receivable item = (Receivable)e.SelectedItem;
                            // Clearing the selection raises ItemSelected again with a null item,
                            // which the null check above ignores; it also lets the same row be
                            // chosen again later.
                            itemList.SelectedItem = null;

                            await page.Navigation.PushAsync(new ReceivePOPage(item));
                            itemClicked = false;
                        }
                        catch (Exception)
                        {
                            // Reset on failure too; otherwise every later selection would be
                            // ignored.
                            itemClicked = false;
                        }
                    });
                }
                else
                {
                    itemClicked = false;
                }
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Removes both subscriptions so a hidden page doesn't react to messages; OnAppearing
            // registers them again.
            MessagingCenter.Unsubscribe<ReceivePage, PermissionStatus>(this, "GetCamPermission");
            WeakReferenceMessenger.Default.Unregister<MessageHelper<SimpleMessage>>(this);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Registered on each appearance and removed on disappearing, so only a visible page
            // reloads on RefreshReceivePage.
            WeakReferenceMessenger.Default.Register<MessageHelper<SimpleMessage>>(this, (r, m) =>
            {
                if (m.Value.Message == "RefreshReceivePage")
                {
                    ReloadPage();
                }
            });
            ReloadPage();
        }

        /// <summary>
        /// Builds the list in this order: purchase orders for the user's warehouse, then transfer
        /// order receives, then publishes it to the binding. For example, with restriction on and
        /// allowed supplier ids {3}, orders from suppliers 3, 5 and 3 give two rows.
        /// </summary>
        public void ReloadPage()
        {
            Receivables = new();
            PurchaseOrders = PurchaseOrderDataAccess.GetPurchaseOrderHeadersForWarehouse(App.LoggedInUser.whid);

            for (int i = 0; i < PurchaseOrders.Count; i++)
            {
                var restrictedSuppliers = UserDataAccess.GetUserRestrictSupplierIds(App.LoggedInUser.userid);
                if (App.LoggedInUser.restrictsuppliers && !restrictedSuppliers.Contains(PurchaseOrders[i].pohsupplierid))
                {
                    continue;
                }
                Receivables.Add(new Receivable(PurchaseOrders[i]));
            }

            TransferOrders = OfflineManager.GetTransferOrderReceives();

            for (int i = 0; i < TransferOrders.Count; i++)
            {
                Receivables.Add(new Receivable(TransferOrders[i]));
            }
            // A new list is assigned so the binding sees a property change; any search filter
            // still in the bar is not reapplied until the text changes.
            receivableOrders.Receivables = Receivables;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
        }

        /// <summary>
        /// Matches a case-insensitive substring of AltId or of the numeric Id's text; for example,
        /// "12" matches Id 1203 and the AltId "PO-12A". Empty or whitespace-only text restores the
        /// full list.
        /// </summary>
        void SearchOrders(object sender, EventArgs args)
        {
            ZenSearchEntry bar = (ZenSearchEntry)sender;
            if (string.IsNullOrWhiteSpace(bar.Text))
            {
                receivableOrders.Receivables = Receivables;
                return;
            }

            List<Receivable> results = Receivables.FindAll(r => r.AltId.Contains(bar.Text, StringComparison.CurrentCultureIgnoreCase) ||
            r.Id.ToString().Contains(bar.Text, StringComparison.CurrentCultureIgnoreCase));
            receivableOrders.Receivables = results;
        }

        /// <summary>
        /// Copies the localized strings into fields; the with and without texts insert the
        /// lexicon's purchase-order term into their format strings.
        /// </summary>
        void InitLexicon()
        {
            string purchaseOrders = Lexicon.GetConcept("PURCHASEORDER", true, true);
            mReceive = Receive;
            mWithPO = string.Format(WithPO, purchaseOrders);
            mWithoutPO = string.Format(WithoutPO, purchaseOrders);
            mScanOrType = OrderNumber;
            mOk = Ok;
            mFailedToScan = FailedToScan;
            mPermissionDenied = PermissionDenied;
            mCameraOptional = CameraOptional;
        }
    }
}
