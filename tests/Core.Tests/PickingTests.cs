/*
 * Drives order picking from the Orders list: claiming an order, picking lines by quantity, one
 * scan at a time, in an alternate unit or with serial numbers, and confirming the pick. Most tests
 * open an order with OpenOrder, claim it, and end with Confirm pick returning to the picking page;
 * then allocation.picked, invitems and serials are read on the server. TapAndWait pairs a tap with
 * a wait for text, because several results show up only after the tap has returned. Other tests
 * cover a claim held by another user, partial orders kept for offline use, and losing the network
 * mid-pick.
 */
using Xunit;

namespace Core.Tests;

public class PickingTests : AppSession
{
    // Opens an order of the side menu's "Orders" list and waits for its lines to load.
    string OpenOrder(string order, string user = "admin", string password = "admin123")
    {
        OpenFromMenu("Orders", user, password);
        Phone.WaitFor(order + " |");
        Phone.Do($"tap \"{order}\"");
        // " | 0/" appears on a line with nothing picked yet, so seeing it means the order's lines
        // have loaded.
        return Phone.WaitFor(" | 0/");
    }

    // Taps a button whose answer comes from the server (or a dialog's thread) and waits until the screen shows it.
    string TapAndWait(string button, string shown)
    {
        Phone.Do("tap " + button);
        return Phone.WaitFor(shown);
    }

    /// <summary>
    /// claimerid 0 means unclaimed; in these tests, 1 is admin and 2 is the picker.
    /// </summary>
    int Claimer(int order) => Store.One("SELECT claimerid FROM custorder WHERE orderid = ?", order).Int("claimerid");

    double Picked(int orderItemId) => Store.One("SELECT sum(picked) p FROM allocation WHERE orderitemid = ?", orderItemId).Dbl("p");

    double Stock(int item, int location, string lot = "") =>
        Store.One("SELECT ifnull(sum(stockquantity), 0) q FROM invitems WHERE imasterid = ? AND invlocationid = ? AND lotnumber = ?", item, location, lot).Dbl("q");

    [Fact]
    public void PickerClaimsAndPicksACustomerOrderByQuantityAndOneByOne()
    {
        Assert.Contains("Claim order", OpenOrder("CO-5001", "picker", "picker123"));
        TapAndWait("Claim", "Remove claim");
        // The picker's claim is stored on the server as claimerid 2.
        Assert.Equal(2, Claimer(5001));

        Phone.Do("tap Scan or search items");
        Phone.Do("scan MLK-300");
        Assert.Contains("L100", Phone.WaitFor("Qty to Pick")); // the lot's line opens its pick dialog
        Phone.Do("type Count 3");
        // 3 of the 4 allocated MLK-300 come from lot L100, which drops from 24 to 21.
        TapAndWait("Save", "B-01 | 3/4 | MLK-300");
        Phone.Do("tap Enable one to one scanning");
        // With one-to-one scanning each scan picks a single unit, so the line reads 1/5 and then
        // 2/5, and A-01 falls from 50 to 48.
        for (int i = 1; i <= 2; i++)
        {
            Phone.Do("tap Scan or search items");
            Phone.Do("scan WID-100"); // picks one each
            Phone.WaitFor($"A-01 | {i}/5 | WID-100");
        }
        TapAndWait("Confirm pick", "(PickingPage)");

        Assert.Equal(2, Picked(1));
        Assert.Equal(3, Picked(2));
        Assert.Equal(48, Stock(1, 2));
        Assert.Equal(21, Stock(3, 4, "L100"));
        Assert.Equal(12, Stock(3, 4, "L101"));
    }

    [Fact]
    public void PicksATransferOrderInAnAlternateUnitAndShipsItWhenAllIsPicked()
    {
        Assert.Contains("B-01 | 0/60 | BLT-500", OpenOrder("3001"));
        TapAndWait("Claim", "Remove claim");
        Phone.Do("tap Scan or search items");
        Phone.Do("scan 012345000599"); // a box of 50 bolts: the alternate unit's dialog
        Phone.WaitFor("Allocated Quantity: 60");
        // Pick all takes the whole 60 allocated, so BLT-500 at B-01 falls from 400 to 340.
        TapAndWait("Pick all", "B-01 | 60/60 | BLT-500");
        TapAndWait("WID-100", "Qty to Pick");
        Phone.Do("type Count 4");
        TapAndWait("Save", "A-01 | 4/4 | WID-100");
        TapAndWait("Confirm pick", "(PickingPage)");

        var order = Store.One("SELECT * FROM transferorder WHERE orderid = 3001");
        Assert.Equal(1, order.Int("claimerid"));
        // Every line is fully picked, so confirming ships the transfer order.
        Assert.True(order.Bool("shipped"));
        Assert.Equal(60, Picked(8));
        Assert.Equal(340, Stock(5, 4));
        // A-01 falls to 46 = 50 − 4.
        Assert.Equal(46, Stock(1, 2));
    }

