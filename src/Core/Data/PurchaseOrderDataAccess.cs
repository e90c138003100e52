/*
 * Reads purchase order headers and lines from the inventory connection. It records received
 * quantities, serial-free receipts and no-PO receipts, and gathers received items for sending on.
 * Each method that uses the connection holds the inherited locker. GetPurchaseOrder enriches lines
 * with user fields taken from the reference item master list. GetReceivableCounts combines
 * purchase order and transfer counts for the current warehouse.
 */
using Core.Rest;
using SQLite;

namespace Core.Data
{
    public class PurchaseOrderDataAccess :InventoryDataAccess
    {
        public static List<PurchaseOrderHeader> GetPurchaseOrderHeaders()
        {
            lock (locker)
            {
                return InventoryConn.Query<PurchaseOrderHeader>("select * from poheader");
            }
        }

        public static List<PurchaseOrderHeader> GetPurchaseOrderHeadersForWarehouse(int whid)
        {
            lock (locker)
            {
                return InventoryConn.Query<PurchaseOrderHeader>("select * from poheader where whid = ?", whid);
            }
        }

        /// <summary>
        /// Builds a PurchaseOrder from its header, which Get fetches and which throws if pohid is
        /// absent, and its poline rows. It then copies userfield1 to userfield5 from the matching
        /// item master. Only active items are loaded, so lines for inactive or unknown items keep
        /// their own user fields. Find is a linear scan for each line.
        /// </summary>
        public static PurchaseOrder GetPurchaseOrder(int pohid)
        {
            lock (locker)
            {
                var po = new PurchaseOrder();
                var poh = InventoryConn.Get<PurchaseOrderHeader>(pohid);
                po.MapHeaderFields(poh);
                var lines = InventoryConn.Query<PurchaseOrderLine>("select * from poline where pohid = ?", pohid);
                var itemMasters = ItemMasterDataAccess.GetItemMasters();
                foreach (var item in lines)
                {
                    var itemMaster = itemMasters.Find(x => x.imasterid == item.polimasterid);
                    if(itemMaster != null)
                    {
                        item.userfield1 = itemMaster.userfield1;
                        item.userfield2 = itemMaster.userfield2;
                        item.userfield3 = itemMaster.userfield3;
                        item.userfield4 = itemMaster.userfield4;
                        item.userfield5 = itemMaster.userfield5;
                    }
                }

                po.Items = lines;
                return po;
            }
        }

        /// <summary>
        /// SUM without grouping always produces exactly one row, so indexing [0] does not fail when
        /// the line has no received rows yet.
        /// </summary>
        public static double GetUnSavedDeliveredForPurchaseOrderItem(int polid)
        {
            lock (locker)
            {
                var data = InventoryConn.Query<ReceivedItem>("select sum(deliveredquantity) as deliveredquantity from receiveditem where polid = ?", polid);
                return data[0].deliveredquantity;
            }
        }

        /// <summary>
        /// Used when there is no expiry date. The expiry is stored as the fixed "0001-01-01
        /// 00:00:00" text and the delivery time as the current UTC time. Returns sqlite-net's
        /// inserted row count (1), or 0 when the insert throws.
        /// </summary>
        public static int SaveReceivedItem(PurchaseOrderLine item, double deliveredQuantity, decimal unitCost, int locationId, string lotNumber = "")
        {
            lock (locker)
            {
                var receivedItem = new ReceivedItem
                {
                    polid = item.polid,
                    pohid = item.pohid,
                    invlocationid = locationId,
                    delivereduom = item.poluom,
                    deliveredquantity = deliveredQuantity,
                    purchasedprice = unitCost,
                    datedelivered = $"{DateTime.UtcNow:yyyy-MM-dd HH:mm:ss}",
                    lotnumber = lotNumber,
                    expirydate = "0001-01-01 00:00:00"
                };
                try
                {
                    return InventoryConn.Insert(receivedItem);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    return 0;
                }
            }
        }

