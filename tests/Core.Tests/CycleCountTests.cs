using Core.Data;
using Microsoft.Maui.Controls;
using Xunit;

namespace Core.Tests;

/// <summary>The cycle counts (seed: count 1 at, count 2 at B-01, in the Main Warehouse).</summary>
public class CycleCountTests : AppSession
{
    /// <summary>Opens the cycle counts, taps the count (claiming it when asked) and opens one of its locations.</summary>
    string OpenLocation(string count, string location, string firstItem)
    {
        OpenFromMenu("Cycle Count");
        Phone.WaitFor(count);
        if (Phone.Do("tap " + count).Contains("Claim this cycle count?")) Phone.Do("tap Yes");
        Phone.WaitFor("(PopupElement)");
        Phone.Do("tap " + location);
        return Phone.WaitFor(firstItem);
    }

    /// <summary>Types a number into the entry under a label of the count dialog.</summary>
    void Enter(string label, int value)
    {
        var lines = Phone.Lines().ToList();
        Phone.Do($"type {lines.Skip(lines.FindIndex(l => l.Text == label)).First(l => l.Element is Entry).Number} {value}");
    }

    void AddUnexpected(string sku)
    {
        Phone.Do("tap Menu");
        Phone.Do("tap Add unexpected item");
        Phone.Do("type Scan or search items " + sku);
        Phone.WaitFor(sku + " |");
        Phone.Do("tap " + sku);
    }

    /// <summary>Taps a row of the list of counts, which the app reloads (twice) on coming back to it.</summary>
    void TapInList(string text)
    {
        for (var until = DateTime.UtcNow.AddSeconds(30); ; Thread.Sleep(100))
            try { Phone.Do("tap " + text); return; }
            catch (Phone.PhoneCommandException) when (DateTime.UtcNow < until) { }
    }

    void WaitUntilGone(string text) => Until(() => !Phone.Render().Contains(text));

    double Stock(int item, int location, string lot = "") =>
        Store.One("SELECT ifnull(sum(stockquantity), 0) q FROM invitems WHERE imasterid = ? AND invlocationid = ? AND lotnumber = ?", item, location, lot).Dbl("q");

    [Fact]
    public void ClaimsACountAndCompletesALocationWithCountsDamageAndSerials()
    {
        OpenLocation("A-01, A-02", "A-01", "WID-100");
        Assert.Equal(1, Store.One("SELECT claimerid FROM cyclecount WHERE ccid = 1").Int("claimerid"));

        Phone.Do("tap WID-100");
        Enter("Found:", 48);
        Enter("Damaged:", 1);
        Assert.Contains("48 | Warehouse Par Level: 40 | WID-100", Phone.Do("tap Submit"));
        Phone.Do("tap SN-0001");
        Phone.Do("tap Submit");
        AddUnexpected("SCN-400");
        Phone.Do("type Enter or scan SN-0009");
        Phone.Do("enter Enter or scan");
        Assert.Contains("SN-0009", Phone.Do("tap Submit"));
        Assert.Contains("Some items were not counted", Phone.Do("tap Complete location"));
        Phone.Do("tap OK");
        Phone.WaitFor("(CycleCountPage)");

        var wid = Store.One("SELECT * FROM cyclecountitem WHERE cclid = 1 AND imasterid = 1");
        Assert.Equal((50, 48, 1), (wid.Dbl("expected"), wid.Dbl("found"), wid.Dbl("damaged")));
        Assert.True(Store.One("SELECT completed FROM cyclecountlocation WHERE cclid = 1").Bool("completed"));
        Assert.False(Store.One("SELECT completed FROM cyclecount WHERE ccid = 1").Bool("completed"));
        Assert.Equal(47, Stock(1, 2));
        Assert.Equal(["SN-0001", "SN-0009"], Store.Rows("SELECT serialno FROM serials WHERE invlocationid = 2 ORDER BY serialno").Select(r => r.Str("serialno")));

        TapInList("06/10/2025"); // claimed already: only the location left to count is offered
        string popup = Phone.WaitFor("(PopupElement)");
        Assert.Contains("A-02", popup);
        Assert.DoesNotContain("A-01", popup);
    }

