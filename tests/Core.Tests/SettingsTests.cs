/*
 * Checks the phone's quick and full sync, warehouse change, settings switches, support request and
 * offline catch-up against the server. Tests change server rows through Store, act on the phone,
 * then read both sides. On the server they read versions and rows through Store. On the phone they
 * read the local database through the DataAccess classes and the user and settings held in App.
 * Background work is awaited with Until. OfflineCopy gives a figure that grows whenever the
 * offline cycle-count tables are saved anew, so a test records it before acting and waits for it
 * to rise.
 */
using Core.Data;
using Xunit;

namespace Core.Tests;

public class SettingsTests : AppSession
{
    // The newest row of the phone's offline copy of the cycle counts: it grows each time the offline tables are saved anew.
    static int OfflineCopy() => CycleCountLocationCountDataAccess.GetOfflineCycleCounts().Select(c => c.OfflineCycleCountId).DefaultIfEmpty().Max();

    [Fact]
    public void QuickSyncFromTheToolbarDownloadsTheServersChanges()
    {
        OpenFromMenu("View inventory");
        // Waiting for the seeded 30 proves the list has loaded before the server value is changed.
        Phone.WaitFor("30 | GAD-200");
        // At this point lastsync holds the login's sync time, the baseline the quick sync must
        // pass.
        DateTime loggedIn = DeviceSettingsDataAccess.GetDeviceSettings().lastsync;
        Store.Exec("UPDATE invitems SET stockquantity = 99 WHERE invitemid = 3"); // a change made by someone else since login

        Phone.Do("tap Quick sync");
        Assert.Contains("99 | GAD-200", Phone.WaitFor("99 | GAD-200"));
        // Besides the screen, quick sync moves lastsync past the login time and brings the phone
        // to the server's inventory version.
        Until(() => DeviceSettingsDataAccess.GetDeviceSettings().lastsync > loggedIn);
        Assert.Equal(Store.Version("inventory"), InventoryDataAccess.GetVersion());
    }

    [Fact]
    public void FullSyncFromSettingsDownloadsTheDatabasesAndShowsEachStep()
    {
        OpenFromMenu("Settings");
        // Both databases get a server change, so the full sync has something to fetch in each.
        Store.Exec("UPDATE warehouse SET whname = 'Main Warehouse East' WHERE whid = 1");
        Store.Exec("UPDATE invitems SET stockquantity = 99 WHERE invitemid = 3");
        // Taken before the sync, so the wait at the end only passes once a newer offline copy is
        // saved.
        int copy = OfflineCopy();

        Phone.Do("tap Full sync");
        // All Done appears last, and the upload, core and inventory step lines must be on the same
        // screen by then.
        string screen = Phone.WaitFor("All Done");
        Assert.Contains("Upload Done", screen);
        Assert.Contains("Core Done", screen);
        Assert.Contains("Inventory Done", screen);
        Assert.Equal(Store.Version("core"), CoreDataAccess.GetVersion());
        Assert.Equal(Store.Version("inventory"), InventoryDataAccess.GetVersion());
        // The renamed warehouse proves the core data itself was replaced, not only its version
        // number.
        Assert.Equal("Main Warehouse East", WarehouseDataAccess.GetWarehouse(1).whname);
        Until(() => OfflineCopy() > copy); // and the offline tables are saved anew
    }

    [Fact]
    public void SyncAndChangeOfWarehouseWaitForTheNetwork()
    {
        OpenFromMenu("Settings");
        Phone.Do("offline");
        // Offline, Full sync is refused with a prompt, and the upload step never starts.
        Assert.Contains("Please sync when you have a network connection", Phone.Do("tap Full sync"));
        Phone.Do("answer Ok");
        Assert.DoesNotContain("Upload", Phone.Render());

        Phone.Do("back");
        Phone.Do("tap Side menu");
        Phone.Do("tap Receiving");
        Assert.Contains("Please change warehouse when you have a network connection", Phone.Do("tap Change Warehouse"));
        Phone.Do("answer Ok");
        // The refused change leaves the user in warehouse 1, both on the server and in
        // App.LoggedInUser.
        Assert.Equal(1, Store.User(1).Int("whid"));
        Assert.Equal(1, App.LoggedInUser.whid);
    }

    [Fact]
    public void ChangeWarehouseFromTheToolbarMovesTheUserAndTheHomePage()
    {
        OpenFromMenu("View inventory");
        string dialog = Phone.Do("tap Change Warehouse");
        Assert.Contains("Select a warehouse to switch to.", dialog);
        Assert.DoesNotContain("Main Warehouse", dialog); // the current one is not offered
        var northDepot = Phone.Lines().Last(l => l.Text == "North Depot"); // the list row
        Phone.Do("tap " + northDepot.Number);
        Phone.Do("tap Ok");

        // The switch is saved on the server and in the phone's local user table.
        Assert.Equal(2, Store.User(1).Int("whid"));
        Assert.Equal(2, UserDataAccess.GetUser(1).whid); // the phone's copy of the user
        Phone.Do("back");
        // The expected cycle count figure comes from the server's open counts for warehouse 2,
        // read at run time.
        int counts = Store.Rows("SELECT ccid FROM cyclecount WHERE whid = 2 AND completed = 0").Count;
        string home = Phone.WaitFor($"Available Cycle Count | {counts}");
        Assert.Contains("North Depot", home);
        Assert.Contains("ND", home);
        // Nothing of the old warehouse remains on the home page.
        Assert.DoesNotContain("Main Warehouse", home);
    }

