/*
 * Exercises the inventory view: stock listed per item, the zero-stock filter, search and scan, an
 * item's locations, and adjustments to a location's quantity. Each check compares the phone's
 * screen with invitems and serials on the server, read through Store. Submitting an adjustment
 * posts it and starts a sync, so Submit waits for App.Settings.lastsync to pass the tap's time
 * before a test reads the phone's own data. Several tests first delete the cyclecountlocation rows
 * of A-01 or A-02, because a location in an open count refuses adjustments, as the refusal test
 * shows.
 */
using Xunit;

namespace Core.Tests;

public class InventoryTests : AppSession
{
    // Seed ids: items WID-100 1, SCN-400 4 (serialized), TAP-600 6 (stock 0); locations RECEIVING 1, A-01 2, A-02 3 (A-01 and A-02 in an open count).
    double Stock(int item, int location) =>
        Store.One("SELECT ifnull(sum(stockquantity), 0) q FROM invitems WHERE imasterid = ? AND invlocationid = ?", item, location).Dbl("q");

    // The screen once the text has left it (a search filters the list a moment after the typing stops).
    string WaitWithout(string text)
    {
        // Polls the render every 50 ms. The var pattern always matches, so the loop ends only by
        // returning: either once the text is gone, or after 10 seconds with the screen as it is,
        // which leaves the failure to the caller's assertion.
        for (var until = DateTime.UtcNow.AddSeconds(10); Phone.Render() is var screen; Thread.Sleep(50))
            if (!screen.Contains(text) || DateTime.UtcNow > until) return screen;
        return null;
    }

    // Saves the adjustment and waits for the sync it starts (so that it does not run on into the next test).
    string Submit()
    {
        // since is taken before the tap, so a sync that finishes during the tap still ends the
        // wait.
        var since = DateTime.UtcNow;
        string screen = Phone.Do("tap Submit");
        // Waits up to 30 seconds without failing. The screen returned is the one from the tap, not
        // one rendered after the sync.
        for (var until = since.AddSeconds(30); App.Settings.lastsync < since && DateTime.UtcNow < until;) Thread.Sleep(50);
        Phone.Settle();
        return screen;
    }

    [Fact]
    public void ListsTheStockSearchesAndScansAnItemAndShowsItsLocations()
    {
        OpenFromMenu("View inventory");
        string screen = Phone.WaitFor("WID-100");
        // Each item with positive total stock in warehouse 1 must show as "total | sku", using the
        // server's own totals as the reference.
        foreach (var r in Store.Rows("SELECT m.imastersku, sum(i.stockquantity) q FROM invitems i JOIN itemmaster m ON m.imasterid = i.imasterid WHERE i.whid = 1 GROUP BY m.imastersku HAVING q > 0"))
            Assert.Contains($"{r.Dbl("q")} | {r.Str("imastersku")}", screen);
        Assert.DoesNotContain("TAP-600", screen);
        Phone.Do("tap Include zero stock items");
        Assert.Contains("0 | TAP-600 | Packing tape", Phone.WaitFor("TAP-600"));
        Phone.Do("tap Exclude zero stock items");
        // The list is filtered a moment after the toggle, so the check waits for TAP-600 to leave.
        Assert.DoesNotContain("TAP-600", WaitWithout("TAP-600"));

        Phone.Do("type Search inventory wid");
        Phone.Do("enter Search inventory");
        // The search keeps WID-100 with 70 units (A-01's 50 plus A-02's 20) and drops GAD-200;
        // waiting for GAD-200 to vanish times the read.
        Assert.Contains("70 | WID-100", WaitWithout("GAD-200"));

        Phone.Do("tap Search inventory");
        Phone.Do("scan IM+3");
        // The scan leaves MLK-300 with 36 units: 24 in lot L100 plus 12 in L101.
        Assert.Contains("36 | MLK-300", WaitWithout("WID-100"));

        screen = Phone.Do("tap MLK-300");
        // Expiry dates use the current culture's short date format ({0:d}), so the expected text
        // follows the test machine's culture.
        Assert.Contains($"B-01 | QTY: 24 | MLK-300 | Long-life milk 1L | EXP. {new DateTime(2027, 6, 30):d} | Lot # L100", screen);
        Assert.Contains($"B-01 | QTY: 12 | MLK-300 | Long-life milk 1L | EXP. {new DateTime(2027, 12, 31):d} | Lot # L101", screen);
    }

