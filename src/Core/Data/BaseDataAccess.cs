/*
 * Keeps one process-wide SQLite connection to a database file under the app data folder, and
 * brings that database's tables up to the schema the app expects. The constructor and
 * ResetConnection set the shared static connection. The column helpers, CreateTables and the
 * subclass queries use that connection while holding the shared static lock. CreateTables walks
 * each table in turn: it adds any missing columns with ALTER TABLE, then reads the row with key 1,
 * and if anything in that try block throws it falls back to CreateTable for that type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using SQLite;


namespace Core.Data
{
    public class BaseDataAccess
    {
        /// <summary>
        /// Subclasses lock on this same object. C# locks are reentrant, so CreateTables can call
        /// the column helpers, which take the lock again, without deadlocking.
        /// </summary>
        protected static object locker = new object();
        /// <summary>
        /// One connection for the whole process, static so every instance and subclass shares it;
        /// it stays null until the constructor or ResetConnection first sets it.
        /// </summary>
        protected static SQLiteConnection BaseConn;
        /// <summary>
        /// Only the first instance created opens the connection; later instances find it already
        /// set and reuse it.
        /// </summary>
        public BaseDataAccess()
        {
            if (BaseConn == null){
                BaseConn = new SQLiteConnection(GetDatabasePath(), true);
            }
        }

        /// <summary>
        /// Builds the full file path and makes sure its folder exists, so SQLite can create the
        /// file on first open.
        /// </summary>
        public static string GetDatabasePath()
        {
            string sqliteFilename = "zen_base.sqlite";

           
            string dbPath = Microsoft.Maui.Storage.FileSystem.AppDataDirectory;

            // CreateDirectory does nothing when the folder already exists, so calling this on
            // every open is harmless.
            Directory.CreateDirectory(System.IO.Path.Combine(dbPath, "offlinestorage"));

            var path = System.IO.Path.Combine(dbPath, "offlinestorage", sqliteFilename);

            return path;
        }

        /// <summary>
        /// Adds each name in columnsToFind that the table lacks. Names also listed in stringColumns
        /// become VARCHAR NOT NULL DEFAULT '' and all others become INT NOT NULL DEFAULT 0; a
        /// default is needed because SQLite will not add a NOT NULL column without one. Example:
        /// for customerorderpick with companyid present and whid missing, only whid is added, as
        /// INT defaulting to 0.
        /// </summary>
        public static void checkForColumns(string tableName, string[] stringColumns, string[] columnsToFind)
        {
            lock (locker)
            {
                // The columns are read once, before the loop, so a name repeated in columnsToFind
                // would be added twice and the second ALTER would throw. For a table that does not
                // exist yet this list is empty, so the first ALTER throws and the caller's catch
                // creates the table.
                var tableInf = BaseConn.GetTableInfo(tableName);

                foreach (var column in columnsToFind)
                {
                    // Names must be given in the same case as the stored column. The match here is
                    // case-sensitive, while SQLite treats a name that differs only in case as a
                    // duplicate and rejects the ALTER.
                    if (tableInf.Find(col => col.Name.Equals(column)) == null)
                    {
                        if (stringColumns.Contains(column)){
                            BaseConn.Execute($"ALTER TABLE {tableName} ADD COLUMN {column} VARCHAR NOT NULL DEFAULT ''");
                        }
                        else{
                            BaseConn.Execute($"ALTER TABLE {tableName} ADD COLUMN {column} INT NOT NULL DEFAULT 0");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Works like checkForColumns, but each tuple gives the name, the SQL type and the trailing
        /// constraint text, joined by spaces into the ALTER statement. Example: ("draft",
        /// "BOOLEAN", "NOT NULL DEFAULT FALSE") on cyclecountlocationcomplete yields ALTER TABLE
        /// cyclecountlocationcomplete ADD COLUMN draft BOOLEAN NOT NULL DEFAULT FALSE. An empty
        /// third item adds a nullable column with no default.
        /// </summary>
        public static void ImprovedColumnCheck(string tableName, List<Tuple<string, string, string>> values)
        {
            lock (locker)
            {
                var tableInf = BaseConn.GetTableInfo(tableName);

                foreach (var value in values)
                {
                    if (tableInf.Find(col => col.Name.Equals(value.Item1)) == null)
                    {
                        BaseConn.Execute($"ALTER TABLE {tableName} ADD COLUMN {value.Item1} {value.Item2} {value.Item3}");
                    }
                }
            }
        }

        /// <summary>
        /// Shorthand for building the (name, type, constraint) tuple that ImprovedColumnCheck
        /// expects.
        /// </summary>
        public static Tuple<string, string, string> CreateColumn(string columnName, string columnType, string columnDefault)
        {
            return new Tuple<string, string, string>(columnName, columnType, columnDefault);
        }

        /// <summary>
        /// Brings every listed table up to date. Each block is independent: an exception inside one
        /// try block only triggers that table's CreateTable, and the next block still runs.
        /// </summary>
        public static void CreateTables()
        {
            // Opens a connection first if no instance has been constructed yet.
            if (BaseConn == null)
            {
                ResetConnection();
            }

            lock (locker)
            {
                #region Default Settings
                // If row 1 exists, it is read and written back unchanged. If the table or the row
                // is missing, Get throws and the catch creates the table and seeds default
                // settings under id 1.
                try
                {
                    BaseConn.Update(BaseConn.Get<DeviceSettings>(1));
                    var test = BaseConn.Get<DeviceSettings>(1);
                }
                catch (Exception)
                {
                    BaseConn.CreateTable<DeviceSettings>();

                    Console.WriteLine("Created Table Device Settings");

                    DeviceSettings defaults = new DeviceSettings();
                    defaults.devicesettinsid = 1;
                    defaults.enablebarcodeapplication = 1;
                    defaults.enableonetoonescanning = 0;
                    defaults.enablepartialorders = 0;
                    defaults.enabledarkmode = 0;
                    defaults.LastUserSessionId = -1;


                    BaseConn.Insert(defaults);
                }
                #endregion


                #region Claims
                // Pattern for most tables below: add missing columns first, then Get row 1 as an
                // existence probe. Get throws when either the table or the row with key 1 is
                // missing, so an existing but empty table also reaches CreateTable, which in
                // sqlite-net creates the table only if it does not already exist.
                try
                {
                    checkForColumns("offlineclaims", new string[] { }, new string[] { "offlinecyclecountid" });
                    BaseConn.Get<OfflineClaims>(1);
                }
                catch (Exception)
                {
                    BaseConn.CreateTable<OfflineClaims>();
                }
                #endregion

                #region CustomerOrderPick
                try
                {
                    checkForColumns("customerorderpick", new string[] { }, new string[] { "companyid", "whid" });
                    BaseConn.Get<CustomerOrderPick>(1);
                }
                catch (Exception)
                {
                    BaseConn.CreateTable<CustomerOrderPick>();
                }
                #region CustomerOrderPick Serials

                try
                {
                    checkForColumns("customerorderpickserial", new string[] { }, new string[] { "companyid", "whid" });
                    BaseConn.Get<CustomerOrderPickSerial>(1);
                }
                catch (Exception)
                {
                    BaseConn.CreateTable<CustomerOrderPickSerial>();
                }
                #endregion

                #endregion

                #region TransferOrderPick
                try
                {
                    checkForColumns("transferorderpick", new string[] { }, new string[] { "companyid", "whid" });
                    BaseConn.Get<TransferOrderPick>(1);
                }
                catch (Exception)
                {
                    BaseConn.CreateTable<TransferOrderPick>();
                }
                #region TransferOrderPick Serials

                try
                {
                    checkForColumns("transferorderpickserial", new string[] { }, new string[] { "companyid", "whid" });
                    BaseConn.Get<TransferOrderPickSerial>(1);
                }
                catch (Exception)
                {
                    BaseConn.CreateTable<TransferOrderPickSerial>();
                }
                #endregion

                #endregion

                
                #region OffineLocationCount
                try
                {
                    // The boolean flags are added first, then the id columns as INT defaulting to
                    // 0. If any ALTER throws, the remaining ones and the Get are skipped for this
                    // block.
                    ImprovedColumnCheck("cyclecountlocationcomplete", new List<Tuple<string, string, string>>()
                    {
                        new Tuple<string, string, string>("draft", "BOOLEAN", "NOT NULL DEFAULT FALSE"),
                        new Tuple<string, string, string>("unexpected", "BOOLEAN", "NOT NULL DEFAULT FALSE"),
                    });
                    checkForColumns("cyclecountlocationcomplete", new string[] { }, new string[] {"companyid", "offlinecyclecountid", "offlinecyclecountlocationid", "locationid"});
                    BaseConn.Get<CycleCountLocationCount>(1);
                }
                catch (Exception)
                {
                    BaseConn.CreateTable<CycleCountLocationCount>();
                }
                #endregion

                #region OfflineOrder
                try
                {
                    checkForColumns("offlineorder", new string[] {  }, new string[] {"CompanyId", "PickedCount", "DropShipCount", "OrderedCount", "WhId"});
                    BaseConn.Get<CycleCountLocationCount>(1);
                   
                    var prodInf = BaseConn.GetTableInfo("offlineorder");

                    // PartiallyAllocated is added as a nullable column with no default, so
                    // existing orders read it as null.
                    if (prodInf.Find(o => o.Name.Equals("PartiallyAllocated")) == null)
                    {
                        BaseConn.Execute("ALTER TABLE offlineorder ADD COLUMN PartiallyAllocated BOOL NULL");
                    }
      
                    BaseConn.Get<OfflineOrder>(1);
                }
                catch (Exception)
                {
                    BaseConn.CreateTable<OfflineOrder>();
                }
                #endregion

                #region OfflineOrderItem
                // Tables with no column changes only probe row 1 and fall back to CreateTable.
                try
                {
                    BaseConn.Get<OfflineCustomerOrderItem>(1);
                }
                catch (Exception)
                {
                    BaseConn.CreateTable<OfflineCustomerOrderItem>();
                }

                #endregion

                #region OfflineTransferOrderItem
                try
                {
                    BaseConn.Get<OfflineTransferOrderItem>(1);
                }
                catch (Exception)
                {
                    BaseConn.CreateTable<OfflineTransferOrderItem>();
                }
                #endregion

                #region OfflineSerial
                try
                {
                    BaseConn.Get<OfflineSerial>(1);
                }
                catch (Exception)
                {
                    BaseConn.CreateTable<OfflineSerial>();
                }
                #endregion

                #region OfflineCycleCount
                try
                {
                    // The columns are read once and both checks use that list. MadeOffline
                    // defaults to 0 for existing rows, while NotifyEmail is nullable with no
                    // default.
                    var prodInf = BaseConn.GetTableInfo("offlinecyclecount");

                    if (prodInf.Find(cc => cc.Name.Equals("MadeOffline")) == null)
                    {
                        BaseConn.Execute("ALTER TABLE offlinecyclecount ADD COLUMN MadeOffline BOOLEAN NOT NULL DEFAULT 0");
                    }

                    if (prodInf.Find(cc => cc.Name.Equals("NotifyEmail")) == null)
                    {
                        BaseConn.Execute("ALTER TABLE offlinecyclecount ADD COLUMN NotifyEmail VARCHAR(80)");
                    }

                    BaseConn.Get<OfflineCycleCount>(1);
                }
                catch (Exception)
                {
                    BaseConn.CreateTable<OfflineCycleCount>();
                }
                #endregion

                #region OfflineCycleCountLocation
                try
                {
                    var prodInf = BaseConn.GetTableInfo("offlinecyclecountlocation");
                    // Both lookups run before either ALTER, so one read of the schema serves both
                    // checks; existing rows get 0 for each new id column.
                    var companyIdExists = prodInf.Find(cc => cc.Name.Equals("CompanyId"));
                    var ccidExists = prodInf.Find(cc => cc.Name.Equals("OfflineCycleCountId"));

                    if (companyIdExists == null)
                    {
                        BaseConn.Execute("ALTER TABLE offlinecyclecountlocation ADD COLUMN CompanyId INT NOT NULL DEFAULT 0");
                    }

                    if (ccidExists == null)
                    {
                        BaseConn.Execute("ALTER TABLE offlinecyclecountlocation ADD COLUMN OfflineCycleCountId INT NOT NULL DEFAULT 0");
                    }

                        BaseConn.Get<OfflineCycleCountLocation>(1);
                }
                catch (Exception)
                {
                    BaseConn.CreateTable<OfflineCycleCountLocation>();
                }
                #endregion

                #region OfflineStockAdjustment

                try
                {
                    checkForColumns("offlinestockadjustment", new string[] { }, new string[] { "CompanyId","OfflineInvItemId" });
                    BaseConn.Get<OfflineStockAdjustment>(1);
                }
                catch (Exception)
                {
                    BaseConn.CreateTable<OfflineStockAdjustment>();
                }

                #endregion

                #region OfflineCycleCountItemCount
                try
                {
                    // LocationName is the only string column here, so it is added as VARCHAR NOT
                    // NULL DEFAULT '' and the other three as INT NOT NULL DEFAULT 0.
                    checkForColumns("offlinecyclecountitemcount", new string[] { "LocationName" }, new string[] { "OfflineStockAdjustementId", "LocationId", "LocationName", "CompanyId" });
                    BaseConn.Get<OfflineCycleCountItemCount>(1);
                }
                catch (Exception)
                {
                    BaseConn.CreateTable<OfflineCycleCountItemCount>();
                }
                #endregion

                #region OfflineItemMaster
                try
                {
                    checkForColumns("offlineitemmaster", new string[] { }, new string[] { "CompanyId", "OfflineCycleCountLocationId", "OfflineCycleCountId" });
                    BaseConn.Get<OfflineItemMaster>(1);
                }
                catch (Exception)
                {
                    BaseConn.CreateTable<OfflineItemMaster>();
                }
                #endregion

                #region Shipping
                #region OfflineTransferOrderReceiveShipped
                try
                {
                    checkForColumns("transferorderreceiveoffline", new string[] { }, new string[] { "Shipped" });
                    BaseConn.Get<TransferOrderReceiveOffline>(1);
                }
                catch (Exception)
                {
                    BaseConn.CreateTable<TransferOrderReceiveOffline>();
                }
                #region Offline Tags
                try
                {
                    BaseConn.Get<TagOffline>(1);
                }
                catch (Exception)
                {
                    BaseConn.CreateTable<TagOffline>();
                }
                #endregion
                #endregion
                #region OfflineTransferOrderItemReceiveShipped
                try
                {
                    ImprovedColumnCheck("transferorderitemreceiveoffline", new List<Tuple<string, string, string>>()
                    {
                        new Tuple<string, string, string>("ShippedCount", "REAL", "NOT NULL DEFAULT 0"),

                    });
                    BaseConn.Get<TransferOrderItemReceiveOffline>(1);
                }
                catch (Exception)
                {
                    BaseConn.CreateTable<TransferOrderItemReceiveOffline>();
                }
                #endregion
                #endregion

                #region TransferRequestOrders
                #region OfflineTransferOrderRequest
                try
                {
                    // Existing requests get an empty note rather than null.
                    ImprovedColumnCheck("offlinetransferorderrequest", new List<Tuple<string, string, string>>()
                    {
                        CreateColumn("note", "VARCHAR", "NOT NULL DEFAULT ''"),

                    });
                    BaseConn.Get<OfflineTransferOrderRequest>(1);
                }
                catch (Exception)
                {
                    BaseConn.CreateTable<OfflineTransferOrderRequest>();
                }
                #endregion
                #region OfflineTransferOrderRequestItems
                try
                {
                    BaseConn.Get<OfflineTransferOrderRequestItems>(1);
                }
                catch (Exception)
                {
                    BaseConn.CreateTable<OfflineTransferOrderRequestItems>();
                }
                #endregion
                #region EditedOfflineTransferOrderRequest
                try
                {
                    BaseConn.Get<EditedOfflineTransferOrderRequest>(1);
                }
                catch (Exception)
                {
                    BaseConn.CreateTable<EditedOfflineTransferOrderRequest>();
                }
                #endregion
                #endregion

                #region InvItemsRestObject
                try
                {
                    // The third item is empty for all of these, so each is added as a nullable
                    // VARCHAR and existing rows read null.
                    ImprovedColumnCheck("invitemsrest", new List<Tuple<string, string, string>>()
                {
                    new Tuple<string, string, string>("UOM", "VARCHAR", ""),
                    new Tuple<string, string, string>("Userfield1", "VARCHAR", ""),
                    new Tuple<string, string, string>("Userfield2", "VARCHAR", ""),
                    new Tuple<string, string, string>("Userfield3", "VARCHAR", ""),
                    new Tuple<string, string, string>("Userfield4", "VARCHAR", ""),
                    new Tuple<string, string, string>("Userfield5", "VARCHAR", ""),
                    new Tuple<string, string, string>("Userfield6", "VARCHAR", ""),
                });
                    BaseConn.Get<InvItemsRestObject>(1);
                }
                catch (Exception)
                {
                    BaseConn.CreateTable<InvItemsRestObject>();
                }
                #endregion

                #region Serials

                #region SimpleSerialObject
                try
                {
                    BaseConn.Get<SimpleSerialObject>(1);
                }
                catch (Exception)
                {
                    BaseConn.CreateTable<SimpleSerialObject>();
                }
                #endregion

                #endregion

                #region OfflineRemovedCycleCountLocation
                try
                {
                    BaseConn.Get<OfflineRemovedCycleCountLocation>(1);
                }
                catch (Exception)
                {
                    BaseConn.CreateTable<OfflineRemovedCycleCountLocation>();
                }
                #endregion

                #region Auth0 User Sessions
                try
                {
                    BaseConn.Get<UserSession>(1);
                }
                catch (Exception)
                {
                    BaseConn.CreateTable<UserSession>();
                }
                #endregion
            }
        }

        /// <summary>
        /// Swaps in a fresh connection to the same file under the lock, so code that also takes the
        /// lock reads the new one. The new connection is assigned before the old one is closed, and
        /// any error from closing the old one is ignored so the swap still completes.
        /// </summary>
        public static void ResetConnection()
        {
            lock (locker)
            {
                var oldConn = BaseConn;
                BaseConn = new SQLiteConnection(GetDatabasePath(), true); // create new connection
                try
                {
                    oldConn?.Close();
                }
                catch
                {
                    // ignore errors closing the old connection
                }
            }
        }
    }
}
