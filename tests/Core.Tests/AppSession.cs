using Core.Data;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Networking;
using Phone;
using Server;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Core.Tests;

/// <summary>The server stand-in in-process on a free port and the app started as the phone starts it, each with a
/// fresh data folder; the app is pointed at the server through the login page's server-change dialog.</summary>
public class AppSession : IAsyncLifetime
{
    /// <summary>
    /// Tests run one at a time, as the assembly attribute above sets, because the static state of
    /// App and Connectivity is shared by every test.
    /// </summary>
    protected WebApplication Server;
    protected Store Store;
    protected PhoneDriver Phone;

    public async Task InitializeAsync()
    {
        string dir = Directory.CreateTempSubdirectory("warehouse-test").FullName;
        // Port 0 lets the system pick a free port. Server.Urls holds the port actually bound, and
        // that is the address given to the app.
        Server = await ServerApp.StartAsync("http://127.0.0.1:0", Path.Combine(dir, "server"));
        Store = Server.Services.GetRequiredService<Store>();
        // Every test starts online, whatever network state the last test left.
        Connectivity.SetNetworkAccess(NetworkAccess.Internet);
        PhoneHost.AppDataDirectory = Path.Combine(dir, "phone");
        BaseDataAccess.ResetConnection(); // a new phone: its own device database, no session of the last test's
        // App's static session and user are cleared so that the previous test's login does not
        // carry over.
        App.userSession = null;
        App.LoggedInUser = null;
        Phone = new PhoneDriver();
        Phone.Start(PhoneHost.AppDataDirectory);
        // The app starts on the login page. The server address is changed there before any test
        // logs in.
        Phone.Do("tap Web server URL");
        Phone.Do("type Web server URL Field " + Server.Urls.First());
        Phone.Do("tap Save");
    }

    public async Task DisposeAsync()
    {
        WaitForQuietServer(); // the app's background work ends against this test's server and phone, not the next's
        GC.Collect();
        GC.WaitForPendingFinalizers(); // failed tasks nobody awaited are reported now, to this phone's database
        Phone.Dispose();
        await Server.StopAsync();
        await Server.DisposeAsync();
    }

    protected string LogIn(string user, string password)
    {
        Phone.Do("type Username " + user);
        Phone.Do("type Password " + password);
        Phone.Do("tap Login");
        return Phone.Render();
    }

    /// <summary>Logs in as the user with every role and opens a job from the home page's side menu.</summary>
    protected string OpenFromMenu(string menuItem, string user = "admin", string password = "admin123")
    {
        LogIn(user, password);
        Phone.WaitFor("Main Warehouse");
        WaitForQuietServer(); // the offline tables the login fills in the background
        Phone.Do("tap Side menu");
        return Phone.Do("tap " + menuItem);
    }

    /// <summary>Waits until the app's background work (syncs, replays, uploads) has left the server alone for a second.</summary>
    protected void WaitForQuietServer()
    {
        // Ends once no request is in flight and none has come in for a second. After 20 s it
        // returns without failing, so a busy app only slows a test down.
        for (var until = DateTime.UtcNow.AddSeconds(20); DateTime.UtcNow < until
             && (Store.InFlight > 0 || DateTime.UtcNow - Store.LastRequest < TimeSpan.FromSeconds(1));)
            Thread.Sleep(100);
    }

    /// <summary>Waits for work the app does in the background (after a reconnect, a sync ...) to show.</summary>
    protected static void Until(Func<bool> done)
    {
        // Checks every 50 ms and throws after 30 s, so a step the app never reaches fails the test
        // instead of hanging it.
        for (var until = DateTime.UtcNow.AddSeconds(30); !done(); Thread.Sleep(50))
            if (DateTime.UtcNow > until) throw new TimeoutException("the app did not get there in 30 s");
    }
}
