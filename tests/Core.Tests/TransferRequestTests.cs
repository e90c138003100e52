/*
 * End-to-end tests of the warehouse transfer request screen. Each test drives the phone UI through
 * scripted taps, typing, scans and swipes, then checks the server database through Store queries
 * and the phone's local storage through the data-access classes. One test creates, edits and
 * cancels a manual request, and checks that order 3002 refuses both cancel and edit. Another holds
 * a request on the phone while offline and sends it on reconnect, and the last builds a request
 * automatically from par levels.
 */
using Core.Data;
using Xunit;

namespace Core.Tests;

public class TransferRequestTests : AppSession
{
    /// <summary>
    /// Reads the server's transfer lines for one order, sorted by item id so the results compare in
    /// a fixed order.
    /// </summary>
    List<global::Server.Row> Lines(int orderId) =>
        Store.Rows("SELECT imasterid, quantity FROM orderitem WHERE ordertype = 'TO' AND orderid = ? ORDER BY imasterid", orderId);

    /// <summary>From the request list: a manual request from North Depot with GAD-200 searched, added and set to a quantity.</summary>
    string RequestGadgets(int quantity, string notes)
    {
        Phone.Do("tap Request transfer");
        Phone.Do("tap Manually");
        Phone.Do("tap North Depot");
        Phone.Do("tap Submit");
        Phone.Do("tap Scan or search items");
        Phone.Do("type Scan or search items GAD");
        // Tapping before the filter applies could hit an entry in the stale, unfiltered list.
        Until(() => !Phone.Render().Contains("BLT-500")); // the list narrows to what was typed
        Phone.Do("tap GAD-200");
        // The first tap adds the item at quantity 0, and the second tap opens it so the count can
        // be entered.
        Phone.WaitFor("GAD-200 | Steel gadget | Request: 0");
        Phone.Do("tap GAD-200");
        Phone.Do("type Count " + quantity);
        // The screen is captured before the notes are typed, so callers can assert the item line
        // with its request and stock figures.
        string screen = Phone.Do("tap Save");
        Phone.Do("type Notes: " + notes);
        return screen;
    }

    [Fact]
    public void RequestsEditsAndCancelsATransferOrder()
    {
        OpenFromMenu("Request Warehouse Transfer");
        Assert.Contains("GAD-200 | Steel gadget | Request: 5 | In stock: 30 | Origin: 8", RequestGadgets(5, "Need gadgets"));
        Phone.Do("tap Scan or search items");
        Phone.Do("scan 012345000100"); // WID-100 by its UPC, left at 0: not requested
        Phone.WaitFor("WID-100 | Blue widget | Request: 0");
        Phone.Do("tap Submit");

        var order = Store.One("SELECT * FROM transferorder WHERE notes = 'Need gadgets'");
        Assert.Equal((2, 1, 1), (order.Int("originwhid"), order.Int("destwhid"), order.Int("preparedby")));
        int id = order.Int("orderid");
        // WID-100 was left at 0 and so produces no line: only GAD-200 (item 2) is stored, with 5.
        Assert.Equal([(2, 5.0)], Lines(id).Select(l => (l.Int("imasterid"), l.Dbl("quantity"))));
        Phone.WaitFor($"Transfer Number: | {id} | Required by");

        // Edit opens the header first, and Submit on the header moves on to the item screen with
        // the saved notes filled in.
        Phone.Do($"swipe \"{id}\" Edit");
        Phone.Do("pick Required by 2027-01-15");
        Assert.Contains("Notes:: Need gadgets", Phone.Do("tap Submit"));
        Phone.Do("tap GAD-200");
        Phone.Do("type Count 7");
        Phone.Do("tap Save");
        Phone.Do("type Notes: More gadgets");
        Phone.Do("tap Submit");
        Phone.WaitFor($"{id} | Required by | 01/15/2027");
        order = Store.One("SELECT * FROM transferorder WHERE orderid = ?", id);
        // The picked date is stored at midnight, while the list shows it as 01/15/2027.
        Assert.Equal(("More gadgets", "2027-01-15 00:00:00"), (order.Str("notes"), order.Str("requiredby")));
        Assert.Equal(7, Lines(id).Single().Dbl("quantity"));

        Phone.Do($"swipe \"{id}\" Cancel");
        Phone.Do("tap Yes");
        Until(() => !Phone.Render().Contains($"| {id} |"));
        Assert.True(Store.One("SELECT cancelled FROM transferorder WHERE orderid = ?", id).Bool("cancelled"));
        // A cancelled order must leave no allocation rows on any of its lines.
        Assert.Null(Store.One("SELECT 1 FROM allocation a JOIN orderitem oi ON oi.orderitemid = a.orderitemid WHERE oi.orderid = ?", id));

        Phone.Do("swipe \"3002\" Cancel"); // shipped already: the server refuses
        Assert.Contains("The transfer order is already being picked", Phone.Do("tap Yes"));
        Phone.Do("tap OK");
        // The refusal must leave the cancelled flag unset.
        Assert.False(Store.One("SELECT cancelled FROM transferorder WHERE orderid = 3002").Bool("cancelled"));

        Phone.Do("swipe \"3002\" Edit"); // and it refuses an edit the same way
        Phone.Do("tap Submit");
        Phone.Do("type Notes: Too late");
        Assert.Contains("The transfer order is already being picked", Phone.Do("tap Submit"));
        Phone.Do("tap OK");
        Assert.NotEqual("Too late", Store.One("SELECT notes FROM transferorder WHERE orderid = 3002").Str("notes"));
    }

