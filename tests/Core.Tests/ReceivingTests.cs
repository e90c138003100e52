/*
 * Covers receiving against purchase orders, transfer orders and deliveries without a purchase
 * order: partial receipts, lots with expiry, serials, boxes, offline receipts and a failed upload.
 * A receipt is posted at Accept Delivery; the tests then read poline.delivered,
 * orderitem.delivered, the header's closed or completed flag and invitems stock on the server. A
 * receipt also leads the phone to download the server's inventory database. WaitForSync compares
 * the phone's local version with the server's before a test reopens an order, so the reopened
 * screen reflects the server.
 */
using Core.Data;
using Xunit;

namespace Core.Tests;

public class ReceivingTests : AppSession
{
    // Seed: PO-1001 (pohid 1001) has WID-100 (item 1, 10) and MLK-300 (item 3, 12, lot and expiry); PO-1002 has
    // SCN-400 (item 4, serialized, 2) and BLT-500 (item 5, 2 BOX of 50). TO 3002 from North Depot is shipped:
    // GAD-200 (order item 9, 5) and WID-100 (10, 3); TO 3003 is not. Locations: A-01 2, A-02 3, B-01 4.
    double Stock(int item, int location, string lot = "") =>
        Store.One("SELECT ifnull(sum(stockquantity), 0) q FROM invitems WHERE whid = 1 AND imasterid = ? AND invlocationid = ? AND lotnumber = ?", item, location, lot).Dbl("q");

    /// <summary>
    /// delivered adds up across receipts: 4 at first, then the remaining 6, makes 10.
    /// </summary>
    double Delivered(int polid) => Store.One("SELECT delivered FROM poline WHERE polid = ?", polid).Dbl("delivered");

    // Waits until the phone has downloaded the server's latest inventory database (after an upload or a receipt).
    void WaitForSync()
    {
        // The loop ends when the phone's local version equals the server's version read through
        // Store.Run. Each pass fails the test once 30 seconds have passed.
        for (var until = DateTime.UtcNow.AddSeconds(30); InventoryDataAccess.GetVersion() != Store.Run(false, () => Store.Version("inventory")); Thread.Sleep(100))
            Assert.True(DateTime.UtcNow < until, "the phone did not download the new inventory database");
    }

    [Fact]
    public void ReceivesAPurchaseOrderInPartsWithLotsAndLocationsThenClosesIt()
    {
        string screen = OpenFromMenu("Receiving");
        Assert.Contains("PO # PO-1001 | Acme Supplies", screen);
        Assert.Contains("PO # PO-1002 | Northwind Traders", screen);
        Assert.DoesNotContain("PO-2001", screen); // another warehouse's

        Assert.Contains("A-01 | 0/10 | WID-100 | Blue widget | UOM: Each", Phone.Do("tap PO-1001"));
        Phone.Do("tap Scan or search items");
        Phone.Do("scan 012345000100"); // the widget's own barcode finds its line
        Phone.WaitFor("(PopupElement)");
        Phone.Do("type Count 4");
        // The line's location changes from A-01 to A-02, so the 4 widgets land there: 20 + 4 = 24.
        Phone.Do("type Location A-02");
        Phone.Do("tap A-02");
        Assert.Contains("A-02 | 4/10 | WID-100", Phone.Do("tap Save"));
        Phone.Do("tap 0/12");
        Phone.Do("type Count 12");
        // A lot-tracked line takes a lot number and an expiry with its count.
        Phone.Do("type Lot L200");
        Phone.Do("pick Expiry 2027-09-30");
        Assert.Contains("B-01 | 12/12 | MLK-300", Phone.Do("tap Save"));
        Phone.Do("tap Accept Delivery");
        Phone.WaitFor("(ReceivePage)");

        Assert.Equal(4, Delivered(1));
        Assert.Equal(12, Delivered(2));
        Assert.Equal(24, Stock(1, 3));
        Assert.Equal(12, Stock(3, 4, "L200"));
        Assert.Equal("2027-09-30 00:00:00", Store.One("SELECT expirydate FROM invitems WHERE lotnumber = 'L200'").Str("expirydate"));
        // A partial receipt leaves the purchase order open.
        Assert.Equal(0, Store.One("SELECT closed FROM poheader WHERE pohid = 1001").Int("closed"));

        // reopened after the sync: what was received stays received (poline.delivered)
        WaitForSync();
        screen = Phone.Do("tap PO-1001");
        Assert.Contains("| 4/10 | WID-100", screen);
        Assert.Contains("| 12/12 | MLK-300", screen);
        // Quick Receive fills in the remaining 6 widgets at the line's own location A-01 (50 + 6 =
        // 56), and receiving everything closes the order.
        Phone.Do("tap Quick Receive");
        Phone.Do("tap OK");
        Phone.Do("tap Accept Delivery");
        Phone.WaitFor("(ReceivePage)");

        Assert.Equal(10, Delivered(1));
        Assert.Equal(1, Store.One("SELECT closed FROM poheader WHERE pohid = 1001").Int("closed"));
        Assert.Equal(56, Stock(1, 2));
        WaitForSync();
        // After the second sync, Quick sync reloads the list, and the closed order is no longer in
        // it.
        Phone.Do("tap Quick sync");
        Assert.DoesNotContain("PO-1001", Phone.WaitFor("TO# 3002"));
    }

