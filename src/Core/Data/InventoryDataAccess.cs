/*
 * Holds the single static SQLite connection to a per-company inventory database, along with the
 * lock object that derived data-access classes such as CycleCountDataAccess share. The connection
 * opens lazily, from the constructor or through ResetConnection when GetVersion finds it null, and
 * it is swapped or closed under the lock. Query methods aggregate invitems rows by item master, or
 * by location, lot, expiry and serial, and map them into REST models; list views page 100 grouped
 * items at a time ordered by SKU. Pending offline changes live in nine sync tables that
 * GetChangesCount counts and PurgeChanges empties. CreateSlimDatabase copies the database file and
 * drops the bulky tables from the copy.
 */
using Core.Rest;


namespace Core.Data
{
    public class InventoryDataAccess
    {
        /// <summary>
        /// Every method that takes this lock, including those in derived classes, talks to the
        /// connection one at a time.
        /// </summary>
        protected static object locker = new object();
        /// <summary>
        /// Shared by all instances and derived classes. It is null until the constructor,
        /// GetVersion or ResetConnection opens it, and null again after CloseConnection.
        /// </summary>
        protected static SQLite.SQLiteConnection InventoryConn;

        /// <summary>
        /// Opens the connection only when none exists, so later instances reuse the open
        /// connection.
        /// </summary>
        public InventoryDataAccess()
        {
            if (InventoryConn == null)
                InventoryConn = new(GetDatabasePath(), false);

        }

        #region BOTH STANDARD AND SLIM
        public static string GetDatabasePath(bool isSlim = false)
        {
            string dbName = isSlim ? "zen_inventory_slim.sqlite" : "zen_inventory.sqlite";

            var companyFolder = App.Settings.lastcompanyid.ToString();

            var appFolder = FileSystem.AppDataDirectory;
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(appFolder, companyFolder));

            return System.IO.Path.Combine(appFolder, companyFolder, dbName);
        }

        /// <summary>
        /// CreateTable creates each model's table if it is missing and adds columns that an
        /// existing table lacks. This needs an already open connection, because it neither opens
        /// one nor takes the lock.
        /// </summary>
        public static void CreateTables()
        {
            InventoryConn.CreateTable<AlroRel.Models.CustomerOrder>();
            InventoryConn.CreateTable<AlroRel.Models.CustomerOrderItems>();
            InventoryConn.CreateTable<AlroRel.Models.CustomerOrderStatus>();
            InventoryConn.CreateTable<AlroRel.Models.CycleCount>();
            InventoryConn.CreateTable<AlroRel.Models.CycleCountItem>();
            InventoryConn.CreateTable<AlroRel.Models.CycleCountLocation>();
            InventoryConn.CreateTable<InvItem>();
            InventoryConn.CreateTable<AlroRel.Models.ItemMovement>();
            InventoryConn.CreateTable<AlroRel.Models.ItemSerial>();
            InventoryConn.CreateTable<AlroRel.Models.ItemStockChange>();
            InventoryConn.CreateTable<PickedItem>();
            InventoryConn.CreateTable<PurchaseOrderHeader>();
            InventoryConn.CreateTable<PurchaseOrderLine>();
            InventoryConn.CreateTable<ReceivedItem>();
            InventoryConn.CreateTable<ReceivedSerial>();
            InventoryConn.CreateTable<AlroRel.Models.Serial>();
            InventoryConn.CreateTable<ReceivedNoPoItem>();
            InventoryConn.CreateTable<ReceivedNoPoSerial>();
            InventoryConn.CreateTable<Receipt>();
            InventoryConn.CreateTable<AlroRel.Models.SyncItem>();

        }

        /// <summary>
        /// Creates only the no-PO receiving and receipt tables, which are a subset of those in
        /// CreateTables.
        /// </summary>
        public static void CreateTablesNew()
        {
            InventoryConn.CreateTable<ReceivedNoPoItem>();
            InventoryConn.CreateTable<ReceivedNoPoSerial>();
            InventoryConn.CreateTable<Receipt>();
        }

