/*
 * Builds the app's home screen as a flyout page: a detail area with four tiles that show
 * warehouse, expected deliveries, cycle count and ready-order figures, and a side menu listing the
 * pages the user's roles allow. The constructor loads the localized strings first, then builds
 * each tile, starts its count loads and wires its tap-to-refresh handler. It then registers for
 * warehouse-change messages, builds the role-filtered menu and assigns Flyout and Detail. Menu
 * taps either log the user out or push the chosen page, and the admin toolbar item is guarded by
 * the menupressed flag, which OnDisappearing resets.
 */
using CommunityToolkit.Mvvm.Messaging;
using Core.Data;
using Core.Elements;
using Core.Helpers;
using Core.Lang;
using Core.Rest;
using Core.Views.Elements;
using Core.TelriLia;
using Microsoft.Maui.Layouts;

namespace Core
{
    public class HomePage : FlyoutPage
    {
        string mZenventory;

        string mExpectedDeliveries;

        string mAvailableCycleCounts;

        string mOrdersReadyToPick;

        string mSideMenu;

        string mCycleCountSection;

        string mAreYouSureHeader;

        string mLogoutBody;

        string mYes;

        string mNo;

        /// <summary>
        /// Set by the first admin toolbar tap so that later taps are ignored; only OnDisappearing
        /// clears it, so the button works again once this page is off screen.
        /// </summary>
        bool menupressed;

        public Label cycleCountValue;
        public Label ordersReadyValue;

        /// <summary>
        /// Static, so these labels are shared across HomePage instances and each new HomePage
        /// replaces them; the warehouse-change handler below writes to them through these fields.
        /// </summary>
        public static Label deliveriesValue;
        public static Label warehouseName, warehouseInitials;
        public static Label warehouseSubHeader;

        /// <summary>
        /// Static wrappers that pair a value label with the count task feeding it; the constructor
        /// creates them and both the tile taps and the warehouse-change handler reload them.
        /// </summary>
        public static LabelLoadable cycleCountLabel;
        public static LabelLoadable ordersReadyLabel;

        ScrollView scroll;

        Data.Warehouse userWarehouse;

        Image menuButton;

        public HomePage()
        {
            //On homepage load initialize all strings, set title, build the tiles and the side menu.
            this.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);
            IPhoneManager.SetSafeZoneArea(this);
            // Must run before Title and the tile captions are set, because every m-prefixed string
            // field is null until InitLexicon fills it.
            InitLexicon();

            Title = mZenventory;

            // Every admin tap passes typeof(AdminPage), but OnAdminPop ignores the parameter and
            // always pushes a new AdminPage.
            Command<Type> onAdminPop = new Command<Type>(OnAdminPop);

            ToolbarItem adminButton = new ToolbarItem()
            {
                ClassId = "admin",
                IconImageSource = "AdminWhite.png",
                Command = onAdminPop,
                CommandParameter = typeof(AdminPage),
                Text = "admin"
            };

            this.ToolbarItems.Add(adminButton);

            menuButton = new Image()
            {
                ClassId = mSideMenu,
                Source = "SideMenuGrabber.png",
            };

            TapGestureRecognizer menuButtonTap = new TapGestureRecognizer();

            menuButtonTap.Tapped += menuButton_Tapped;

            menuButton.GestureRecognizers.Add(menuButtonTap);