    [Fact]
    public void ReceivesSerialsAndBoxesOfAPurchaseOrder()
    {
        OpenFromMenu("Receiving");
        Phone.Do("tap PO-1002");
        Phone.Do("tap Handheld scanner");
        Phone.Do("type Count 2");
        Phone.Do("tap Scan Serial Numbers");
        Phone.Do("tap Scan Serial #");
        Assert.Contains("Serial Number already scanned", Phone.Do("scan SN-0001")); // in stock already
        Phone.Do("scan SN-9001");
        Phone.Do("tap Close");
        Assert.Contains("Scan 1 ", Phone.Do("tap Save")); // one more serial
        Phone.Do("tap OK");
        Phone.Do("tap Scan Serial Numbers");
        Phone.Do("tap Scan Serial #");
        Phone.Do("scan SN-9002");
        Phone.Do("tap Close");
        Assert.Contains("| 2/2 | SCN-400", Phone.Do("tap Save"));
        Phone.Do("tap UOM: BOX");
        // One BOX counts as 1 of the line's 2, but it adds 50 units to stock.
        Phone.Do("type Count 1");
        Assert.Contains("| 1/2 | BLT-500", Phone.Do("tap Save"));
        Phone.Do("tap Accept Delivery");
        Phone.WaitFor("(ReceivePage)");

        Assert.Equal(2, Delivered(3));
        Assert.Equal(1, Delivered(4));
        // SCN-400 at A-01 goes from 5 to 7, one unit per new serial.
        Assert.Equal(5 + 2, Stock(4, 2));
        Assert.Equal(400 + 50, Stock(5, 4)); // a box holds 50
        Assert.Equal(2, Store.Rows("SELECT * FROM serials WHERE serialno IN ('SN-9001', 'SN-9002') AND whid = 1 AND invlocationid = 2").Count);
        Assert.Equal(0, Store.One("SELECT closed FROM poheader WHERE pohid = 1002").Int("closed"));
    }

