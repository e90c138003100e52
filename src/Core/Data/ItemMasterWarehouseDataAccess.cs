/*
 * Reads and updates per-warehouse item data from the itemmasterwh table: stock, par level, request
 * quantity and default location. It also builds transfer-order lists joined with itemmaster. Every
 * method holds the shared reference locker and catches exceptions, returning null, 0 or an empty
 * list instead. Warehouse context comes either from App.LoggedInUser.whid or from explicit ids.
 */
namespace Core.Data
{
    public class ItemMasterWarehouseDataAccess : ReferenceDataAccess
    {
        /// <summary>
        /// Scoped to the logged-in user's warehouse. Returns null both when no row exists and when
        /// the query throws.
        /// </summary>
        public static ItemMasterWh GetItemMasterWhByImasterId(int imasterid)
        {
            lock (locker)
            {
                try
                {
                    return ReferenceConn.Query<ItemMasterWh>("select * from itemmasterwh where imasterid = ? and warehouseid = ?", imasterid, App.LoggedInUser.whid).FirstOrDefault();
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Indexing [0] throws when there is no row, and the catch turns that into 0. So 0 means
        /// either no row or a failed query.
        /// </summary>
        public static int GetItemsWarehouseLocationID(int itemmasterid, int whid)
        {
            lock (locker)
            {
                try
                {
                    return ReferenceConn.Query<ItemMasterWh>("select * from itemmasterwh where imasterid = ? and warehouseid = ?", itemmasterid, whid)[0].imasterwhilid;
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// requestqty is recomputed on the passed object before saving. With parlevel 10 and
        /// instock 4 it becomes 6. With instock 12 the difference is -2, which is clamped to 0.
        /// Failures are only written to the console, so the caller is not told when the update did
        /// not happen.
        /// </summary>
        public static void UpdateItemMasterWarehouseStockQuantity(ItemMasterWh itemMasterWh)
        {
            itemMasterWh.requestqty = (int)Math.Max(itemMasterWh.parlevel - itemMasterWh.instock, 0);
            lock (locker)
            {
                try
                {
                    ReferenceConn.Execute("UPDATE itemmasterwh SET instock = ?, requestqty = ? WHERE imasterwhid = ?", itemMasterWh.instock, itemMasterWh.requestqty, itemMasterWh.imasterwhid);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
            }
        }

        /// <summary>
        /// Returns destination-warehouse rows for active non-kit items, each with the stock the
        /// origin warehouse holds as availableqty. The left join keeps items that have no origin
        /// row, leaving availableqty null for them. The category restriction is appended after the
        /// joins in the same way as in ItemMasterDataAccess.
        /// </summary>
        public static List<ItemMasterWh> GetItemMasterWhByWarehouseId(int destinationWhid, int originWhid)
        {
            lock (locker)
            {
                var restrictJoin = App.LoggedInUser.restrictcategories ? $"inner join userrestrictcategories urc on urc.categoryid = im.categoryid \n where urc.userid = {App.LoggedInUser.userid} and " : " where ";
                var sqlQuery = $@"select imwh.*, origin.availableqty, im.imasterimage, im.imastersku, im.imasterdesc from itemmasterwh imwh 
inner join itemmaster im on im.imasterid = imwh.imasterid 
left join (select imwh2.instock as availableqty, imwh2.imasterid from itemmasterwh imwh2 where imwh2.warehouseid = {originWhid} ) as origin on origin.imasterid = imwh.imasterid 
{restrictJoin} imwh.warehouseid = {destinationWhid} and im.active = 1 and im.imasterkit = 0";
                try
                {
                    return ReferenceConn.Query<ItemMasterWh>(sqlQuery);
                } catch (Exception)
                {
                    return new List<ItemMasterWh>();
                }

            }
        }

        /// <summary>
        /// Same joins as GetItemMasterWhByWarehouseId, limited to rows where stock is below par.
        /// Columns are aliased to the OfflineTransferOrderRequestItems property names.
        /// </summary>
        public static List<OfflineTransferOrderRequestItems> GetUnderParItems(int destinationWhid, int originWhid)
        {
            lock (locker)
            {
                var restrictJoin = App.LoggedInUser.restrictcategories ? $"inner join userrestrictcategories urc on urc.categoryid = im.categoryid \n where urc.userid = {App.LoggedInUser.userid} and " : " where ";
                var sqlQuery = $@"select imwh.imasterid as imasterid, im.imastersku as sku, im.imasterdesc as description, imwh.instock as stock, imwh.requestqty as requestCount, imwh.parlevel as parLevel, origin.availableqty as stockAtRequestedWarehouse, im.imasterimage as iMasterImage from itemmasterwh imwh 
inner join itemmaster im on im.imasterid = imwh.imasterid 
left join (select imwh2.instock as availableqty, imwh2.imasterid from itemmasterwh imwh2 where imwh2.warehouseid = {originWhid} ) as origin on origin.imasterid = imwh.imasterid 
{restrictJoin} imwh.warehouseid = {destinationWhid} and im.active = 1 and im.imasterkit = 0 and imwh.instock < imwh.parlevel";
                try
                {
                    return ReferenceConn.Query<OfflineTransferOrderRequestItems>(sqlQuery);
                } catch (Exception)
                {
                    return new List<OfflineTransferOrderRequestItems>();
                }

            }
        }

        /// <summary>
        /// Uses the logged-in user's warehouse. A missing row and a query error both give 0.
        /// </summary>
        public static double GetItemMasterParLevel(int itemmasterid)
        {
            lock (locker)
            {
                try
                {
                    return ReferenceConn.Query<ItemMasterWh>("select * from itemmasterwh where imasterid = ? and warehouseid = ?", itemmasterid, App.LoggedInUser.whid).FirstOrDefault()?.parlevel ?? 0;
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }
        /// <summary>
        /// Finds active non-kit items whose warehouse row has this default location. An item has
        /// one result row per matching itemmasterwh row, so several matching warehouse rows mean
        /// duplicates.
        /// </summary>
        public static List<ItemMaster> GetItemMastersFromDefaultLocation(int locationId)
        {
            lock (locker)
            {
                var restrictJoin = App.LoggedInUser.restrictcategories ? $"inner join userrestrictcategories urc on urc.categoryid = im.categoryid \n where urc.userid = {App.LoggedInUser.userid} and " : " where ";
                var sqlQuery = $@"select im.* from itemmaster im 
inner join itemmasterwh imwh on imwh.imasterid = im.imasterid 
{restrictJoin} imwh.imasterwhilid = {locationId} and im.active = 1 and im.imasterkit = 0";
                try
                {
                    return ReferenceConn.Query<ItemMaster>(sqlQuery);
                }
                catch (Exception)
                {
                    return new List<ItemMaster>();
                }

            }
        }
    }
}