    [Fact]
    public void CountsLotsAndUnexpectedItemsAndCompletesTheCountWithItsLastLocation()
    {
        OpenLocation("B-01", "B-01", "BLT-500");
        Phone.Do("tap L100");
        Enter("Found:", 20);
        Phone.Do("tap Submit");
        AddUnexpected("MLK-300");
        Phone.Do("type Enter or scan L200");
        Phone.Do("enter Enter or scan");
        Enter("Found:", 5);
        Phone.Do("pick Expiry Date 2027-09-30");
        Assert.Contains("5 | Warehouse Par Level: 24 | MLK-300 | Long-life milk 1L | Exp: 09/30/2027 | Lot number: L200", Phone.Do("tap Submit"));
        AddUnexpected("MLK-300"); // the expiry date shown first, today's, is the one kept
        Phone.Do("type Enter or scan L300");
        Phone.Do("enter Enter or scan");
        Enter("Found:", 2);
        Assert.Contains($"2 | Warehouse Par Level: 24 | MLK-300 | Long-life milk 1L | Exp: {DateTime.Today:MM/dd/yyyy} | Lot number: L300", Phone.Do("tap Submit"));
        AddUnexpected("GAD-200");
        Enter("Found:", 3);
        Phone.Do("tap Submit");
        Phone.Do("tap Auto Fill Found Counts");
        Assert.Contains("Add Notification Email", Phone.Do("tap Complete location"));
        Phone.Do("type Add Notification Email boss@example.com");
        Phone.Do("tap Finalize");
        Phone.WaitFor("(CycleCountPage)");

        var count = Store.One("SELECT * FROM cyclecount WHERE ccid = 2");
        Assert.True(count.Bool("completed"));
        Assert.Equal("boss@example.com", count.Str("notifyemail"));
        Assert.Equal((20, 12, 5, 2), (Stock(3, 4, "L100"), Stock(3, 4, "L101"), Stock(3, 4, "L200"), Stock(3, 4, "L300")));
        Assert.Equal("2027-09-30 00:00:00", Store.One("SELECT expirydate FROM invitems WHERE lotnumber = 'L200'").Str("expirydate"));
        Assert.Equal((400, 3), (Stock(5, 4), Stock(2, 4)));
        WaitUntilGone("06/11/2025");
    }

    [Fact]
    public void AnUnexpectedItemAddedAgainAndAgainIsCountedOnceEachTime()
    {
        OpenLocation("A-01, A-02", "A-02", "GAD-200");
        foreach (int found in new[] { 1, 2 })
        {
            AddUnexpected("WID-100");
            Enter("Found:", found);
            Phone.Do("tap Submit");
        }
        AddUnexpected("WID-100");
        Enter("Found:", 4);
        Assert.Contains("[11] 7 | Warehouse Par Level: 40 | WID-100", Phone.Do("tap Submit"));
        Phone.Do("tap Complete location");
        Phone.Do("tap OK");
        Phone.WaitFor("(CycleCountPage)");
        Assert.Equal(7, Store.One("SELECT sum(found) f FROM cyclecountitem WHERE cclid = 2 AND imasterid = 1").Dbl("f"));
    }

    [Fact]
    public void RemovesLocationsAndTheLastOneEndsTheCount()
    {
        OpenLocation("A-01, A-02", "A-02", "GAD-200");
        Phone.Do("tap Menu");
        Phone.Do("tap Remove location");
        Phone.Do("tap Yes");
        Phone.WaitFor("(CycleCountPage)");
        Assert.Null(Store.One("SELECT * FROM cyclecountlocation WHERE cclid = 2"));
        Assert.False(Store.One("SELECT completed FROM cyclecount WHERE ccid = 1").Bool("completed"));

        TapInList("06/10/2025");
        Phone.WaitFor("(PopupElement)");
        Phone.Do("tap A-01");
        Phone.WaitFor("WID-100");
        Phone.Do("tap Menu");
        Phone.Do("tap Remove location");
        Phone.Do("type Add Notification Email boss@example.com");
        Phone.Do("tap Yes");
        Phone.WaitFor("(CycleCountPage)");

        var count = Store.One("SELECT * FROM cyclecount WHERE ccid = 1");
        Assert.True(count.Bool("completed"));
        Assert.Equal("boss@example.com", count.Str("notifyemail"));
        Assert.Empty(Store.Rows("SELECT * FROM cyclecountlocation WHERE ccid = 1"));
        Assert.Equal(50, Stock(1, 2));
        WaitUntilGone("06/10/2025");
    }

    [Fact]
    public void RemovalsMadeOfflineAreSentAndClearedEachOnItsOwn()
    {
        OpenFromMenu("Cycle Count");
        Phone.WaitFor("B-01");
        Phone.Do("offline");
        foreach (var (count, location, item) in new[] { ("A-01, A-02", "A-02", "GAD-200"), ("B-01", "B-01", "BLT-500") })
        {
            TapInList(count);
            if (Phone.Render().Contains("Claim this cycle count?")) Phone.Do("tap Yes");
            Phone.WaitFor("(PopupElement)");
            Phone.Do("tap " + location);
            Phone.WaitFor(item);
            Phone.Do("tap Menu");
            Phone.Do("tap Remove location");
            Phone.Do("tap Yes");
            Phone.WaitFor("(CycleCountPage)");
        }
        Assert.Equal(2, CycleCountLocationCountDataAccess.GetRemoveCycleCountLocations().Count);
        Store.Exec("DELETE FROM cyclecountlocation WHERE ccid = 2"); // someone else has taken B-01 out of its count meanwhile

        Phone.Do("online");
        Until(() => Store.One("SELECT * FROM cyclecountlocation WHERE cclid = 2") == null);
        Until(() => CycleCountLocationCountDataAccess.GetRemoveCycleCountLocations().Count == 1); // only the one the server refuses stays
    }