    [Fact]
    public void ReceivesAShippedTransferOrderInPartsOnceEach()
    {
        Assert.Contains("TO# 3003 | North Depot", OpenFromMenu("Receiving")); // the transfer orders the login saved
        Assert.Contains("TO# 3002 | North Depot", Phone.Render());
        Phone.Do("tap TO# 3003");
        Phone.WaitFor("Long-life milk 1L");
        Assert.Contains("Awaiting Shipment from the origin Warehouse", Phone.Do("tap Long-life milk 1L")); // not shipped
        Phone.Do("tap OK");
        Phone.Do("back");

        Phone.Do("tap TO# 3002");
        Phone.Do("tap 0/5");
        Phone.Do("type Count 2");
        // 2 of the 5 GAD-200 go to A-02 (30 → 32), and the transfer order stays incomplete.
        Assert.Contains("A-02 | 2/5 | GAD-200", Phone.Do("tap Save"));
        Phone.Do("tap Accept Delivery");
        Phone.WaitFor("(ReceivePage)");
        Assert.Equal(2, Store.One("SELECT delivered FROM orderitem WHERE orderitemid = 9").Dbl("delivered"));
        Assert.Equal(30 + 2, Stock(2, 3));
        Assert.Equal(0, Store.One("SELECT completed FROM transferorder WHERE orderid = 3002").Int("completed"));

        // the sync after the receipt does not send it again; the rest completes the order
        WaitForSync();
        Assert.Contains("A-02 | 2/5 | GAD-200", Phone.Do("tap TO# 3002"));
        Phone.Do("tap Quick Receive");
        Phone.Do("tap OK");
        Phone.Do("tap Accept Delivery");
        // Receiving the rest brings each line to its full quantity (5 and 3), completes the
        // transfer order and removes it from the list.
        Assert.DoesNotContain("TO# 3002", Phone.WaitFor("(ReceivePage)"));
        WaitForSync();
        Assert.Equal(5, Store.One("SELECT delivered FROM orderitem WHERE orderitemid = 9").Dbl("delivered"));
        Assert.Equal(3, Store.One("SELECT delivered FROM orderitem WHERE orderitemid = 10").Dbl("delivered"));
        Assert.Equal(30 + 5, Stock(2, 3));
        Assert.Equal(50 + 3, Stock(1, 2));
        Assert.Equal(1, Store.One("SELECT completed FROM transferorder WHERE orderid = 3002").Int("completed"));
    }

    // Offline, receives 2 of the 5 GAD-200 of TO 3002 (kept on the phone).
    void ReceiveTwoGadgetsOffline()
    {
        OpenFromMenu("Receiving");
        Phone.Do("offline");
        Phone.Do("tap TO# 3002");
        Phone.Do("tap 0/5");
        Phone.Do("type Count 2");
        Phone.Do("tap Save");
        Phone.Do("tap Accept Delivery");
        Phone.WaitFor("(ReceivePage)");
    }

    [Fact]
    public void APartOfATransferOrderReceivedOfflineIsSentOnce()
    {
        ReceiveTwoGadgetsOffline();

        Phone.Do("online");
        // Once the queued receipt first lands, waiting for the sync and for a quiet server gives
        // any repeat send time to happen; delivered must still be exactly 2.
        Until(() => Store.One("SELECT delivered FROM orderitem WHERE orderitemid = 9").Dbl("delivered") > 0);
        WaitForSync();
        WaitForQuietServer();
        Assert.Equal(2, Store.One("SELECT delivered FROM orderitem WHERE orderitemid = 9").Dbl("delivered"));
        Assert.Equal(30 + 2, Stock(2, 3));
    }

    [Fact]
    public void AReceiptMadeOfflineBeforeALogoutIsSentAtTheNextLogin()
    {
        ReceiveTwoGadgetsOffline();
        Phone.Do("back");
        Phone.Do("tap Side menu");
        // Logging out while the receipt is still queued on the phone must not lose it; the next
        // online login sends it.
        Phone.Do("tap Logout");

        Phone.Do("online");
        LogIn("admin", "admin123");
        Until(() => Store.One("SELECT delivered FROM orderitem WHERE orderitemid = 9").Dbl("delivered") == 2);
    }

