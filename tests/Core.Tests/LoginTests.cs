using Xunit;

namespace Core.Tests;

public class LoginTests : AppSession
{
    [Fact]
    public void LogsInToTheHomePageWithTheServersCounts()
    {
        LogIn("admin", "admin123");
        string screen = Phone.WaitFor("Main Warehouse");

        int openCounts = Store.Rows("SELECT ccid FROM cyclecount WHERE whid = 1 AND completed = 0").Count;
        // The home page's figure matches the open counts of warehouse 1 on the server.
        Assert.Contains($"Available Cycle Count | {openCounts}", screen);
        Assert.Contains("Orders ready to pick", screen);
        Assert.NotNull(Store.One("SELECT * FROM sessions WHERE userid = 1"));
        Assert.Equal("admin", App.LoggedInUser.userloginname);
    }

    [Fact]
    public void RefusesEmptyFieldsAndAWrongPassword()
    {
        Assert.Contains("Missing fields", LogIn("admin", ""));
        Phone.Do("tap OK");

        string screen = LogIn("admin", "wrong");
        Assert.Contains("Invalid username or password", screen);
        Phone.Do("tap OK");
        Assert.Contains("(LoginPage)", Phone.Render());
        Assert.Null(Store.One("SELECT * FROM sessions"));
        Assert.Null(App.LoggedInUser);
    }

    [Fact]
    public void TakesAServerAddressWithoutItsScheme()
    {
        string address = Server.Urls.First().Replace("http://", "");
        Phone.Do("tap Web server URL");
        Phone.Do("type Web server URL Field " + address);
        Phone.Do("tap Save");
        // The scheme added is https although the server listens on http; only the saved setting is
        // checked.
        Assert.Equal("https://" + address, App.Settings.webserviceurl);
        Assert.Contains("(LoginPage)", Phone.Render());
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
        // Offline, a wrong password is still refused and the right one logs in as user 1, so the
        // phone checks it without the server.
        Assert.Contains("Invalid username or password", LogIn("admin", "wrong"));
        Phone.Do("tap OK");
        LogIn("admin", "admin123");
        Assert.Contains("Main Warehouse", Phone.WaitFor("Main Warehouse"));
        Assert.Equal(1, App.LoggedInUser.userid);
    }
}