    [Fact]
    public void SettingsSwitchesAreSavedInTheDeviceSettings()
    {
        string screen = OpenFromMenu("Settings");
        Assert.Contains("[1] Switch on", screen);   // barcode scanner, on by default
        Assert.Contains("[2] Switch off", screen);  // one-to-one scanning
        Assert.Contains("[3] Switch off", screen);  // partial orders (the admin picks)
        Phone.Do("toggle 1");
        Phone.Do("toggle 2");
        Phone.Do("toggle 3");
        // Waits for the third switch to reach the device settings before reading the other two.
        Until(() => DeviceSettingsDataAccess.GetDeviceSettings().enablepartialorders == 1);
        var saved = DeviceSettingsDataAccess.GetDeviceSettings();
        Assert.Equal(0, saved.enablebarcodeapplication);
        Assert.Equal(1, saved.enableonetoonescanning);

        // the toolbar of the other pages shows and flips the same setting
        Phone.Do("back");
        Phone.Do("tap Side menu");
        Phone.Do("tap View inventory");
        // Flipping it from a toolbar writes 0 to the same device setting, and the toolbar then
        // offers Enable.
        Phone.Do("tap Disable one to one scanning");
        Assert.Contains("Enable one to one scanning", Phone.Render());
        Assert.Equal(0, DeviceSettingsDataAccess.GetDeviceSettings().enableonetoonescanning);
    }

    [Fact]
    public async Task SendsASupportRequestAfterAnError()
    {
        OpenFromMenu("Cycle Count");
        Assert.False(DeviceSettingsDataAccess.GetDeviceSettings().newerrordata);
        await Server.StopAsync(); // the server goes down: claiming a count fails, and the error is logged
        Phone.Do("tap B-01");
        // Claiming the count fails with a connection error, and logging that error sets
        // newerrordata.
        Assert.Contains("Connection error", Phone.Do("tap Yes"));
        Phone.Do("tap OK");
        Assert.True(DeviceSettingsDataAccess.GetDeviceSettings().newerrordata);

        Phone.Do("back");
        // While newerrordata is set, the user menu offers Send Support Request. Sending composes a
        // message with the company, user and warehouse ids and the error log attached, then clears
        // the flag and hides the button.
        Phone.Do("tap admin");
        string screen = Phone.Do("tap Send Support Request");
        Assert.Contains("** email: to support@warehouse-app.example; subject: Mobile Error Log For CompanyId 1 and UserId 1; body: Current active warehouseId = 1; attached: error_log.txt", screen);
        Assert.False(DeviceSettingsDataAccess.GetDeviceSettings().newerrordata);
        Assert.DoesNotContain("Send Support Request", Phone.Render());
    }

    [Fact]
    public void WorkDoneOfflineIsSentToTheServerWhenThePhoneIsOnlineAgain()
    {
        OpenFromMenu("Cycle Count");
        Phone.Do("offline");
        Phone.Do("tap B-01");         // cycle count 2: claim it, count its location B-01 and complete it
        Phone.Do("tap Yes");
        Phone.Do("tap B-01");
        Phone.Do("tap BLT-500");
        Phone.Do("type 2 390");       // found
        Phone.Do("tap Submit");
        Phone.Do("tap Complete location");
        Phone.Do("tap OK");
        // Nothing has reached the server yet: the location is open, the count is unclaimed, and
        // the counts wait in the phone's send queue.
        var location = Store.One("SELECT * FROM cyclecountlocation WHERE ccid = 2");
        Assert.False(location.Bool("completed"));
        Assert.Equal(0, Store.One("SELECT claimerid FROM cyclecount WHERE ccid = 2").Int("claimerid"));
        Assert.NotEmpty(CycleCountLocationCountDataAccess.GetCycleCountLocationCountsForRest());

        // Both baselines are taken while offline, so the waits below pass only after the
        // reconnect's own sync.
        DateTime offline = App.Settings.lastsync;
        int copy = OfflineCopy();
        Phone.Do("online");
        // Going online sends the queued claim, count and completion, and the 390 found becomes
        // BLT-500's stock at that location.
        Until(() => Store.One("SELECT completed FROM cyclecountlocation WHERE cclid = ?", location.Int("cclid")).Bool("completed"));
        Assert.Equal(1, Store.One("SELECT claimerid FROM cyclecount WHERE ccid = 2").Int("claimerid"));
        Assert.Equal(390, Store.One("SELECT stockquantity FROM invitems WHERE imasterid = 5 AND invlocationid = ?", location.Int("invlocid")).Dbl("stockquantity"));
        // The queue then empties, and the phone downloads fresh databases and saves its offline
        // copy anew.
        Until(() => CycleCountLocationCountDataAccess.GetCycleCountLocationCountsForRest().Count == 0);
        Until(() => App.Settings.lastsync > offline); // and the databases are downloaded again
        Until(() => InventoryDataAccess.GetVersion() == Store.Version("inventory"));
        Until(() => OfflineCopy() > copy);
    }
}