    [Fact]
    public void CreatesACountForTheLocationsAddedToIt()
    {
        OpenFromMenu("Cycle Count");
        string screen = Phone.Do("tap Add New Cycle Count");
        Assert.Contains("A-01 | Last Completed: 2025-03-01 10:00:00", screen);
        Phone.Do("tap Save"); // nothing added yet: nothing is sent
        Phone.Do("tap +");    // RECEIVING, the only location in no count
        Phone.Do("tap Save");
        Phone.WaitFor("| RECEIVING"); // the new count in the list

        var count = Store.One("SELECT * FROM cyclecount ORDER BY ccid DESC");
        Assert.Equal((4, 1, 0), (count.Int("ccid"), count.Int("whid"), count.Int("claimerid")));
        Assert.Equal([1], Store.Rows("SELECT invlocid FROM cyclecountlocation WHERE ccid = 4").Select(r => r.Int("invlocid")));
    }

    [Fact]
    public void KeepsADraftOnThePhoneUntilTheLocationIsCompleted()
    {
        OpenLocation("A-01, A-02", "A-02", "GAD-200");
        Phone.Do("tap GAD-200");
        Enter("Found:", 28);
        Phone.Do("tap Submit");
        Phone.Do("tap Save Draft");
        Phone.WaitFor("(CycleCountPage)");
        Assert.Empty(Store.Rows("SELECT * FROM cyclecountitem"));

        TapInList("06/10/2025");
        Phone.WaitFor("(PopupElement)");
        Phone.Do("tap A-02");
        Assert.Contains("28 | Warehouse Par Level: 20 | GAD-200", Phone.WaitFor("28 | Warehouse"));
        AddUnexpected("WID-100");
        Enter("Found:", 4);
        Phone.Do("tap Submit");
        Phone.Do("tap Save Draft");
        Phone.WaitFor("(CycleCountPage)");
        TapInList("06/10/2025");
        Phone.WaitFor("(PopupElement)");
        Phone.Do("tap A-02");
        Phone.WaitFor("4 | Warehouse");
        AddUnexpected("SCN-400");
        Phone.Do("type Enter or scan SN-0009");
        Phone.Do("enter Enter or scan");
        Assert.Contains("4 | Warehouse Par Level: 40 | WID-100", Phone.Do("tap Submit")); // the draft's unexpected item stays
        Phone.Do("tap Save Draft");
        Phone.WaitFor("(CycleCountPage)");
        TapInList("06/10/2025");
        Phone.WaitFor("(PopupElement)");
        Phone.Do("tap A-02");
        Phone.WaitFor("4 | Warehouse Par Level: 40 | WID-100"); // and stays unexpected through a second draft
    }

    [Fact]
    public void AClaimMadeOfflineIsSentOnceAndNotAgainOnTheNextReconnect()
    {
        OpenFromMenu("Cycle Count");
        Phone.WaitFor("B-01");
        Phone.Do("offline");
        Phone.Do("tap B-01");
        Phone.Do("tap Yes");
        Phone.Do("online");
        Until(() => Store.One("SELECT claimerid FROM cyclecount WHERE ccid = 2").Int("claimerid") == 1);
        WaitForQuietServer();

        Store.Exec("UPDATE cyclecount SET claimerid = 0 WHERE ccid = 2"); // the claim is removed since (on another phone)
        Phone.Do("offline");
        Phone.Do("online");
        WaitForQuietServer();
        Assert.Equal(0, Store.One("SELECT claimerid FROM cyclecount WHERE ccid = 2").Int("claimerid"));
    }

    [Fact]
    public void TakesOverACountClaimedBySomeoneElse()
    {
        Store.Exec("UPDATE cyclecount SET claimerid = 2 WHERE ccid = 1");
        OpenFromMenu("Cycle Count");
        Phone.WaitFor("A-01, A-02");
        Assert.Contains("already claimed by picker", Phone.Do("tap A-01, A-02"));
        Phone.Do("tap Claim");
        Phone.WaitFor("(PopupElement)");
        Assert.Equal(1, Store.One("SELECT claimerid FROM cyclecount WHERE ccid = 1").Int("claimerid"));
    }
}
