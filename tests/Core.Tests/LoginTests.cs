using Core.Data;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Networking;
using Phone;
using Server;
using Xunit;

namespace Core.Tests;

/// <summary>The server stand-in in-process on a free port and the app started as the phone starts it, each with a
/// fresh data folder; the app is pointed at the server through the login page's server-change dialog.</summary>
public class AppSession : IAsyncLifetime
{
    protected WebApplication Server;
    protected Store Store;
    protected PhoneDriver Phone;

    public async Task InitializeAsync()
    {
        string dir = Directory.CreateTempSubdirectory("warehouse-test").FullName;
        Server = await ServerApp.StartAsync("http://127.0.0.1:0", Path.Combine(dir, "server"));
        Store = Server.Services.GetRequiredService<Store>();
        Connectivity.SetNetworkAccess(NetworkAccess.Internet);
        PhoneHost.AppDataDirectory = Path.Combine(dir, "phone");
        BaseDataAccess.ResetConnection(); // a new phone: its own device database, no session of the last test's
        App.userSession = null;
        App.LoggedInUser = null;
        Phone = new PhoneDriver();
        Phone.Start(PhoneHost.AppDataDirectory);
        Phone.Do("tap Web server URL");
        Phone.Do("type Web server URL Field " + Server.Urls.First());
        Phone.Do("tap Save");
    }

    public async Task DisposeAsync()
    {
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
}

public class LoginTests : AppSession
{
    [Fact]
    public void LogsInToTheHomePageWithTheServersCounts()
    {
        string screen = LogIn("admin", "admin123");
        screen = Phone.WaitFor("Main Warehouse");

        int openCounts = Store.Rows("SELECT ccid FROM cyclecount WHERE whid = 1 AND completed = 0").Count;
        Assert.Contains($"Available Cycle Count | {openCounts}", screen);
        Assert.Contains("Orders ready to pick", screen);
        Assert.NotNull(Store.One("SELECT * FROM sessions WHERE userid = 1"));
        Assert.Equal("admin", App.LoggedInUser.userloginname);
    }

    [Fact]
    public void RefusesEmptyFieldsAndAWrongPassword()
    {
        Assert.Contains("Missing fields header", LogIn("admin", ""));
        Phone.Do("tap OK");

        string screen = LogIn("admin", "wrong");
        Assert.Contains("Invalid username or password", screen);
        Phone.Do("tap OK");
        Assert.Contains("(LoginPage)", Phone.Render());
        Assert.Null(Store.One("SELECT * FROM sessions"));
        Assert.Null(App.LoggedInUser);
    }

    [Fact]
    public void LogsOutRemembersTheUserAndLogsInOffline()
    {
        Phone.Do("toggle Remember username");
        LogIn("admin", "admin123");
        Phone.WaitFor("Main Warehouse");
        Phone.Do("tap Side menu");
        Phone.Do("tap Logout");
        Assert.Contains("Username: admin", Phone.WaitFor("(LoginPage)"));

        Phone.Do("offline");
        Assert.Contains("Invalid username or password", LogIn("admin", "wrong"));
        Phone.Do("tap OK");
        LogIn("admin", "admin123");
        Assert.Contains("Main Warehouse", Phone.WaitFor("Main Warehouse"));
        Assert.Equal(1, App.LoggedInUser.userid);
    }
}