        /// <summary>
        /// Same as the other overload, but it stores the given expiry date in the same "yyyy-MM-dd
        /// HH:mm:ss" format as datedelivered.
        /// </summary>
        public static int SaveReceivedItem(PurchaseOrderLine item, double deliveredQuantity, decimal unitCost, int locationId, DateTime expiryDate, string lotNumber)
        {
            lock (locker)
            {
                var receivedItem = new ReceivedItem
                {
                    polid = item.polid,
                    pohid = item.pohid,
                    invlocationid = locationId,
                    delivereduom = item.poluom,
                    deliveredquantity = deliveredQuantity,
                    purchasedprice = unitCost,
                    datedelivered = $"{DateTime.UtcNow:yyyy-MM-dd HH:mm:ss}",
                    expirydate = $"{expiryDate:yyyy-MM-dd HH:mm:ss}",
                    lotnumber = lotNumber
                };
                try
                {
                    return InventoryConn.Insert(receivedItem);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    return 0;
                }
            }
        }

        /// <summary>
        /// Unlike SaveReceivedItem, insert errors are not caught here and reach the caller.
        /// </summary>
        public static int SaveReceivedNoPoItem(ReceivedNoPoItem receivedItem)
        {
            lock (locker)
            {
                return InventoryConn.Insert(receivedItem);
            }
        }

        public static int SaveReceivedReceiptNoPo(Receipt receipt)
        {
            lock (locker)
            {
                return InventoryConn.Insert(receipt);
            }
        }

        /// <summary>
        /// Each source falls back to an empty list on error, so one failing source still lets the
        /// other be counted. For example, 3 purchase orders and 2 transfer receives give "5".
        /// </summary>
        public static string GetReceivableCounts()
        {
            List<PurchaseOrderHeader> pos;
            try
            {
                pos = GetPurchaseOrderHeadersForWarehouse(App.LoggedInUser.whid);
            }
            catch (Exception)
            {
                pos = new List<PurchaseOrderHeader>();
            }

            List<TransferOrderReceive> transfers;
            try
            {
                transfers = TransferOrderReceiveDataAccess.GetTransferOrderReceives(App.Settings.lastcompanyid, App.LoggedInUser.whid);
            }
            catch (Exception)
            {
                transfers = new List<TransferOrderReceive>();
            }
            return (pos.Count + transfers.Count).ToString();
        }

        /// <summary>
        /// The left join gives one row per serial on a line, so a line with two serials appears
        /// twice. Lines without serials get an empty serial number and location 0. Returns null,
        /// not an empty list, when the query fails.
        /// </summary>
        public static List<ReceivedItemForRest> GetReceivedItems()
        {
            lock (locker)
            {
                try
                {
                    return InventoryConn.Query<ReceivedItemForRest>(@"select ri.*, ifnull(rs.serialno, '') as serialno 
                        ,ifnull(rs.invlocationid, 0) as serialinvlocationid from receiveditem ri left join receivedserial rs on 
                        ri.polid = rs.polid");
                }
                catch(Exception)
                {
                    return null;
                }
            }
        }

        public static List<Receipt> GetReceipts()
        {
            lock (locker)
            {
                return InventoryConn.Query<Receipt>("select * from receipt");
            }
        }

        /// <summary>
        /// Reads the receiveditem and receivedserial tables filtered by receipt. Without ifnull,
        /// unmatched rows carry null serial fields.
        /// </summary>
        public static List<ReceivedNoPoItemForRest> GetReceivedNoPoItemsForReceipt(int receiptId)
        {
            lock (locker)
            {
                return InventoryConn.Query<ReceivedNoPoItemForRest>(@"select rnpi.*, rnps.serialno
                    ,rnps.invlocationid as serialinvlocationid from receiveditem rnpi left join 
                    receivedserial rnps on rnpi.polid = rnps.polid where rnpi.receiptid = ?", receiptId);
            }
        }
    }
}