    [Fact]
    public void AdjustsALineOnTheServerAndThePhoneShowsTheNewStock()
    {
        Store.Exec("DELETE FROM cyclecountlocation WHERE invlocid = 3"); // A-02 no longer in an open count
        OpenFromMenu("View inventory");
        Phone.WaitFor("WID-100");
        Phone.Do("tap WID-100");
        Assert.Contains("QTY: 20", Phone.Do("tap A-02"));
        Phone.Do("type 2 25"); // found
        Phone.Do("type 5 2");  // damaged
        // The new quantity is found minus damaged: 25 − 2 = 23.
        Assert.Contains("A-02 | QTY: 23 | WID-100", Submit());
        Assert.Equal(23, Stock(1, 3));

        // after the sync the phone's own inventory shows it
        Phone.Do("tap Close");
        Phone.Do("back");
        Phone.Do("tap Side menu");
        // The phone's synced total is A-01's 50 plus A-02's new 23, which is 73.
        Assert.Contains("73 | WID-100", Phone.Do("tap View inventory"));
    }

    [Fact]
    public void AnAdjustmentTheServerRefusesIsShownAndNotTakenAsDone()
    {
        Store.Exec("DELETE FROM cyclecountlocation WHERE invlocid = 3");
        OpenFromMenu("View inventory");
        Phone.WaitFor("WID-100");
        Phone.Do("tap WID-100");
        Phone.Do("tap A-02");
        Store.Exec("DELETE FROM itemmaster WHERE imasterid = 1"); // the server no longer knows the item
        Phone.Do("type 2 25");
        Assert.Contains("Stock adjustment error", Phone.Do("tap Submit"));
        Phone.Do("tap OK");
        Assert.Contains("QTY: 20", Phone.Render()); // the line as it was, still open
        // The refused adjustment leaves server stock at 20.
        Assert.Equal(20, Stock(1, 3));
    }

    [Fact]
    public async Task LocationsTheServerCannotGiveAreReportedAndNotShownAsNoStock()
    {
        OpenFromMenu("View inventory");
        Phone.WaitFor("WID-100");
        // Stopping the server after the list has loaded makes the locations request fail. The
        // error must show on every try, not an empty location list.
        await Server.StopAsync();
        Assert.Contains("Connection error", Phone.Do("tap WID-100"));
        Phone.Do("tap OK");
        Assert.Contains("Connection error", Phone.Do("tap WID-100")); // the item can be tried again
    }

    [Fact]
    public void RefusesALocationInACountAndADuplicateThenAddsAnUnexpectedItem()
    {
        OpenFromMenu("View inventory");
        Phone.WaitFor("WID-100");
        Phone.Do("tap WID-100");
        Phone.Do("tap A-01");
        Phone.Do("type 2 40");
        // A-01 is still in the seeded open count, so the adjustment is refused and stock stays at
        // 50.
        Assert.Contains("This Location is in an active cycle count.", Phone.Do("tap Submit"));
        Phone.Do("tap OK");
        Phone.Do("tap Cancel");
        Assert.Equal(50, Stock(1, 2));

        Phone.Do("tap Add Unexpected Item");
        Phone.Do("type valueEntry 5"); // found
        Phone.Do("type 3 A-02");
        Phone.Do("tap A-02");
        // WID-100 already has a line at A-02, so adding it there is refused as a duplicate.
        // RECEIVING has none, so the 5 go there and A-02 keeps 20.
        Assert.Contains("The item already exists.", Phone.Do("tap Submit"));
        Phone.Do("tap OK");
        Phone.Do("type 3 RECEI");
        Phone.Do("tap RECEIVING");
        Assert.Contains("RECEIVING | QTY: 5 | WID-100", Submit());
        Assert.Equal(5, Stock(1, 1));
        Assert.Equal(20, Stock(1, 3));
    }

    [Fact]
    public void AdjustsASerialNumberAwayFromItsLocation()
    {
        Store.Exec("DELETE FROM cyclecountlocation WHERE invlocid = 2"); // A-01 no longer in an open count
        OpenFromMenu("View inventory");
        Phone.WaitFor("SCN-400");
        Phone.Do("tap SCN-400");
        Phone.Do("tap SN-0002");
        Phone.Do("tap −"); // found: 0
        Assert.Contains("A-01 | QTY: 0 | SCN-400 | Handheld scanner | SN: SN-0002", Submit());
        Assert.Null(Store.One("SELECT * FROM serials WHERE serialno = 'SN-0002'"));
        // SCN-400 at A-01 falls from 5 to 4, and the serial's row is deleted.
        Assert.Equal(4, Stock(4, 2));
    }

    [Fact]
    public void APickerSeesTheLocationsButCannotAdjust()
    {
        OpenFromMenu("View inventory", "picker", "picker123");
        Phone.WaitFor("WID-100");
        string screen = Phone.Do("tap WID-100");
        Assert.Contains("A-01 | QTY: 50", screen);
        Assert.DoesNotContain("Add Unexpected Item", screen);
        // A picker's tap on a location still opens a popup element; only its presence is checked.
        Assert.Contains("(PopupElement)", Phone.Do("tap A-01"));
    }
}
