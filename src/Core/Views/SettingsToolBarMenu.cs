using CommunityToolkit.Mvvm.Messaging;
using Core.Data;
using Core.Helpers;
using Core.Lang;
using Core.Rest;
using Core.Views.Elements;
using Core.TelriLia;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Networking;
using System;
using System.Threading.Tasks;

namespace Core.Views
{
    public class SettingsToolBarMenu
    {
        /// <summary>
        /// Set in AddSettingsToolBar from the logged-in user's roles, and decides whether the
        /// Change Warehouse item is added to the toolbar.
        /// </summary>
        bool UserHasChangeWarehouseRole;
        /// <summary>
        /// These labels are filled by InitLexicon. The click handlers compare an item's current
        /// text against them to tell whether the feature is on, so they must be loaded before any
        /// item is built or clicked.
        /// </summary>
        string mEnableOneToOne = null;
        string mEnableBarcodeScanner = null;
        string mSyncDatabase = null;
        string mDisableOneToOne = null;
        string mDisableBarcodeScanner = null;
        public SettingsToolBarMenu()
        {

        }
        /// <summary>
        /// On iOS the page gets a single admin icon that pushes an AdminPage for this page, and the
        /// method returns early without loading the labels. On other platforms it adds, in order,
        /// the one-to-one toggle, Change Warehouse (only with the role) and Quick Sync.
        /// </summary>
        public void AddSettingsToolBar(ContentPage contentPage)
        {
            if (DeviceInfo.Current.Platform == DevicePlatform.iOS)
            {
                var adminItem = new ToolbarItem { ClassId = "admin", IconImageSource = "adminwhite.png" };
                adminItem.Clicked += async (object sender, EventArgs e) =>
                {
                    await contentPage.Navigation.PushAsync(new AdminPage(contentPage));
                };
                contentPage.ToolbarItems.Add(adminItem);
                return;
            }
            // This must run before OneToOneItem, because that item's text comes from the label
            // fields; otherwise it would get null text.
            InitLexicon();
            ToolbarItem oneToOneIteme = OneToOneItem(contentPage);
            contentPage.ToolbarItems.Add(oneToOneIteme);

            // This needs App.LoggedInUser to be set already, since the role lookup uses its
            // userid.
            var roles = UserDataAccess.GetAllUserRoles(App.LoggedInUser.userid);
            UserHasChangeWarehouseRole = UserRoleManager.CheckChangeWarehouse(roles);
            if (UserHasChangeWarehouseRole)
            {
                ToolbarItem changeWarehouseItem = ChangeWarehouse(contentPage);
                contentPage.ToolbarItems.Add(changeWarehouseItem);
            }
            ToolbarItem syncItem = SyncItem(contentPage);
            contentPage.ToolbarItems.Add(syncItem);


        }

        /// <summary>
        /// Builds an overflow (secondary) item with a fixed label, and passes the page through to
        /// the click handler so that page can be removed or refreshed later.
        /// </summary>
        private ToolbarItem ChangeWarehouse(ContentPage page = null) 
        {

             ToolbarItem barItem = new ToolbarItem
            {
                Order = ToolbarItemOrder.Secondary,
            };

            barItem.Text = "Change Warehouse";

            barItem.Clicked += (sender, e) => Warehouse_Clicked(sender, e, page);
            return barItem;
        }

        private async void Warehouse_Clicked(object sender, EventArgs e, ContentPage page = null)
        {
            // Switching warehouse needs Internet access. Without it the user is alerted (only if a
            // page was given) and nothing changes.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                if (page != null) await page.DisplayAlert("No Connection", "Please change warehouse when you have a network connection", "Ok");
                return;
            }

            var warehouses = WarehouseDataAccess.GetWarehouses();
            int counter = 0;
            string[] warehouseItems = new string[warehouses.Count];
            foreach (var wh in warehouses)
            {
                warehouseItems[counter++] = wh.whname;
            }