            //Initialize the main content to this page
            Grid tileGrid = new Grid
            {
                RowSpacing = 3,
                ColumnSpacing = 3,
                BackgroundColor = AppColors.HomePageBackground,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                RowDefinitions = new RowDefinitionCollection()
                {
                    new RowDefinition{Height = new GridLength(1,GridUnitType.Star)},
                    new RowDefinition{Height = new GridLength(1,GridUnitType.Star)},
                },
                ColumnDefinitions = new ColumnDefinitionCollection()
                {
                    new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star)},
                    new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star)}
                },
            };

            warehouseName = new Label { Text = "", FontSize = 14, HorizontalOptions = LayoutOptions.Center, TextColor = AppColors.HomeTileText };
            warehouseInitials = new Label { Text = "", FontSize = 30, HorizontalOptions = LayoutOptions.Center, TextColor = AppColors.HomeTileText };

            StackLayout warehouseTile = new StackLayout()
            {
                Padding = new Thickness(0, 5, 0, 0),
                BackgroundColor = AppColors.HomeTileBackgroundOne,
                Children =
                {
                    new StackLayout()
                    {
                        VerticalOptions = LayoutOptions.Center,
                        BackgroundColor = AppColors.HomeTileBackgroundOne,
                        Children =
                        {
                            new Image { Source = "WarehouseIcon.png", HeightRequest = 100 },
                            warehouseName,
                            warehouseInitials,
                        }
                    }
                }
            };

            deliveriesValue = new Label { Text = "", FontSize = 30, HorizontalOptions = LayoutOptions.Center, TextColor = AppColors.HomeTileText };

            TapGestureRecognizer deliveriesTap = new TapGestureRecognizer();
            // Deliveries are read synchronously from local purchase-order data, so a tap simply
            // overwrites the label text with a fresh count.
            deliveriesTap.Tapped += (view, arg) =>
            {
                deliveriesValue.Text = PurchaseOrderDataAccess.GetReceivableCounts();
            };

            VerticalStackLayout deliveriesContent = new VerticalStackLayout()
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                BackgroundColor = AppColors.HomeTileBackgroundTwo,
                Children =
                {
                    new Image { Source = "DeliveriesIcon.png", HeightRequest = 100 },
                    new Label { Text = mExpectedDeliveries, FontSize = 14, HorizontalOptions = LayoutOptions.Center, TextColor = AppColors.HomeTileText },
                    deliveriesValue,
                }
            };

            VerticalStackLayout deliveriesTile = new VerticalStackLayout()
            {
                Padding = new Thickness(0, 5, 0, 0),
                BackgroundColor = AppColors.HomeTileBackgroundTwo,
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill,
                Children =
                {
                    deliveriesContent
                }
            };
            // The same recognizer is attached to both the outer tile and its inner content so a
            // tap anywhere on the tile refreshes the count.
            deliveriesTile.GestureRecognizers.Add(deliveriesTap);
            deliveriesContent.GestureRecognizers.Add(deliveriesTap);

            cycleCountValue = new Label { Text = "", FontSize = 30, HorizontalOptions = LayoutOptions.Center, TextColor = AppColors.HomeTileText };

            // Starts the REST request right away; the LabelLoadable is handed the running task,
            // and LoadLabel further down displays its result.
            Task<int> cycleCountTask = RestManager.GetCycleCountsCountAsync();
            cycleCountLabel = new LabelLoadable(cycleCountValue, cycleCountTask);
            TapGestureRecognizer cycleCountTap = new TapGestureRecognizer();
            cycleCountTap.Tapped += (view, args) =>
            {
                // Each tap starts a new request and swaps it into the label, replacing the
                // captured task variable.
                cycleCountTask = RestManager.GetCycleCountsCountAsync();
                cycleCountLabel.ReLoadLabel(cycleCountTask);
            };

            VerticalStackLayout cycleCountContent = new VerticalStackLayout()
            {
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = AppColors.HomeTileBackgroundThree,
                Children =
                {
                    new Image { Source = "CycleCountIcon.png", HeightRequest = 100 },
                    new Label { Text = mAvailableCycleCounts, FontSize = 14, HorizontalOptions = LayoutOptions.Center, TextColor = AppColors.HomeTileText },
                    cycleCountLabel,
                }
            };

            VerticalStackLayout cycleCountTile = new VerticalStackLayout()
            {
                Padding = new Thickness(0, 5, 0, 0),
                BackgroundColor = AppColors.HomeTileBackgroundThree,
                Children =
                {
                    cycleCountContent
                }
            };
            cycleCountTile.GestureRecognizers.Add(cycleCountTap);
            cycleCountContent.GestureRecognizers.Add(cycleCountTap);

            ordersReadyValue = new Label { Text = "0", FontSize = 30, HorizontalOptions = LayoutOptions.Center, TextColor = AppColors.HomeTileText };

            // With enablepartialorders set to 1 the label is fed from PartialOrderManagement's
            // allocated-order count, and the REST task, started with "open", is not the one shown;
            // with any other value the label shows the REST count for "pick".
            Task<int> ordersReadyTask = RestManager.GetOrdersCountAsync(App.Settings.enablepartialorders == 1 ? "open" : "pick");
            ordersReadyLabel = new LabelLoadable(ordersReadyValue, App.Settings.enablepartialorders == 1 ? PartialOrderManagement.GetNumberOfAllocatedOrders() : ordersReadyTask);
            TapGestureRecognizer orderReadyTap = new TapGestureRecognizer();
            orderReadyTap.Tapped += (view, args) =>
            {
                ordersReadyTask = RestManager.GetOrdersCountAsync(App.Settings.enablepartialorders == 1 ? "open" : "pick");
                // The same setting is re-evaluated on every tap, so a change to
                // enablepartialorders takes effect on the next refresh without rebuilding the
                // page.
                ordersReadyLabel.ReLoadLabel(App.Settings.enablepartialorders == 1 ? PartialOrderManagement.GetNumberOfAllocatedOrders() : ordersReadyTask);
            };

            VerticalStackLayout ordersReadyContent = new VerticalStackLayout()
            {
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = AppColors.HomeTileBackgroundFour,
                Children =
                {
                    new Image { Source = "PickingIcon.png", HeightRequest = 100 },
                    new Label { Text = mOrdersReadyToPick, FontSize = 14, HorizontalOptions = LayoutOptions.Center, TextColor = AppColors.HomeTileText },
                    ordersReadyLabel,
                }
            };

            VerticalStackLayout ordersReadyTile = new VerticalStackLayout()
            {
                Padding = new Thickness(0, 5, 0, 0),
                BackgroundColor = AppColors.HomeTileBackgroundFour,
                Children =
                {
                    ordersReadyContent
                }
            };
            ordersReadyTile.GestureRecognizers.Add(orderReadyTap);
            ordersReadyContent.GestureRecognizers.Add(orderReadyTap);

            // If reading receivable counts or the warehouse's purchase-order headers throws, the
            // local inventory tables are created instead; the deliveries label then keeps its
            // empty text until the next tap or warehouse change.
            try
            {
                deliveriesValue.Text = PurchaseOrderDataAccess.GetReceivableCounts();
                PurchaseOrderDataAccess.GetPurchaseOrderHeadersForWarehouse(App.LoggedInUser.whid);
            }
            catch (Exception)
            {
                InventoryDataAccess.CreateTables();
            }
            // Both loads begin only after the purchase-order step above, whichever way that step
            // ended.
            cycleCountLabel.LoadLabel();
            ordersReadyLabel.LoadLabel();

            // After a change of warehouse (SettingsToolBarMenu): its name and counts
            WeakReferenceMessenger.Default.Register<MessageHelper<ComplexMessage<string>>>(this, (r, m) =>
            {
                // The messenger delivers every MessageHelper<ComplexMessage<string>> to this page,
                // so anything other than UpdateWarehouseOnHomePage is dropped here; Data carries
                // the new warehouse name.
                if (m.Value.Message != Message.UpdateWarehouseOnHomePage) return;
                ShowWarehouse(m.Value.Data);
                deliveriesValue.Text = PurchaseOrderDataAccess.GetReceivableCounts();
                cycleCountLabel.ReLoadLabel(RestManager.GetCycleCountsCountAsync());
                // Only "pick" is used for the REST count here, which is the branch that applies
                // when partial orders are off; with partial orders on, the allocated-order count
                // is shown instead.
                ordersReadyLabel.ReLoadLabel(App.Settings.enablepartialorders == 1 ? PartialOrderManagement.GetNumberOfAllocatedOrders() : RestManager.GetOrdersCountAsync("pick"));
            });

            // Lays the tiles out as a 2×2 grid: warehouse top-left, deliveries top-right, cycle
            // counts bottom-left and ready orders bottom-right.
            tileGrid.Add(warehouseTile, 0, 0);
            tileGrid.Add(deliveriesTile, 1, 0);
            tileGrid.Add(cycleCountTile, 0, 1);
            tileGrid.Add(ordersReadyTile, 1, 1);

            Label userNameLabel = new Label { Text = App.LoggedInUser.userloginname, FontSize = 20, FontAttributes = FontAttributes.Bold, TextColor = AppColors.MenuText };

            userWarehouse = null;
            // A whid of zero or less means no warehouse is looked up, so the subheader and
            // warehouse tile stay blank.
            if (App.LoggedInUser.whid > 0)
            {
                userWarehouse = WarehouseDataAccess.GetWarehouse(App.LoggedInUser.whid);
            }

            warehouseSubHeader = new Label { FontSize = 12, FontAttributes = FontAttributes.Bold, TextColor = AppColors.MenuText };
            if (userWarehouse != null && userWarehouse.whname != null)
                ShowWarehouse(userWarehouse.whname);

            // A local function, so the message handler above can call it even though it is
            // declared later; it fills both the flyout subheader and the warehouse tile.
            void ShowWarehouse(string whname)
            {
                warehouseSubHeader.Text = whname;
                warehouseName.Text = whname;
                string initials = "";
                // Builds initials from the first character of each space-separated word, e.g.
                // "North Main Depot" gives "NMD".
                foreach (var word in whname.Split(' '))
                {
                    // Splitting on a double space yields an empty word, and indexing it throws;
                    // the empty catch skips that word so the other initials are still collected.
                    try
                    {
                        initials += word[0];
                    }
                    catch
                    {

                    }
                }
                warehouseInitials.Text = initials;
            }

            var userRoles = UserDataAccess.GetAllUserRoles(App.LoggedInUser.userid);


            // The base menu holds only Settings and Logout; Logout is tagged with
            // typeof(HomePage), so the tap handler must check its name before its page type.
            NavigationMenuItem[] menuItems = new NavigationMenuItem[] {
                    new NavigationMenuItem(ZenStrings.Settings,typeof(AdminPage),"Admin.png"),
                    new NavigationMenuItem(ZenStrings.Logout,typeof(HomePage),"Logout.png")
                };

            // Each granted role prepends its item, so the checks run in reverse of the display
            // order: a user with every role sees Transfer, View Inventory, Cycle Count, Orders,
            // Receiving, Settings, Logout.
            if (UserRoleManager.CheckReceiveRole(userRoles))
                menuItems = InsertAtIndexOfArray(menuItems, new NavigationMenuItem(ZenStrings.Receiving, typeof(ReceivePage), "Receive.png"));
            if (UserRoleManager.CheckPickerRole(userRoles))
                menuItems = InsertAtIndexOfArray(menuItems, new NavigationMenuItem(ZenStrings.Orders, typeof(PickingPage), "Cart.png"));
            if (UserRoleManager.CheckStockTakerRole(userRoles))
                menuItems = InsertAtIndexOfArray(menuItems, new NavigationMenuItem(mCycleCountSection, typeof(CycleCountPage), "Clipboard.png"));
            if (UserRoleManager.CheckViewInventoryRole(userRoles))
                menuItems = InsertAtIndexOfArray(menuItems, new NavigationMenuItem(ZenStrings.ViewInventory, typeof(InventoryList), "Box.png"));
            if (UserRoleManager.CheckTransferRole(userRoles))
                menuItems = InsertAtIndexOfArray(menuItems, new NavigationMenuItem("Request Warehouse Transfer", typeof(TransferOrderRequestPage), "Box.png"));

            ListView listView = new ListView()
            {
                BackgroundColor = AppColors.MenuBackground,
                ItemsSource = menuItems,
                ItemTemplate = new DataTemplate(typeof(MenuItemCell)),
            };

            listView.ItemTapped += async (object sender, ItemTappedEventArgs args) =>
            {
                // The item is taken from SelectedItem and the selection is then reset, so tapping
                // the same row again still raises ItemTapped.
                var item = ((ListView)sender).SelectedItem as NavigationMenuItem;
                ((ListView)sender).SelectedItem = -1;


                // Closes the flyout before any navigation or logout prompt, so the side menu does
                // not stay open over the next page.
                IsPresented = false;

                if (item != null)
                {
                    // Matching by display name has to come before the page-type checks, because
                    // the Logout item's page type is HomePage and would otherwise fall into the
                    // do-nothing branch.
                    if (item.Name == ZenStrings.Logout)
                    {
                        // Offline SSO users are asked to confirm first; declining returns before
                        // any session state is cleared.
                        if (App.SSOEnabled && Connectivity.NetworkAccess != NetworkAccess.Internet)
                        {
                            ZenAlert alert = new ZenAlert(mAreYouSureHeader, mLogoutBody, mYes, mNo, true);
                            await alert.DisplayZenAlert();
                            if (!alert.Result)
                                return;
                        }

                        // Clears the user, the REST session and the stored password so nothing
                        // from this login can be used to reconnect.
                        App.LoggedInUser = null;
                        App.restfulSession = null;
                        App.userPassForReconnectingSession = null;
                        // SSO is switched off before the sign-out call, and any sign-out failure,
                        // including an offline one, is swallowed so logout still reaches the login
                        // screen.
                        if (App.SSOEnabled)
                        {
                            App.SSOEnabled = false;
                            try
                            {
                                await App._auth0Client.LogoutAsync();
                            }
                            catch (OfflineException)
                            {

                            }
                            catch (Exception) { }
                        }
                        // Marshals the switch to the login page onto the UI thread, since this
                        // handler has just resumed from awaited calls.
                        MainThread.BeginInvokeOnMainThread(open_loginScreen);
                    }
                    else if (item.PageType == typeof(HomePage))
                    {
                        //Do nothing
                    }
                    else if (item.PageType == typeof(AdminPage))
                    {
                        await Navigation.PushAsync(new AdminPage());
                    }
                    else if (item.PageType == typeof(CycleCountPage))
                    {
                        await Navigation.PushAsync(new CycleCountPage());
                    }
                    else
                    {
                        // Pages with no dedicated branch (receiving, picking, inventory list,
                        // transfer request) are created through their parameterless constructors.
                        Page page = (Page)Activator.CreateInstance(item.PageType);
                        await Navigation.PushAsync(page);
                    }
                }
            };

            // The flyout pane shows the user name and warehouse subheader above the role-filtered
            // menu list.
            var mainPage = new ContentPage
            {
                Padding = new Thickness(0, 20, 0, 0),
                BackgroundColor = AppColors.MenuBackground,
                Title = mZenventory,
                Opacity = 0.9,
                Content = new StackLayout
                {
                    Spacing = 20,
                    Children =
                        {
                            new StackLayout()
                            {
                                Padding = new Thickness(5,0,0,0),
                                Orientation = StackOrientation.Vertical,
                                HorizontalOptions = LayoutOptions.StartAndExpand,
                                Children =
                                {
                                    userNameLabel,
                                    warehouseSubHeader
                                }
                            },
                            listView,
                        }
                },
            };

            Flyout = mainPage;

            AbsoluteLayout.SetLayoutFlags(menuButton, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(menuButton, new Rect(0, 0.5, 50, 50));
            // The tile grid becomes the scroll view's content, and OnSizeAllocated sizes the
            // scroll view to the page.
            scroll = new ScrollView() { Content = tileGrid };
            menuButton.HorizontalOptions = LayoutOptions.Start;
            menuButton.VerticalOptions = LayoutOptions.Center;
            menuButton.HeightRequest = 200;
            // Both children share the single cell, and menuButton, added last, sits on top of the
            // tiles at the left edge, vertically centered.
            Grid grid = new Grid
            {
                Children =
                    {
                        tileGrid,
                        menuButton
                    }
            };
            Page detailPage = new ContentPage { Title = mZenventory, BackgroundColor = AppColors.NavBarBackground, Content = grid };
            Detail = detailPage;
        }

        /// <summary>
        /// Keeps the scroll view's requested size equal to the page's allocated size each time the
        /// page is laid out.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            scroll.HeightRequest = height;
            scroll.WidthRequest = width;
        }

        /// <summary>
        /// Despite the name, always inserts at index 0: slot 0 gets the new item and every old item
        /// shifts right by one, e.g. [Settings, Logout] plus Receiving gives [Receiving, Settings,
        /// Logout]; it returns a new array and leaves the input unchanged.
        /// </summary>
        NavigationMenuItem[] InsertAtIndexOfArray(NavigationMenuItem[] menuItems, NavigationMenuItem item)
        {
            int size = menuItems.Count();
            int newSize = size + 1;
            NavigationMenuItem[] newMenuItems = new NavigationMenuItem[newSize];
            for (int i = 0; i < newSize; i++)
            {
                // newSize minus size is always 1, so only i == 0 takes the new item.
                if (i < (newSize) - size)
                {
                    newMenuItems[i] = item;
                }
                else
                {
                    newMenuItems[i] = menuItems[i - 1];
                }
            }

            return newMenuItems;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Re-arms the admin toolbar button for when this page is shown again.
            menupressed = false;
        }

        /// <summary>
        /// Fills the m-prefixed fields from the localized string tables and the Lexicon; the cycle
        /// count wording comes from the "CYCLECOUNT" concept.
        /// </summary>
        void InitLexicon()
        {
            mCycleCountSection = Lexicon.GetConcept("CYCLECOUNT");
            mZenventory = ZenStrings.Zenventory;
            mExpectedDeliveries = ZenStrings.ExpectedDeliveries;
            // The AvailableCycleCounts text is a format template whose placeholder receives the
            // localized cycle count term.
            mAvailableCycleCounts = String.Format(ZenStrings.AvailableCycleCounts, Lexicon.GetConcept("CYCLECOUNT"));
            mOrdersReadyToPick = ZenStrings.OrdersReadyToPick;
            mSideMenu = ZenStrings.SideMenu;
            mYes = ZenStrings.Yes;
            mNo = ZenStrings.No;
            mAreYouSureHeader = ZenStrings.AreYouSureHeader;
            mLogoutBody = ZenStrings.LogoutBodySSO;
        }

        /// <summary>
        /// Runs the first time the admin button is tapped, and again only after OnDisappearing
        /// clears menupressed; it requires a logged-in user and pushes on the UI thread.
        /// </summary>
        private async void OnAdminPop(Type pageType)
        {
            if (!menupressed)
            {
                menupressed = true;
                if (App.LoggedInUser != null && !Navigation.NavigationStack.Contains(new AdminPage()))
                {
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        await Navigation.PushAsync(new AdminPage());
                    });
                }
            }
        }

        /// <summary>
        /// Toggles the flyout open or closed from the side-menu grabber image.
        /// </summary>
        void menuButton_Tapped(object view, TappedEventArgs args)
        {
            if (IsPresented)
                IsPresented = false;
            else
                IsPresented = true;
        }

        /// <summary>
        /// Pushes the login page and then removes this page from the stack, so back navigation
        /// cannot return to the signed-out home screen.
        /// </summary>
        async void open_loginScreen()
        {
            try
            {
                // SSO is offered on the login page only when App.subdomainSSOEnabled is set.
                await Navigation.PushAsync(new LoginPage() { SSOAvailable = App.subdomainSSOEnabled });
                Navigation.RemovePage(this);
            }
            catch (NotSupportedException)
            {
                //Do nothing
            }
            catch (OfflineException offlineEx)
            {
                // When the push fails with OfflineException, the login page is pushed again with
                // SSO turned off and this page is still removed.
                await Navigation.PushAsync(new LoginPage() { SSOAvailable = false });
                Navigation.RemovePage(this);
            }
        }
    }
}
