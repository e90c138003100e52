/*
 * Builds the settings screen in code. It has toggles stored in App.Settings, a full-sync button
 * with per-stage progress labels, an optional warehouse picker and a support-email button. The
 * constructor reads the user's roles to decide which controls appear. Sync progress arrives
 * through SyncMessager messages that OnAppearing subscribes to and OnDisappearing removes, so the
 * labels only update while the page is shown. An upload-done message starts Download, which pulls
 * the databases and then saves offline table data. Every toggle writes its value back through
 * DeviceSettingsDataAccess.UpdateSettings as soon as it changes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Core.Rest;
using Core.Data;
using Warehouse = Core.Data.Warehouse;
using Core.Views;
using Core.Classes;
using Core.Views.Elements;
using Core.TelriLia;

namespace Core;

public class AdminPage : ContentPage
{
    private Elements.EnhancedButton? SyncButton;
    private Elements.EnhancedButton? changeWarehouseBtn;
    private Elements.EnhancedButton? emailSupportButton;
    /// <summary>
    /// Process, Ref, core, Inv and All are the five progress labels for a full sync. StartSync
    /// resets them, and the message handlers in OnAppearing set them to done or failed.
    /// </summary>
    private Label Process;
    private Label Ref;
    private Label core;
    private Label Inv;
    private Label All;
    private Label VersionNumber;
    private Label? enableBarcodeLabel;
    private Label? enableOneToOneLabel;
    private Label? enablePartialOrdersLabel;
    private Label? enableDarkModeLabel;
    private Switch enableBarcode;
    private Switch enableOneToOne;
    private Switch enablePartialOrders;
    private Switch enableDarkMode;
    /// <summary>
    /// The m-prefixed strings are read once from ZenStrings in the constructor. Later handlers,
    /// such as the reference-failure alert, reuse them.
    /// </summary>
    string mEnableBarcodeScanner;
    string mAdmin;
    string mOk;
    string mError;
    string mSettings;
    string mEnableOneToOneScanning;
    string mEnablePartialOrders;
    string mEnableDarkMode;
    string mThemeModeMessage;
    string mDarkModeEnabled;
    string mLightModeEnabled;

    public AdminPage(ContentPage? page = null)
    {
        mEnableBarcodeScanner = ZenStrings.EnableBarcodeScanner;
        mEnableOneToOneScanning = ZenStrings.EnableOneToOneScanning;
        mAdmin = ZenStrings.Admin;
        mSettings = ZenStrings.Settings;
        mOk = ZenStrings.Ok;
        mError = ZenStrings.Error;
        mEnablePartialOrders = ZenStrings.EnablePartialOrders;
        mEnableDarkMode = ZenStrings.EnableDarkMode;
        mThemeModeMessage = ZenStrings.ThemeModeEnabledMessage;
        mDarkModeEnabled = ZenStrings.DarkModeEnabledTitle;
        mLightModeEnabled = ZenStrings.LightModeEnabledTitle;

        Title = mSettings;
        // Only a user whose roles pass CheckChangeWarehouse gets the warehouse button. The button
        // also needs an iOS device, so on any other platform it stays hidden and disabled even
        // with the role.
        bool tempEnabled = UserRoleManager.CheckChangeWarehouse(UserDataAccess.GetAllUserRoles(App.LoggedInUser.userid));
        changeWarehouseBtn = new Elements.EnhancedButton
        {
            Text = "Change Warehouse",
            BackgroundColor = AppColors.SaveButtonBackground,
            TextColor = AppColors.SaveButtonText
        };
        // The page passed to the constructor is captured here. Warehouse_Clicked may later remove
        // it from the navigation stack once the warehouse changes.
        changeWarehouseBtn.Clicked += (sender, e) => Warehouse_Clicked(page);
        changeWarehouseBtn.HorizontalOptions = LayoutOptions.Center;
        changeWarehouseBtn.IsEnabled = tempEnabled && DeviceInfo.Current.Platform.Equals(DevicePlatform.iOS);
        changeWarehouseBtn.IsVisible = tempEnabled && DeviceInfo.Current.Platform.Equals(DevicePlatform.iOS);

        //Partial Orders
        enablePartialOrdersLabel = new Label { Text = mEnablePartialOrders }; ;
        enablePartialOrders = new Switch();

        SyncButton = new Elements.EnhancedButton
        {
            Text = ZenStrings.FullSync,
            BackgroundColor = AppColors.SaveButtonBackground,
            TextColor = AppColors.SaveButtonText
        };
        SyncButton.Clicked += StartSync;
        SyncButton.HorizontalOptions = LayoutOptions.Center;

        emailSupportButton = new Elements.EnhancedButton
        {
            Text = $"Send Support Request",
            BackgroundColor = AppColors.SaveButtonBackground,
            TextColor = AppColors.SaveButtonText
        };
        emailSupportButton.BindingContext = App.Settings;
        // The button is shown while App.Settings.newerrordata is true, which means there is an
        // unsent error log to report.
        emailSupportButton.SetBinding(IsVisibleProperty, "newerrordata");
        emailSupportButton.Clicked += async (sender, e) =>
        {
            // Nothing happens when the device cannot compose email. Nothing happens either when no
            // error log exists, because the compose call sits inside that check.
            if (Microsoft.Maui.ApplicationModel.Communication.Email.Default.IsComposeSupported)
            {
                string subject = $"Mobile Error Log For CompanyId {App.Settings.lastcompanyid} and UserId {App.LoggedInUser.userid}";
                string body = $"Current active warehouseId = {App.LoggedInUser.whid}";
                string[] recipients = new[] { "support@warehouse-app.example" };

                var message = new Microsoft.Maui.ApplicationModel.Communication.EmailMessage
                {
                    Subject = subject,
                    Body = body,
                    BodyFormat = Microsoft.Maui.ApplicationModel.Communication.EmailBodyFormat.PlainText,
                    To = new List<string>(recipients)
                };
                if (App.ErrorLogExists())
                {
                    var filePath = App.GetErrorLogPath();
                    message.Attachments.Add(new Microsoft.Maui.ApplicationModel.Communication.EmailAttachment(filePath));
                    try
                    {
                        await Microsoft.Maui.ApplicationModel.Communication.Email.Default.ComposeAsync(message);
                        // The flag is cleared and saved only after ComposeAsync returns without
                        // throwing. If either catch runs, newerrordata stays true and the user can
                        // try again.
                        App.Settings.newerrordata = false;
                        DeviceSettingsDataAccess.UpdateSettings(App.Settings);
                    }
                    catch (OfflineException)
                    {
                        //offline, the error flag stays set
                    }
                    catch (Exception)
                    {
                        //do nothing, if the email fails then the error flag stays set
                    }
                }
            }
        };

        // Create the horizontal layout with a switch and a label
        enableBarcodeLabel = new Label { Text = mEnableBarcodeScanner }; ;
        // This switch is created as a local variable. The toggle handler and the layout both use
        // this local instance.
        Switch enableBarcode = new Switch();
        // Convert.ToBoolean turns the stored byte into the switch state, with 0 as off and any
        // non-zero value as on. The Toggled handler stores it back as 1 or 0 and saves at once.
        enableBarcode.IsToggled = Convert.ToBoolean(App.Settings.enablebarcodeapplication);
        enableBarcode.Toggled += (sender, e) =>
        {
            if (enableBarcode.IsToggled)
            {
                App.Settings.enablebarcodeapplication = Convert.ToByte(1);
            }
            else
            {
                App.Settings.enablebarcodeapplication = Convert.ToByte(0);
            }
            DeviceSettingsDataAccess.UpdateSettings(App.Settings);
        };

        enableOneToOneLabel = new Label { Text = mEnableOneToOneScanning }; ;
        enableOneToOne = new Switch();
        // Same pattern as the barcode toggle, but for enableonetoonescanning. The initial state
        // comes from the stored byte, and each change is saved immediately.
        enableOneToOne.IsToggled = Convert.ToBoolean(App.Settings.enableonetoonescanning);
        enableOneToOne.Toggled += (sender, e) =>
        {
            if (enableOneToOne.IsToggled)
            {
                App.Settings.enableonetoonescanning = Convert.ToByte(1);
            }
            else
            {
                App.Settings.enableonetoonescanning = Convert.ToByte(0);
            }
            DeviceSettingsDataAccess.UpdateSettings(App.Settings);
        };

        // Show the Partial Orders toggle only for picker roles
        bool shouldShowPartialOrders = UserRoleManager.CheckPickerRole(UserDataAccess.GetAllUserRoles(App.LoggedInUser.userid));
        // The Toggled handler is attached only for picker roles. For any other role the switch
        // keeps its default state, is hidden, and nothing can change enablepartialorders from this
        // page.
        if (shouldShowPartialOrders)
        {
            enablePartialOrdersLabel.IsVisible = true;
            enablePartialOrders.IsVisible = true;
            enablePartialOrders.IsToggled = Convert.ToBoolean(App.Settings.enablepartialorders);
            enablePartialOrders.Toggled += async (sender, e) =>
            {
                if (enablePartialOrders.IsToggled)
                {
                    App.Settings.enablepartialorders = Convert.ToByte(1);
                }
                else
                {
                    App.Settings.enablepartialorders = Convert.ToByte(0);
                }
                try
                {
                    // After the partial-orders flag changes, offline table data is saved with
                    // true. Any exception is swallowed so the next line still runs.
                    await OfflineManager.SaveOfflineTableData(true);
                }
                catch (OfflineException)
                {
                    //offline, nothing to do
                }
                catch (Exception)
                {
                    //do nothing, if the save fails, then we didn't save the offline file
                }
                // The setting is saved even when the offline save above failed or ran offline.
                DeviceSettingsDataAccess.UpdateSettings(App.Settings);
            };
        }
        else
        {
            enablePartialOrdersLabel.IsVisible = false;
            enablePartialOrders.IsVisible = false;
        }

        Process = new Label();
        Ref = new Label();
        core = new Label();
        Inv = new Label();
        All = new Label();
        // The five progress labels start empty, so nothing is shown until StartSync fills them in.
        VersionNumber = new Label { Text = "v" + App.VersionNumber };

        // The page background and label text colours switch with the light or dark app theme.
        // Black is used for text in light mode.
        IPhoneManager.SetSafeZoneArea(this);
        this.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);
        enableBarcodeLabel.SetAppThemeColor(Label.TextColorProperty, Colors.Black, AppColors.ListHeaderTextDark);
        enableOneToOneLabel.SetAppThemeColor(Label.TextColorProperty, Colors.Black, AppColors.ListHeaderTextDark);
        enablePartialOrdersLabel.SetAppThemeColor(Label.TextColorProperty, Colors.Black, AppColors.ListHeaderTextDark);
        VersionNumber.SetAppThemeColor(Label.TextColorProperty, Colors.Black, AppColors.ListHeaderTextDark);

        var horizontalBarcodeLayout = new VerticalStackLayout
        {
            Padding = new Thickness(5, 5, 5, 5),
            VerticalOptions = LayoutOptions.Start,
            Children =
            {
                new HorizontalStackLayout
                {
                   VerticalOptions = LayoutOptions.Start,
                   Padding = new Thickness(5, 5, 5, 5),
                   Children =
                   {
                       enableBarcode,
                       enableBarcodeLabel
                   }
                },
                new HorizontalStackLayout
                {
                   VerticalOptions = LayoutOptions.Start,
                   Padding = new Thickness(5, 5, 5, 5),
                   Children =
                   {
                       enableOneToOne,
                       enableOneToOneLabel
                   }
                },
                // Show the container for Partial Orders toggle only when allowed
                shouldShowPartialOrders ?
                    new HorizontalStackLayout
                    {
                        VerticalOptions = LayoutOptions.Start,
                        Padding = new Thickness(5, 5, 5, 5),
                        Children =
                        {
                            enablePartialOrders,
                            enablePartialOrdersLabel
                        }
                    }
                    : new HorizontalStackLayout { IsVisible = false, IsEnabled = false },
            }
        };
        
        Content = new VerticalStackLayout
        {
            Padding = new Thickness(5, 5, 5, 5),
            VerticalOptions = LayoutOptions.Start,
            Children=
            {
                horizontalBarcodeLayout,
                SyncButton,
                changeWarehouseBtn,
                VersionNumber,
                Process,
                Ref,
                core,
                Inv,
                All,
                emailSupportButton
            }
        };
    }

    private async void StartSync(object? sender, EventArgs e)
    {
        // A sync needs internet access. Without it the user gets an alert and no labels are
        // changed.
        if (Microsoft.Maui.Networking.Connectivity.NetworkAccess != Microsoft.Maui.Networking.NetworkAccess.Internet)
        {
            await DisplayAlert("No Connection", "Please sync when you have a network connection", "Ok");
            return;
        }

        // Only the upload label is visible at first. The reference, core, inventory and all labels
        // stay hidden until the processinventory1 handler shows them after the upload finishes.
        Process.Text = "Upload Waiting";
        Process.SetAppThemeColor(Label.TextColorProperty, Colors.Black, Colors.White);
        Ref.Text = "Reference Waiting";
        Ref.SetAppThemeColor(Label.TextColorProperty, Colors.Black, Colors.White);
        Ref.IsVisible = false;
        core.Text = "Core Waiting";
        core.SetAppThemeColor(Label.TextColorProperty, Colors.Black, Colors.White);
        core.IsVisible = false;
        Inv.Text = "Inventory Waiting";
        Inv.SetAppThemeColor(Label.TextColorProperty, Colors.Black, Colors.White);
        Inv.IsVisible = false;
        All.Text = "All Waiting";
        All.SetAppThemeColor(Label.TextColorProperty, Colors.Black, Colors.White);
        All.IsVisible = false;

        // This awaits only the inventory upload. The download stages are started later by the
        // processinventory1 message handler, not by this method.
        await ProcessInv();
    }

    private async Task ProcessInv()
    {
        // ConfigureAwait(false) lets the upload continue off the UI thread. Nothing after this
        // await touches a control.
        await SyncManager.ProcessInventoryData(false).ConfigureAwait(false);
    }

    /// <summary>
    /// Download is called from the processinventory1 handler. First it fetches the database list,
    /// then runs the download and warehouse check one after the other on a background thread.
    /// Offline table data is saved only after both finish.
    /// </summary>
    private async Task Download()
    {
        ZenDatabases dbs = null;
        ZenDatabases zd = await SyncManager.GetZenDatabasesAsync(true);
        //download  
        dbs = zd;

        await Task.Run(async () =>
        {
            await SyncManager.DownloadDatabases(dbs, false);
            await SyncManager.CheckValidWarehouse();
        });
        await OfflineManager.SaveOfflineTableData();
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);
        // The sync button gets wider in landscape. For example, width 800 and height 400 gives
        // 200, while width 400 and height 800 gives 175.
        SyncButton.WidthRequest = width > height ? 200 : 175;
    }

    private async void Warehouse_Clicked(ContentPage page)
    {
        List<Warehouse> warehouses = WarehouseDataAccess.GetWarehouses();

        //get list of restricted warehouses for user
        List<int> rwhs = UserDataAccess.GetUserRestrictWarehouseIds(App.LoggedInUser.userid);

        List<string> whs = new List<string>();
        // When restrictwarehouses is false, every warehouse name is offered. When it is true, only
        // warehouses whose whid is in rwhs are offered.
        foreach (Warehouse? warehouse in warehouses)
        {
            if (!App.LoggedInUser.restrictwarehouses || rwhs.Contains(warehouse.whid))
                whs.Add(warehouse.whname);

        }
        // The chosen name is matched against warehouse names below. Cancel, or dismissing the
        // sheet, matches no warehouse, so whid stays unchanged.
        string result = await DisplayActionSheet("Select Warehouse", "cancel", null, whs.ToArray());
        // The old whid is kept so the page removal below only happens when the warehouse really
        // changed.
        int oldWhid = App.LoggedInUser.whid;
        foreach (Warehouse? item in warehouses)
        {
            if (result == item.whname)
            {
                try
                {
                    // The local whid is set only after the server accepts the change. An
                    // OfflineException still switches it locally, while any other failure shows an
                    // alert and keeps the old whid.
                    await RestManager.ChangeWarehouse(App.LoggedInUser.userid, item.whid);
                    App.LoggedInUser.whid = item.whid;
                }
                catch (OfflineException)
                {
                    App.LoggedInUser.whid = item.whid;
                }
                catch (Exception)
                {
                    await new ZenAlert("", "Could not change warehouse", "OK").DisplayZenAlert();
                }
                // setWarehouse runs for every name match, whether or not the change succeeded. If
                // two warehouses share a name, each is processed in turn, and the last successful
                // one decides whid.
                WarehouseDataAccess.setWarehouse();
            }
        }
         
        //if you are on a warehouse specific order remove that page
        try
        {
            // Pick and receive pages are tied to a warehouse, so the caller's page is removed when
            // the warehouse changed. If the page is null, GetType throws and the empty catch skips
            // the removal.
            if (page.GetType() == (typeof(PickCOPage))
                || page.GetType() == (typeof(PickTOPage))
                || page.GetType() == (typeof(ReceivePOPage))
                || page.GetType() == (typeof(ReceiveWOPOGeneralPage)))
            {
                if (App.LoggedInUser.whid != oldWhid)
                    page.Navigation.RemovePage(page);
            }
        }
        catch (Exception) { } //in case of nulls
        // The refresh runs in every case, even when nothing was selected.
        GenericPageRefresh.RefreshPage();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // After the upload succeeds, the download stage starts without being awaited. The
        // remaining stage labels are then shown on the main thread.
        MessagingCenter.Subscribe<SyncMessager>(this, "processinventory1", (sender) =>
        {
            Download();
            // Each handler puts its label changes on the main thread, because a message may be
            // sent from a background thread.
            Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
            {
                Process.Text = "Upload Done";
                Ref.IsVisible = true;
                core.IsVisible = true;
                Inv.IsVisible = true;
                All.IsVisible = true;
            });
       });

        MessagingCenter.Subscribe<SyncMessager>(this, "downloadreference1", (sender) =>
        {
            Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() => Ref.Text = "Reference Done");
        });
        MessagingCenter.Subscribe<SyncMessager>(this, "downloadcore1", (sender) =>
        {
            Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() => core.Text = "Core Done");
        });
        MessagingCenter.Subscribe<SyncMessager>(this, "downloadinventory1", (sender) =>
        {
            Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() => Inv.Text = "Inventory Done");
        });
        MessagingCenter.Subscribe<SyncMessager>(this, "downloaddatabases1", (sender) =>
        {
            // When every database download finishes, the sync time is stored in UTC and
            // Lang.Lexicon is rebuilt. The settings are saved before the label changes to all
            // done.
            App.Settings.lastsync = DateTime.UtcNow;
            Lang.Lexicon.Build();
            DeviceSettingsDataAccess.UpdateSettings(App.Settings);
            Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() => All.Text = "All Done");
        });

        // The failure messages carry an error string. Only the reference failure shows it to the
        // user; the other failures only change their label text.
        MessagingCenter.Subscribe<SyncMessager, string>(this, "processinventory0", (sender, error) =>
        {
            Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() => Process.Text = "Upload Failed");
        });
        MessagingCenter.Subscribe<SyncMessager, string>(this, "downloadreference0", (sender, error) =>
        {
            Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(async () => 
            { 
                Ref.Text = "Reference Failed";
                await new ZenAlert(mError, error, mOk).DisplayZenAlert(); 
            });
        });
        MessagingCenter.Subscribe<SyncMessager, string>(this, "downloadcore0", (sender, error) =>
        {
            Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() => core.Text = "Core Failed");
        });
        MessagingCenter.Subscribe<SyncMessager, string>(this, "downloadinventory0", (sender, error) =>
        {
            Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() => Inv.Text = "Inventory Failed");
        });
        MessagingCenter.Subscribe<SyncMessager, string>(this, "downloaddatabases0", (sender, error) =>
        {
            Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() => All.Text = "All Failed");
        });
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        // Each subscription from OnAppearing is removed with the same generic arguments, since a
        // mismatch would leave the handler attached. A sync still running after the page
        // disappears no longer updates these labels.
        MessagingCenter.Unsubscribe<SyncMessager>(this, "processinventory1");
        MessagingCenter.Unsubscribe<SyncMessager>(this, "downloadreference1");
        MessagingCenter.Unsubscribe<SyncMessager>(this, "downloadcore1");
        MessagingCenter.Unsubscribe<SyncMessager>(this, "downloadinventory1");
        MessagingCenter.Unsubscribe<SyncMessager>(this, "downloaddatabases1");
        MessagingCenter.Unsubscribe<SyncMessager, string>(this, "processinventory0");
        MessagingCenter.Unsubscribe<SyncMessager, string>(this, "downloadreference0");
        MessagingCenter.Unsubscribe<SyncMessager, string>(this, "downloadcore0");
        MessagingCenter.Unsubscribe<SyncMessager, string>(this, "downloadinventory0");
        MessagingCenter.Unsubscribe<SyncMessager, string>(this, "downloaddatabases0");
    }
}