            // The combo box sits inside the alert with an absolute height of 200. Its entry is
            // unfocused when the alert disappears.
            WarehouseComboBox wcb = new WarehouseComboBox(false);
            ZenAlert alert = new ZenAlert("Change Warehouse", "Select a warehouse to switch to.", "Ok");
            alert.AddView(wcb, 200, Microsoft.Maui.GridUnitType.Absolute);
            alert.Disappearing += (m, n) => 
            {
                wcb.UnfocusEntry();
            };
            await alert.DisplayZenAlert();

            // Nothing happens unless the user pressed Ok and a warehouse with a positive id was
            // chosen.
            if (alert.Result && wcb.SelectedWhid > 0)
            {
                // The previous id is kept so it can be restored if the server call fails.
                int oldWhid = App.LoggedInUser.whid;
                try
                {
                    // The local whid is changed before the server call. An OfflineException leaves
                    // the new id in place and the switch continues. Any other exception restores
                    // oldWhid, shows an error and stops before any refresh or message is sent.
                    App.LoggedInUser.whid = wcb.SelectedWhid;
                    await RestManager.ChangeWarehouse(App.LoggedInUser.userid, wcb.SelectedWhid);
                }
                catch (OfflineException){}
                catch (Exception)
                {
                    
                    App.LoggedInUser.whid = oldWhid;
                    await new ZenAlert("", "Could not change warehouse", "OK").DisplayZenAlert();
                    return;

                }
                
                // Runs after whid is updated, so it works with the newly chosen warehouse.
                WarehouseDataAccess.setWarehouse();
                // Order and receiving pages are removed from the navigation stack only when the id
                // really changed. Re-selecting the current warehouse leaves the page open.
                // Matching is by exact type, so subclasses do not match.
                if (page.GetType() == typeof(PickCOPage) || page.GetType() == typeof(PickTOPage) ||
                    page.GetType() == typeof(ReceivePOPage) || page.GetType() == typeof(ReceiveWOPOGeneralPage))
                {
                    if (App.LoggedInUser.whid != oldWhid)
                    {
                        
                        page.Navigation.RemovePage(page);

                    }
                }
                // Listeners are told the warehouse changed. The home page name is only updated if
                // the new warehouse is found locally and has a name.
                WeakReferenceMessenger.Default.Send(new SimpleMessage("WarehouseChanged"));

                Data.Warehouse wh = null;
                if (App.LoggedInUser.whid > 0)
                {
                    wh = WarehouseDataAccess.GetWarehouse(App.LoggedInUser.whid);
                }
                if (wh != null && wh.whname != null)
                {
                    WeakReferenceMessenger.Default.Send(new MessageHelper<ComplexMessage<string>>(new ComplexMessage<string>("UpdateWarehouseOnHomePage", wh.whname)));
                }
                RefreshCurrentPage(page);
            }
        }

        /// <summary>
        /// The label shows the action the user can take next. For example, if
        /// enableonetoonescanning is 1 the item reads as the disable label, and any other value
        /// shows the enable label.
        /// </summary>
        private ToolbarItem OneToOneItem(ContentPage page = null)
        {

            ToolbarItem barItem = new ToolbarItem();
            if (App.Settings.enableonetoonescanning == 1)
            {
                barItem.Text = mDisableOneToOne;

            }
            else
            {
                barItem.Text = mEnableOneToOne;
            }
            barItem.Order = ToolbarItemOrder.Secondary;
            barItem.Clicked += (sender, e) => OneToOne_Clicked(sender, e, page);
            return barItem;
        }

        /// <summary>
        /// Works like OneToOneItem, but for enablebarcodeapplication, with BarcodeScanning_Clicked
        /// as its handler.
        /// </summary>
        private ToolbarItem BarcodeItem()
        {
            ToolbarItem barItem = new ToolbarItem();
            if (App.Settings.enablebarcodeapplication == 1)
            {
                barItem.Text = mDisableBarcodeScanner;
            }
            else
            {
                barItem.Text = mEnableBarcodeScanner;
            }
            barItem.Order = ToolbarItemOrder.Secondary;
            barItem.Clicked += BarcodeScanning_Clicked;

            return barItem;
        }

