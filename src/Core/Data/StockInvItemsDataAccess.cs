/*
 * Caches inventory item rows (invitemsrest) and their serials (invitemsserialrest), scoped to
 * App.Settings.lastcompanyid and to either a location id or the logged-in user's warehouse. Every
 * database call is made under locker. Deletes go through Query. Reads return a whole warehouse, a
 * free-text LIKE search, or 1000-row pages for one location. GetMoveInventoryItems builds on those
 * pages and attaches a MoveInventoryItem to each row.
 */
namespace Core.Data
{
    public class StockInvItemsDataAccess : BaseDataAccess
    {
        public StockInvItemsDataAccess()
        {

        }

        #region insert methods
        public static void InsertStockItems(List<InvItemsRestObject> items)
        {
            lock (locker)
            {
                BaseConn.InsertAll(items, true);
            }
        }
        #endregion

        #region delete methods
        public static void DeleteStockItems(int locationId)
        {
            lock (locker)
            {
                // Deletes only the current company's rows for this location, so cached stock for
                // other locations stays. Query is used here just to run the delete.
                BaseConn.Query<InvItemsRestObject>("delete from invitemsrest where companyid = ? and invLocationId = ?", App.Settings.lastcompanyid, locationId);
            }
        }
        #endregion

        #region get methods
        public static ZenObservableCollection<InvItemsRestObject> GetInventoryItems()
        {
            lock (locker)
            {
                // Filters by the logged-in user's warehouse id, not by location, so every location
                // in that warehouse is returned.
                return new ZenObservableCollection<InvItemsRestObject>(BaseConn.Query<InvItemsRestObject>("select * from invitemsrest where companyid = ? and warehouseId = ?", App.Settings.lastcompanyid, App.LoggedInUser.whid));
            }
        }

        public static ZenObservableCollection<InvItemsRestObject> GetFilteredInventoryItems(string text)
        {
            lock (locker)
            {
                // Wraps the text in % so that each LIKE matches it anywhere in the column. Any %
                // or _ the user types also acts as a wildcard.
                string pattern = "%" + text + "%";
                // Ten LIKE placeholders follow the two scope ones, and each takes the same
                // pattern. If a column is added to or removed from the search, the argument list
                // below must change to match. invLocationId is compared as text.
                string sql = @"select * from invitemsrest where companyid = ? and warehouseId = ?  AND (sku LIKE ? OR upc LIKE ? OR description LIKE ? OR Userfield1 LIKE ? OR Userfield2 LIKE ? OR Userfield3 LIKE ? OR Userfield4 LIKE ? OR Userfield5 LIKE ? OR invLocationId LIKE ? OR category LIKE ? ) ORDER BY sku";
                return new ZenObservableCollection<InvItemsRestObject>(BaseConn.Query<InvItemsRestObject>(sql, App.Settings.lastcompanyid, App.LoggedInUser.whid, pattern, pattern, pattern, pattern, pattern, pattern, pattern, pattern, pattern, pattern));

            }
        }
        #endregion

        #region insert methods
        public static void InsertStockItemSerials(List<SimpleSerialObject> serials)
        {
            lock (locker)
            {
                BaseConn.InsertAll(serials, true);
            }
        }
        #endregion

        #region Beta methods

        public static void InsertStockItemsBeta(List<Rest.InventoryItem> items)
        {
            lock (locker)
            {
                BaseConn.InsertAll(items, true);
            }
        }

        #region delete methods
        public static void DeleteStockItemsBeta()
        {
            lock (locker)
            {
                // Unlike DeleteStockItems, this clears the company's cached items for every
                // location and warehouse.
                BaseConn.Query<InvItemsRestObject>("delete from invitemsrest where companyid = ?", App.Settings.lastcompanyid);
            }
        }
        #endregion

        #region delete methods
        public static void DeleteStockItemSerials(int locationId)
        {
            lock (locker)
            {
                // Removes serials for one location of the current company only.
                BaseConn.Query<SimpleSerialObject>("delete from invitemsserialrest where companyid = ? and invlocationid = ?", App.Settings.lastcompanyid, locationId);
            }
        }
        #endregion
        #endregion

        #region get methods
        public static List<InvItemsRestObject> GetInventoryForLocation(int locationId, int page)
        {
            // Pages start at zero: page 2 gives start 2000, so rows 2000 to 2999 are read.
            int start = page * 1000;

            lock (locker)
            {
                // "limit ?, 1000" takes the offset first and then the count. There is no order by
                // clause, so page boundaries follow whatever order the database returns rows in.
                return BaseConn.Query<InvItemsRestObject>("select * from invitemsrest where companyid = ? and invLocationId = ? limit ?, 1000", App.Settings.lastcompanyid, locationId,start);
            }
        }
        #endregion

        public static List<InvItemsRestObject> GetMoveInventoryItems(int locationId, int page = 0)
        {
            List<InvItemsRestObject> returnItems = new List<InvItemsRestObject>();

            // Location 0 returns an empty list without querying.
            if (locationId == 0)
                return returnItems;
            
            List<InvItemsRestObject> rawItems = GetInventoryForLocation(locationId, page);

            foreach (InvItemsRestObject item in rawItems)
            {
                // Each row gets a MoveInventoryItem built from itself. The same row objects are
                // returned with moveItemObj set.
                item.moveItemObj = new MoveInventoryItem(item);
            }

            return rawItems;
        }


        #region get methods
        public static List<SimpleSerialObject> GetInventoryItemSerialsForLocation(int imasterid, int locationId)
        {
            lock(locker)
            {
                // Serials are matched by imasterid and location within the current company.
                return BaseConn.Query<SimpleSerialObject>("select * from invitemsserialrest where companyid = ? and invlocationid = ? and imasterid = ?", App.Settings.lastcompanyid, locationId, imasterid);
            }
        }
        #endregion
    }
}