    [Fact]
    public void SerialsPickedMustBeInStockAndMatchTheQuantity()
    {
        OpenOrder("CO-5002");
        TapAndWait("Claim", "Remove claim");
        TapAndWait("SCN-400", "Qty to Pick");
        Phone.Do("type Count 1");
        TapAndWait("Save", "Scan 1"); // one serial number short
        TapAndWait("OK", "Button \"Save\"" + Environment.NewLine); // enabled again

        TapAndWait("Scan Serial Numbers", "Scan Serial #");
        Phone.Do("type Scan Serial SN-0101"); // in the other warehouse
        Assert.Contains("not found", Phone.Do("enter Scan Serial"));
        Phone.Do("type Scan Serial SN-0002");
        Phone.Do("enter Scan Serial");
        TapAndWait("Close", "Qty to Pick");
        TapAndWait("Save", "A-01 | 1/1 | SCN-400");
        TapAndWait("Confirm pick", "(PickingPage)");

        Assert.Equal(1, Picked(4));
        Assert.Null(Store.One("SELECT * FROM serials WHERE serialno = 'SN-0002'"));
        // Picking deletes SN-0002's row, leaving 4 serial rows in warehouse 1, and SCN-400 at A-01
        // falls from 5 to 4.
        Assert.Equal(4, Store.Rows("SELECT * FROM serials WHERE whid = 1").Count);
        Assert.Equal(4, Stock(4, 2));
    }

    [Fact]
    public void PicksASerializedLineInTwoParts()
    {
        Store.Exec("UPDATE orderitem SET quantity = 2 WHERE orderitemid = 4");
        Store.Exec("UPDATE allocation SET allocated = 2 WHERE orderitemid = 4");
        OpenOrder("CO-5002");
        TapAndWait("Claim", "Remove claim");
        foreach (var (serial, shown) in new[] { ("SN-0002", "A-01 | 1/2 | SCN-400"), ("SN-0003", "A-01 | 2/2 | SCN-400") })
        {
            TapAndWait("SCN-400", "Qty to Pick");
            Phone.Do("type Count 1");
            TapAndWait("Scan Serial Numbers", "Scan Serial #");
            Phone.Do("type Scan Serial " + serial);
            Phone.Do("enter Scan Serial");
            TapAndWait("Close", "Qty to Pick");
            TapAndWait("Save", shown); // the serial scanned now is enough for the one picked now
        }
        TapAndWait("Confirm pick", "(PickingPage)");
        Assert.Equal(2, Picked(4));
    }

    [Fact]
    public void OnlyTheClaimerPicksAnOrderAndCanRemoveTheClaim()
    {
        Store.Exec("UPDATE custorder SET claimerid = 2 WHERE orderid = 5001");
        OpenOrder("CO-5002");
        Phone.Do("back");
        Assert.DoesNotContain("CO-5001", Phone.WaitFor("CO-5002 |")); // claimed by the picker

        Phone.Do("tap \"CO-5002\"");
        Phone.WaitFor(" | 0/");
        // Tapping a line before claiming the order brings a "Could not claim" dialog.
        TapAndWait("GAD-200", "Could not claim");
        Phone.Do("tap OK");
        TapAndWait("Claim", "Remove claim");
        Assert.Equal(1, Claimer(5002));
        // Removing the claim sets claimerid back to 0 and shows the claim prompt again.
        TapAndWait("Remove claim", "=== Claim order");
        Assert.Equal(0, Claimer(5002));

        Phone.Do("tap Cancel");
        Store.Exec("UPDATE custorder SET claimerid = 2 WHERE orderid = 5002"); // another picker claims it meanwhile
        // Reopening an order someone else has claimed meanwhile is refused, and nothing is picked.
        TapAndWait("\"CO-5002\"", "already claimed by another user");
        TapAndWait("OK", "(PickingPage)");
        Assert.Equal(0, Picked(3));
    }

    [Fact]
    public void WithPartialOrdersTheOrdersKeptForOfflineSurviveOpeningTheListOffline()
    {
        OpenFromMenu("Settings");
        Phone.Do("toggle 3"); // partial orders
        Phone.Do("back");
        Phone.Do("tap Side menu");
        Phone.Do("tap Orders");
        Phone.WaitFor("CO-5001 |");
        // Lets the online save of the orders finish before the phone goes offline.
        WaitForQuietServer();
        Phone.Do("offline");
        for (int i = 0; i < 2; i++) // each opening saves the orders for offline use anew
        {
            Phone.Do("back");
            Phone.Do("tap Side menu");
            Phone.Do("tap Orders");
            Phone.WaitFor("CO-5001 |");
            WaitForQuietServer();
        }
    }

    [Fact]
    public void GoesHomeWhenTheNetworkIsLostWhilePicking()
    {
        OpenOrder("CO-5001");
        Phone.Do("offline");
        // Losing the network shows a dialog. Answering OK returns to the home page, and nothing
        // reaches the server as picked.
        Phone.Do("answer OK");
        Assert.Contains("Orders ready to pick", Phone.WaitFor("(ContentPage)"));
        Assert.Equal(0, Picked(1));
    }
}