    [Fact]
    public void OfflineRequestsWaitOnThePhoneAndGoOutOnReconnect()
    {
        OpenFromMenu("Request Warehouse Transfer");
        Phone.Do("offline");
        RequestGadgets(5, "Offline gadgets");
        // With no server number yet, the order shows "--", and that marker is what the swipe
        // targets.
        Assert.Contains("Transfer Number: | -- |", Phone.Do("tap Submit"));
        Phone.Do("swipe \"--\" Edit");
        Phone.Do("tap Submit");
        Phone.Do("tap GAD-200");
        Phone.Do("type Count 8");
        Phone.Do("tap Save");
        Phone.Do("tap Submit");
        // The offline request sits in local storage with the edited quantity 8, and none of it has
        // reached the server yet.
        var saved = TransferOrderRequestDataAccess.GetTransferOrderRequests().Single();
        Assert.Equal(("Offline gadgets", 8.0), (saved.notes, saved.items.Single().quantity));
        Assert.Null(Store.One("SELECT 1 FROM transferorder WHERE notes = 'Offline gadgets'"));
        Phone.Do("back");
        Phone.Do("tap Side menu");
        Phone.Do("tap Cycle Count");
        Phone.Do("tap B-01");
        Phone.Do("tap Yes"); // claiming a count sends the work that waits on the phone: still offline, the request stays

        Phone.Do("online");
        // Until polls, because sending the request after reconnecting finishes in the background.
        Until(() => Store.One("SELECT 1 FROM transferorder WHERE notes = 'Offline gadgets'") != null);
        int id = Store.One("SELECT orderid FROM transferorder WHERE notes = 'Offline gadgets'").Int("orderid");
        Assert.Equal(8, Lines(id).Single().Dbl("quantity"));
        // The local copy is removed only once the order has been sent.
        Until(() => TransferOrderRequestDataAccess.GetTransferOrderRequests().Count == 0);
        Until(() => TransferOrderReceiveDataAccess.GetOfflineTransferOrderReceives(1).Any(o => o.TransferOrderId == 3003)); // fetched on reconnect
    }

    [Fact]
    public void AutomaticRequestListsTheItemsUnderParLevel()
    {
        // With par 100 and 70 in stock, the auto request should ask for 100 - 70 = 30 of item 1.
        Store.Exec("UPDATE itemmasterwh SET parlevel = 100 WHERE imasterid = 1 AND warehouseid = 1"); // 70 in stock at Main
        OpenFromMenu("Request Warehouse Transfer");
        Phone.Do("tap Request transfer");
        Phone.Do("tap Auto");
        Phone.Do("tap North Depot");
        string screen = Phone.Do("tap Submit");
        Assert.Contains("WID-100 | Blue widget | Request: 30 | In stock: 70 | Origin: 15", screen);
        // GAD-200 is not under its par, so it must not be listed.
        Assert.DoesNotContain("GAD-200", screen);
        Phone.Do("tap Submit");

        Phone.WaitFor("Transfer Number:");
        // Only the newly created order has an id above 3003.
        var order = Store.One("SELECT * FROM transferorder WHERE orderid > 3003");
        Assert.Equal((2, 1), (order.Int("originwhid"), order.Int("destwhid")));
        Assert.Equal([(1, 30.0)], Lines(order.Int("orderid")).Select(l => (l.Int("imasterid"), l.Dbl("quantity"))));
    }
}