        private ToolbarItem SyncItem(ContentPage page = null)
        {
            ToolbarItem barItem = new ToolbarItem();
            barItem.Text = ZenStrings.QuickSync;
            barItem.Order = ToolbarItemOrder.Secondary;
            barItem.Clicked += (sender, e) => SyncSetting_Clicked(sender, e, page);

            return barItem;
        }

        /// <summary>
        /// The current state is read from the item's text, not from App.Settings. The handler flips
        /// the setting, saves it and swaps the label.
        /// </summary>
        private void OneToOne_Clicked(object sender, EventArgs e, ContentPage page = null)
        {
            ToolbarItem TBI = (ToolbarItem)sender;
            ContentView cv = new ContentView();
            AbsoluteLayout parent = new AbsoluteLayout
            {
                BackgroundColor = AppColors.MenuBackground,
                Opacity = 0.9
            };
            AbsoluteLayout.SetLayoutBounds(parent, new Rect(50, 50, 100, 100));
            cv.Content = parent;

            // The text equals the disable label, so the feature is on. Turning it off stores 0 and
            // returns; no refocus is needed.
            if (TBI.Text == mDisableOneToOne)
            {
                App.Settings.enableonetoonescanning = Convert.ToByte(0);
                DeviceSettingsDataAccess.UpdateSettings(App.Settings);
                TBI.Text = mEnableOneToOne;
                return;
            }
            App.Settings.enableonetoonescanning = Convert.ToByte(1);
            DeviceSettingsDataAccess.UpdateSettings(App.Settings);
            TBI.Text = mDisableOneToOne;
            // Only when enabling, the matching page's static search bar is unfocused and then
            // focused again after 150 ms on the main thread. Other page types get no refocus.
            if (typeof(ReceivePOPage) == page.GetType())
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    ReceivePOPage.itemSearchBar.SearchBar.Unfocus();
                    await Task.Delay(150);
                    ReceivePOPage.itemSearchBar.SearchBar.Focus();
                });
            }
            else if (typeof(ReceiveWithoutPOItemsPage) == page.GetType())
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    ReceiveWithoutPOItemsPage.itemSearchBar.SearchBar.Unfocus();
                    await Task.Delay(150);
                    ReceiveWithoutPOItemsPage.itemSearchBar.SearchBar.Focus();
                });
            }
            else if (typeof(PickCOPage) == page.GetType())
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    PickCOPage.orderSearchBar.SearchBar.Unfocus();
                    await Task.Delay(150);

                    PickCOPage.orderSearchBar.SearchBar.Focus();
                });
            }
            else if (typeof(PickTOPage) == page.GetType())
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    
                    PickTOPage.orderSearchBar.SearchBar.Unfocus();
                    await Task.Delay(150);

                    PickTOPage.orderSearchBar.SearchBar.Focus();
                });
            }
        }

        /// <summary>
        /// Toggles barcode scanning the same way as the one-to-one toggle: it reads the state from
        /// the label, stores 0 or 1, saves and swaps the text.
        /// </summary>
        private void BarcodeScanning_Clicked(object sender, EventArgs e)
        {
            ToolbarItem TBI = (ToolbarItem)sender;
            if (TBI.Text == mDisableBarcodeScanner)
            {
                App.Settings.enablebarcodeapplication = Convert.ToByte(0);
                DeviceSettingsDataAccess.UpdateSettings(App.Settings);
                TBI.Text = mEnableBarcodeScanner;
                return;
            }
            App.Settings.enablebarcodeapplication = Convert.ToByte(1);
            DeviceSettingsDataAccess.UpdateSettings(App.Settings);
            TBI.Text = mDisableBarcodeScanner;
        }

        /// <summary>
        /// Queued on the main thread. Each refresh has its own try block, so one failing refresh
        /// does not stop the rest, and all exceptions are silently ignored.
        /// </summary>
        private void RefreshCurrentPage(ContentPage page = null)
        {
            MainThread.BeginInvokeOnMainThread(async () => 
            {
                try
                {
                    // The inventory and cycle count lists are reloaded through static members
                    // whatever page is passed, including null.
                    InventoryList.InventoryListView.ReloadDataList();
                }
                catch (Exception) { }
                try
                {
                    CycleCountPage.CycleCountList.LoadDataList();
                }
                catch (Exception) { }
                try
                {
                    if (page != null)
                    {
                        // The pick and receive pages are refreshed by message, not by a direct
                        // call, and only when the exact page type matches.
                        if (typeof(PickingPage) == page.GetType())
                        {
                            WeakReferenceMessenger.Default.Send(new MessageHelper<SimpleMessage>(new SimpleMessage("RefreshPickPage")));
                        }
                        

                    }

                }
                catch (Exception) { }
                try
                {
                    if (page != null)
                    {
                        if (typeof(ReceivePage) == page.GetType())
                        {
                            WeakReferenceMessenger.Default.Send(new MessageHelper<SimpleMessage>(new SimpleMessage("RefreshReceivePage")));
                        }
                       

                    }
                }
                catch (Exception) { }
                try
                {
                    
                    if (page != null)
                    {
                        if (typeof(TransferOrderRequestPage) == page.GetType())
                        {
                            // This is the only refresh that is awaited directly on the page
                            // instance, which is why it needs the cast.
                            await ((TransferOrderRequestPage)page).ReloadList();
                        }
                    }

                }
                catch (Exception)
                {}
            }
            ); 
        }

        /// <summary>
        /// Needs Internet, like the warehouse switch. The sync runs on a thread-pool task, and any
        /// exception is swallowed, so a failed sync gives the user no feedback.
        /// </summary>
        private async void SyncSetting_Clicked(object sender, EventArgs e, ContentPage page = null)
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                if (page != null) await page.DisplayAlert("No Connection", "Please sync when you have a network connection", "Ok");
                return;
               
            }
            await Task.Run(async () =>
            {
                try
                {
                    // The steps run in sequence: inventory data is processed, offline tables are
                    // saved, then the database list is fetched and downloaded. An exception in any
                    // step skips everything after it, including the lastsync update.
                    await SyncManager.ProcessInventoryData(false).ConfigureAwait(false);
                    await OfflineManager.SaveOfflineTableData(false).ConfigureAwait(false);
                    await SyncManager.DownloadDatabases(await SyncManager.GetZenDatabasesAsync(false), false);
                    // When this returns true, the method returns without recording a sync time or
                    // refreshing the page.
                    var logout = await SyncManager.CheckValidWarehouse();
                    if (logout)
                    {

                        return;
                    }
                    {
                        // The time of the last successful sync is stored in UTC, the lexicon is
                        // rebuilt, and the settings are saved before the page is refreshed.
                        App.Settings.lastsync = DateTime.UtcNow;
                        Lexicon.Build();
                        DeviceSettingsDataAccess.UpdateSettings(App.Settings);
                        RefreshCurrentPage(page);
                    }
                }
                catch (Exception)
                {

                }

            }
            ).ConfigureAwait(false);
        }

        /// <summary>
        /// Copies the current localized strings into the label fields. It runs on each non-iOS
        /// AddSettingsToolBar call, so the labels reflect the strings as they were at that moment.
        /// </summary>
        private void InitLexicon()
        {
            mEnableBarcodeScanner = ZenStrings.EnableBarcodeScanner;
            mEnableOneToOne = ZenStrings.EnableOneToOneScanning;
            mSyncDatabase = ZenStrings.SyncDatabase;
            mDisableBarcodeScanner = ZenStrings.DisableBarcodeScanner;
            mDisableOneToOne = ZenStrings.DisableOneToOneScanning;
        }
    }
}