        /// <summary>
        /// user_version is the integer SQLite keeps in the database header. A failure returns 0,
        /// the same value a database gets when no version was ever set.
        /// </summary>
        public static int GetVersion()
        {
            try
            {
                // Reopens a closed connection, so the version can be read even after
                // CloseConnection.
                if (InventoryConn == null)
                    ResetConnection();

                lock (locker)
                    return InventoryConn.ExecuteScalar<int>("PRAGMA user_version");
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// The new connection is assigned before the old one is closed, so InventoryConn is never
        /// null during the swap. Any exception from closing the old connection is discarded.
        /// </summary>
        public static void ResetConnection()
        {
            lock (locker)
            {
                var old = InventoryConn;
                InventoryConn = new(GetDatabasePath(), false);

                try
                {
                    old?.Close();
                }
                catch (Exception e)
                {

                }
            }
        }

        /// <summary>
        /// Setting the field to null lets GetVersion or the constructor open a fresh connection
        /// later.
        /// </summary>
        public static void CloseConnection()
        {
            if (InventoryConn != null)
            {
                lock (locker)
                {
                    InventoryConn.Close();
                    InventoryConn = null;
                }
            }
        }
        #endregion

        #region INVITEM
        /// <summary>
        /// Runs one aggregate query for each warehouse item master record, so the cost grows with
        /// the length of the list.
        /// </summary>
        public static List<InvItem> GetInventoryBelowParLevelForWarhouse(List<ItemMasterWh> itemMasterWhs)
        {
            List<InvItem> belowParItems = new List<InvItem>();
            
            lock (locker)
            {
                foreach(var item in itemMasterWhs)
                {
                    var invItems = InventoryConn.Query<InvItem>(
                    $"select *, sum(stockquantity) as instock from invitems where whid = {item.warehouseid} and imasterid = {item.imasterid} group by imasterid having instock < {item.parlevel}");
                    if (invItems.Count > 0)
                    {
                        invItems[0].parlevel = item.parlevel;
                        // For example, par 10 with rows holding 3 and 1 gives instock 4 and a
                        // requestCount of 6.
                        invItems[0].requestCount = invItems[0].parlevel - invItems[0].instock;
                        belowParItems.Add(invItems[0]);
                    }
                    else if (invItems.Count == 0 && item.parlevel > 0) {
                        InvItem invItem = new() { whid = item.warehouseid, imasterid = item.imasterid, parlevel = item.parlevel, requestCount = item.parlevel, instock = 0 };
                        belowParItems.Add(invItem);
                    }
                }
                
                return belowParItems;
            }
        }
        /// <summary>
        /// Sums only the rows with positive stock in the logged-in user's warehouse into a single
        /// InvItem. Returns null when no row qualifies or the query throws.
        /// </summary>
        public static InvItem? GetInvItemByItemMasterId(int imasterid)
        {
            InvItem? data = null;
            lock (locker)
            {
                try
                {

                    data = InventoryConn.Query<InvItem>(
                                    "select *, sum(stockquantity) as stockquantity from invitems where whid = ? and imasterid = ?  and stockquantity > 0 group by imasterid",
                                    App.LoggedInUser.whid, imasterid).FirstOrDefault();
                }
                catch (Exception e)
                {

                }
            }
            return data;
        }

        /// <summary>
        /// Adds up the current warehouse's stock for the item across every location not in the
        /// exclude list. A failure returns -1, which no non-negative sum can produce.
        /// </summary>
        public static int GetInvItemStockQtyForCurrentWarehouseExcludingLocations(int imasterid, List<int> excludeLocationIds)
        {
            lock (locker)
            {
                try
                {
                    string query = string.Format(
                        "select sum(stockquantity) as stockquantity from invitems where whid = {0} and imasterid = {1} and invlocationid not in ({2})",
                        App.LoggedInUser.whid, imasterid, string.Join(", ", excludeLocationIds));

                    return InventoryConn.ExecuteScalar<int>(query);
                }
                catch (Exception e)
                {
                    return -1;
                }
            }
        }


        /// <summary>
        /// Uses keyset paging. An empty lastSku returns the first 100 grouped items by SKU, and
        /// passing the last SKU of a page returns the next 100 with a greater SKU. The query runs
        /// on a thread-pool thread, which still takes the shared lock.
        /// </summary>
        public static async Task<ZenObservableCollection<InvItem>> GetInvItemsForCurrentWarehouse(string lastSku = "", bool includeMissingStock = true)
        {
            ZenObservableCollection<InvItem> invItems = new();
            return await Task.Run(() =>
            {
                lock (locker)
                {
                    string includeLastItemClause = string.IsNullOrEmpty(lastSku) ? "" : " and imastersku > ?";
                    
                    // The stock filter drops rows with zero or negative stock before summing, so
                    // the total counts positive rows only.
                    includeLastItemClause += includeMissingStock ? "" : " and stockquantity > 0";

                    invItems =
                        new ZenObservableCollection<InvItem>(InventoryConn.Query<InvItem>("select *, sum(stockquantity) as stockquantity from invitems where whid = ? " +
                                                                                                           includeLastItemClause + " group by imasterid order by imastersku asc limit 100", App.LoggedInUser.whid, lastSku));

                    return invItems;
                }
            });
        }

        public static ZenObservableCollection<InvItem> GetInvItemsForItemMasterUomId(int itemMasterUomId, bool includeMissingStock = true)
        {
            lock (locker)
            {
                // The itemMasterUomId argument is bound to the imasterid column. The result holds
                // at most one grouped item.
                var invItems = InventoryConn.Query<InvItem>("select *, sum(stockquantity) as stockquantity from invitems where whid = ? and imasterid = ? " + (includeMissingStock ? "" : " and stockquantity > 0") + " group by imasterid", App.LoggedInUser.whid, itemMasterUomId);
                return new ZenObservableCollection<InvItem>(invItems);

            }
        }

        /// <summary>
        /// Pages search results the same way as GetInvItemsForCurrentWarehouse, matching the text
        /// as a substring across SKU, UPC, UOM, description, user fields, location and category.
        /// </summary>
        public static async Task<ZenObservableCollection<InvItem>> GetFilteredInvItems(string text, string lastSku, bool includeMissingStock = true)
        {
            ZenObservableCollection<InvItem> invItems = new();
               var results = await Task.Run(() =>
               {
                   lock (locker)
                   {
                       // Numbered placeholders let one bound value appear in several places: ?1 is
                       // the warehouse, ?2 the search pattern used by every LIKE, and ?3 the last
                       // SKU, which goes unused when lastSku is empty.
                       string includeLastItemClause = string.IsNullOrEmpty(lastSku) ? "" : " and imastersku > ?3";

                       includeLastItemClause += includeMissingStock ? "" : " and stockquantity > 0";

                       string sql = "select *, sum(stockquantity) as stockquantity from invitems where whid = ?1  " +
                               "AND (imastersku LIKE ?2 OR imasterupc LIKE ?2 OR imasteruom LIKE ?2 " +
                               "OR imasterdesc LIKE ?2 OR userfield1 LIKE ?2 OR userfield2 LIKE ?2 " +
                               "OR userfield3 LIKE ?2 OR userfield4 LIKE ?2 OR userfield5 LIKE ?2 " +
                               "OR invlocationid LIKE ?2 OR category LIKE ?2 ) " + includeLastItemClause + 
                               " GROUP BY imasterid ORDER BY imastersku asc limit 100";

                       List<InvItem> items = InventoryConn.Query<InvItem>(sql,
                               App.LoggedInUser.whid, "%" + text + "%", lastSku);
                       invItems = new ZenObservableCollection<InvItem>(items);
                       return invItems;
                   }
               });
            invItems = results;
            return invItems;
        }
        #endregion

        #region Inv Stock
        /// <summary>
        /// Returns the summed stock for one item master in the given warehouse, or 0 when no row
        /// matches or the query fails.
        /// </summary>
        public static double GetInventoryFromWarehouse(int whid, int imasterid)
        {
            lock (locker)
            {
                try
                {
                    var invItem = InventoryConn.Query<InvItem>($"select *, sum(stockquantity) as instock from invitems where whid = {whid} and imasterid = {imasterid} group by imasterid").FirstOrDefault();                    
                    return  invItem.instock;
                    
                }
                catch (Exception e)
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Builds one entry per invitems row of the item in the current warehouse, and each row
        /// triggers a location-name lookup.
        /// </summary>
        public static List<Core.Rest.InventoryItemLocation> GetInventoryItemLocations(int imasterid)
        {
            List<Core.Rest.InventoryItemLocation> locations = new List<Core.Rest.InventoryItemLocation>();
            lock (locker)
            {
                var invItems = InventoryConn.Query<InvItem>($"select * from invitems where imasterid = {imasterid} and whid = {App.LoggedInUser.whid}");
                foreach(var item in invItems)
                {
                    var location = new Core.Rest.InventoryItemLocation();
                    location.LocationId = item.invlocationid.ToString();
                    location.Quantity = (int)item.stockquantity;
                    location.Location = LocationDataAccess.GetInvLocation(item.invlocationid).ilname;
                    location.ExpiryDate = location.ExpiryDate;
                    locations.Add(location);
                }
            }
            // LocationId is a string, so the sort is by text: "10" comes before "9".
            locations = locations.OrderBy(items=>items.LocationId).ToList();
            return locations;
        }
        /// <summary>
        /// Grouping by item master, lot, expiry and location yields one entry per combination with
        /// its stock summed. The item master is fetched once per group to fill in SKU, description
        /// and user fields.
        /// </summary>
        public static List<Core.Rest.InventoryItem> GetInventoryItems()
        {
            List<Core.Rest.InventoryItem> items = new List<Core.Rest.InventoryItem>();


            lock (locker)
            {
                var invItems = InventoryConn.Query<InvItem>($"select ii.*, sum(ii.stockquantity) as stockquantity " +
                               $"from invitems ii " +
                               $"where ii.whid = {App.LoggedInUser.whid} " +
                               $"group by ii.imasterid, ii.lotnumber, expirydate, ii.invlocationid");

                foreach (var item in invItems)
                {
                    var invItem = new Core.Rest.InventoryItem();
                    ItemMaster master = ItemMasterDataAccess.GetItemMasterById(item.imasterid);
                    invItem.IMasterId = item.imasterid;
                    invItem.SKU = master.imastersku;
                    invItem.Description = master.imasterdesc;
                    invItem.Category = master.imastercategory;
                    invItem.UOM = item.deliveryuom;
                    invItem.Userfield1 = master.userfield1;
                    invItem.Userfield2 = master.userfield2;
                    invItem.Userfield3 = master.userfield3;
                    invItem.Userfield4 = master.userfield4;
                    invItem.Userfield5 = master.userfield5;
                    invItem.LocationId = item.invlocationid;
                    invItem.TargetLocationId = item.targetlocationid;
                    invItem.InStock = item.stockquantity;
                    invItem.ExpirationDate = item.expirydate;
                    invItem.LotNumber = item.lotnumber;
                    invItem.UPC = master.imasterupc;
                    invItem.ItemMaster = master;

                    items.Add(invItem);
                }
            }
            // Sorts by SKU after the lock is released, since the sort needs no database access.
            items = items.OrderBy(items => items.SKU).ToList();
            return items;
        }


        /// <summary>
        /// First throws when no row matches, and that exception is caught, so null is returned for
        /// a missing id.
        /// </summary>
        public static InvItem GetInvItemByInvItemId(int invItemId)
        {
            InvItem? data = null;
            lock (locker)
            {
                try
                {
                    data = InventoryConn.Query<InvItem>($"select * from invitems where invitemid = {invItemId}").First();
                }
                catch (Exception e)
                {

                }
            }
            return data;
        }

        /// <summary>
        /// Lists stock-adjust candidates in the current warehouse, skipping rows that are picked,
        /// shipped, in limbo or leaked. An imasterid of 0 drops the item filter and returns every
        /// item.
        /// </summary>
        public static List <Core.Rest.InventoryStockAdjustItem> GetSplitLocationInvItems(int imasterid = 0)
        {
            List<Core.Rest.InventoryStockAdjustItem> items = new List<Core.Rest.InventoryStockAdjustItem>();
            lock (locker)
            {
                var invItems = InventoryConn.Query<InvItem>($"select distinct ii.* , sum(ii.stockquantity) as instock, ifnull(s.serialno,'') as serialno, ii.expirydate as expirydate " +
                               $"from invitems ii " +
                               $"left join serials s on ii.imasterid = s.imasterid and s.reserved = 0 and s.limbo = 0 and s.damaged = 0  and ii.invlocationid = s.invlocationid " +
                               $"where {(imasterid > 0 ? $"ii.imasterid = {imasterid} and" : "")} ii.whid = {App.LoggedInUser.whid} and ii.picked = 0 and ii.shipped = 0 and ii.limbo = 0 and ii.leaked = 0 " +
                               $"group by ii.imasterid, ii.lotnumber, expirydate, ii.invlocationid, serialno");

                foreach (var item in invItems)
                {
                    var invItem = new Core.Rest.InventoryStockAdjustItem();
                    ItemMaster master = ItemMasterDataAccess.GetItemMasterById(item.imasterid);
                    invItem.IMasterId = item.imasterid;
                    invItem.LocationId = item.invlocationid.ToString();
                    invItem.Location = LocationDataAccess.GetInvLocation(item.invlocationid).ilname;
                    // A serialized master counts each serial group as exactly 1; otherwise the
                    // summed stock is expected.
                    invItem.Expected = master.serialized == 1 ? 1 : item.instock;
                    // Lot and expiry are kept only when the master tracks lots or is perishable;
                    // otherwise they become "" and DateTime.MinValue.
                    invItem.LotNumber = master.tracklot == 1 ? item.lotnumber : "";
                    invItem.ExpiryDate = master.perishable == 1 ? item.expirydate : DateTime.MinValue;
                    // Serialized reflects whether a serial was joined to this group, not the
                    // master's serialized flag.
                    invItem.Serialized = string.IsNullOrEmpty(item.serialno) ? false : true;
                    invItem.SerialNo = item.serialno;
                    invItem.ClientId = master.clientid.ToString();
                    invItem.ClientName = "";
                    invItem.OfflineInvItemId = item.offlineinvitemid;
                    items.Add(invItem);
                }
            }

            return items;
        }

        /// <summary>
        /// Sets the absolute stock quantity of the one row identified by its offline id; it does
        /// not add to or subtract from the current value.
        /// </summary>
        public static void UpdateInvItem(int offlineinvitemid, int stockquantity)
        {
            lock (locker)
                InventoryConn.Query<InvItem>($"update invitems set stockquantity = {stockquantity} where offlineinvitemid = {offlineinvitemid}");
        }


        /// <summary>
        /// Inserts an invitems row and returns its offlineinvitemid, or 0 if the insert or
        /// read-back throws. A null lot number is stored as "", and datelost is set to
        /// DateTime.MinValue.
        /// </summary>
        public static int InsertNewInvItem(InvItem item)
        {
            int result = 0;
            lock (locker)
            {
                try
                {
                    string query = $"insert into invitems " +
                        $"(whid, imasterid, deliveredquantity, datedelivered, expirydate, putaway, " +
                        $"accepted, stockquantity, invlocationid, targetlocationid, purchasedprice, lotnumber, picked, pickedbyuserid, datelost) " +
                        $"values({item.whid}, {item.imasterid}, {item.deliveredquantity}, '{item.datedelivered}', '{item.expirydate}', {item.putaway}, {item.accepted}, {item.stockquantity}, {item.invlocationid}, {item.targetlocationid}, {item.purchasedprice}, ?, {item.picked}, {item.pickedbyuserid}, '{DateTime.MinValue}'" +
                        $")";


                    InventoryConn.Query<InvItem>(query, item.lotnumber ?? "");
                    // Reads the new id back from the row with the highest rowid. Holding the lock
                    // keeps other locked inserts from running between the insert and this read.
                    result = InventoryConn.Query<InvItem>("select offlineinvitemid from invitems order by rowid desc limit 1").First().offlineinvitemid;
                }
                catch (Exception e)
                {
                    string msg = e.Message;
                }
                return result;

            }
        }

        #endregion


        #region SYNC CHANGES
        /// <summary>
        /// Totals pending rows across nine sync tables; for example, 3 syncitem rows plus 2
        /// pickeditem rows give 5. If one count throws, the total so far is returned and the
        /// remaining tables are skipped.
        /// </summary>
        public static int GetChangesCount()
        {
            lock (locker)
            {
                int count = 0;
                try
                {
                    count += InventoryConn.ExecuteScalar<int>("select count(*) from syncitem");
                    count += InventoryConn.ExecuteScalar<int>("select count(*) from itemmovement");
                    count += InventoryConn.ExecuteScalar<int>("select count(*) from pickeditem");
                    count += InventoryConn.ExecuteScalar<int>("select count(*) from itemstockchanges");
                    count += InventoryConn.ExecuteScalar<int>("select count(*) from receiveditem");
                    count += InventoryConn.ExecuteScalar<int>("select count(*) from receivedserial");
                    count += InventoryConn.ExecuteScalar<int>("select count(*) from receipt");
                    count += InventoryConn.ExecuteScalar<int>("select count(*) from receivednopoitem");
                    count += InventoryConn.ExecuteScalar<int>("select count(*) from receivednoposerial");
                }
                catch (Exception e)
                {

                }
                return count;
            }
        }

        /// <summary>
        /// Empties the same nine tables that GetChangesCount counts. The deletes run one by one
        /// without a transaction, so a failure part-way leaves the earlier tables already empty.
        /// </summary>
        public static void PurgeChanges()
        {
            lock (locker)
            {
                InventoryConn.Execute("delete from syncitem");
                InventoryConn.Execute("delete from itemmovement");
                InventoryConn.Execute("delete from pickeditem");
                InventoryConn.Execute("delete from itemstockchanges");
                InventoryConn.Execute("delete from receiveditem");
                InventoryConn.Execute("delete from receivedserial");
                InventoryConn.Execute("delete from receipt");
                InventoryConn.Execute("delete from receivednopoitem");
                InventoryConn.Execute("delete from receivednoposerial");
            }
        }
        #endregion


        #region SLIM DATABASE
        /// <summary>
        /// Copies the standard database file byte for byte to the slim path, opens the copy, drops
        /// the customer order, inventory item, item serial and purchase order tables, and then runs
        /// vacuum to shrink the file.
        /// </summary>
        public static void CreateSlimDatabase()
        {
            var output = GetDatabasePath(true);

            FileStream inp = new FileStream(GetDatabasePath(), FileMode.Open, FileAccess.Read);
            FileStream outp = new FileStream(output, FileMode.OpenOrCreate, FileAccess.Write);

            ReadWriteStream(inp, outp);

            SQLite.SQLiteConnection cn = new SQLite.SQLiteConnection(output, false);
            SQLite.SQLiteException error = null;

            // Each drop has its own try, so a missing table does not stop the remaining drops or
            // the vacuum.
            try
            {
                cn.Execute("drop table customerorder");
            }
            catch (SQLite.SQLiteException e)
            {
                error = e;
            }

            try
            {
                cn.Execute("drop table customerorderitems");
            }
            catch (SQLite.SQLiteException e)
            {
                error = e;
            }

            try
            {
                cn.Execute("drop table customerorderstatus");
            }
            catch (SQLite.SQLiteException e)
            {
                error = e;
            }

            try
            {
                cn.Execute("drop table invitems");
            }
            catch (SQLite.SQLiteException e)
            {
                error = e;
            }

            try
            {
                cn.Execute("drop table itemserial");
            }
            catch (SQLite.SQLiteException e)
            {
                error = e;
            }

            try
            {
                cn.Execute("drop table poheader");
            }
            catch (SQLite.SQLiteException e)
            {
                error = e;
            }

            try
            {
                cn.Execute("drop table poline");
            }
            catch (SQLite.SQLiteException e)
            {
                error = e;
            }

            try
            {
                cn.Execute("vacuum");
            }
            catch (SQLite.SQLiteException e)
            {
                error = e;
            }

            // Only the last error caught is reported, so earlier failures are overwritten.
            if (error != null)
                App.ReportException(error);

            cn.Close();
        }

        /// <summary>
        /// Copies the streams in 1024-byte chunks until Read returns 0, then closes both, so
        /// callers cannot use either stream afterwards.
        /// </summary>
        private static void ReadWriteStream(Stream read, Stream write)
        {
            int bufferSize = 1024;
            var buffer = new byte[bufferSize];

            int data = read.Read(buffer, 0, bufferSize);

            while (data > 0)
            {
                write.Write(buffer, 0, data);
                data = read.Read(buffer, 0, bufferSize);
            }

            read.Close();
            write.Close();
        }

        #endregion
    }
}