    [Fact]
    public void ReceivesADeliveryWithoutAPurchaseOrder()
    {
        OpenFromMenu("Receiving");
        Phone.Do("tap Receive Without PO");
        Assert.Contains("Entry Receipt no", Phone.Do("tap Next")); // a supplier first
        Phone.Do("pick Supplier Acme Supplies");
        Phone.Do("type Receipt R-77");
        Assert.Contains("(ReceiveWOPOGeneralPage)", Phone.Do("tap Next"));
        Phone.Do("type Search WID-100");
        Phone.Do("enter Search");
        Phone.Do("type Count 7");
        Phone.Do("tap Save");
        Phone.Do("type Search WID-100");
        Phone.Do("enter Search");
        Phone.Do("type Count 3");
        // 7 + 3 of WID-100 merge into one line of 10, as the summary screen shows.
        Phone.Do("tap Save"); // the same item again: added to its line
        Phone.Do("type Search MLK-300");
        Phone.Do("enter Search");
        Phone.Do("type Count 6");
        Phone.Do("tap Save");
        Phone.Do("tap Next");
        Assert.Contains("Missing", Phone.Do("tap Accept delivery")); // the milk's lot
        Phone.Do("tap OK");
        Phone.Do("tap Previous");
        Phone.Do("tap Long-life milk 1L");
        // The milk line without a lot is removed and added again, this time with lot L300 and an
        // expiry.
        Phone.Do("tap Remove");
        Phone.Do("type Search MLK-300");
        Phone.Do("enter Search");
        Phone.Do("type Count 6");
        Phone.Do("type Lot number L300");
        Phone.Do("pick 2 2027-05-31");
        Phone.Do("tap Save");
        Phone.Do("type Search SCN-400");
        Phone.Do("enter Search");
        // One SCN-400 comes in with the new serial SN-7001.
        Phone.Do("type Count 1");
        Phone.Do("tap Scan Serial");
        Phone.Do("tap Scan Serial #");
        Phone.Do("scan SN-7001");
        Phone.Do("tap Close");
        Phone.Do("tap Save");
        string screen = Phone.Do("tap Next");
        Assert.Contains("R-77", screen);
        Assert.Contains("| QTY: 10 | WID-100", screen);
        Assert.Contains("B-01 | QTY: 6 | MLK-300 | Long-life milk 1L | EXP. 05/31/2027 | Lot number: L300", screen);
        Phone.Do("tap Accept delivery");
        Phone.WaitFor("(ReceivePage)");

        // Expected stocks: A-01 widgets 50 + 10, the new lot L300 at B-01 with 6, and SCN-400 at
        // A-01 5 + 1.
        Assert.Equal(50 + 10, Stock(1, 2));
        Assert.Equal(6, Stock(3, 4, "L300"));
        Assert.Equal(5 + 1, Stock(4, 2));
        Assert.NotNull(Store.One("SELECT * FROM serials WHERE serialno = 'SN-7001' AND whid = 1 AND invlocationid = 2"));
    }

    [Fact]
    public void AReceiptTheServerCannotTakeStaysOnThePhone()
    {
        OpenFromMenu("Receiving");
        Phone.Do("tap PO-1001");
        Phone.Do("tap Quick Receive");
        Phone.Do("tap OK");
        Server.StopAsync().Wait(); // the phone still believes it is online
        Phone.Do("tap Accept Delivery");
        Phone.WaitFor("(ReceivePage)");
        Phone.Settle();
        // The failed post leaves the receipt in the phone's change queue, so the change count
        // stays above 0.
        Assert.True(InventoryDataAccess.GetChangesCount() > 0);
    }

    [Fact]
    public void LeavingReceiveWithoutPOKeepsTheOtherPagesMessages()
    {
        OpenFromMenu("Receiving");
        Phone.Do("tap Receive Without PO");
        Phone.Do("back");
        Phone.Do("back");
        Phone.Do("tap Side menu");
        Phone.Do("tap View inventory");
        Phone.Do("tap Change Warehouse");
        // Several lines can carry the warehouse name; the test taps the last such line by its
        // Number.
        Phone.Do("tap " + Phone.Lines().Last(l => l.Text == "North Depot").Number);
        Phone.Do("tap Ok");
        Phone.Do("back");
        Assert.Contains("North Depot", Phone.WaitFor("North Depot")); // the home page heard of the change
    }
}
