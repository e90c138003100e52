/*
 * Looks up an item's unit-of-measure conversions in the itemmasteruom table. Lookups go by unit
 * name, alternate barcode, or row id. Name-based lookups first resolve the name to a uomid through
 * UnitOfMeasurementDataAccess.GetByName, then query under the shared reference locker.
 */
using SQLite;

namespace Core.Data
{
    public class ItemMasterUOMDataAccess : ReferenceDataAccess
    {
        /// <summary>
        /// Returns how many base units one of the named unit holds. For example, a row with
        /// quantity 12 gives 12. When the unit name is unknown or the item has no row for that
        /// unit, it returns 1, so multiplying by the result leaves the quantity unchanged.
        /// </summary>
        public static int GetMultiplerForBaseUOM(int imasterId, string uomName)
        {
            lock(locker)
            {
                var selectedUom = UnitOfMeasurementDataAccess.GetByName(uomName);
                if (selectedUom == null)
                {
                    return 1;
                }
                var itemMasterUom = ReferenceConn.Query<ItemMasterUom>("select * from itemmasteruom where imasterid = ? and uomid = ?", imasterId, selectedUom.uomid).FirstOrDefault();
                return itemMasterUom == null ? 1 : itemMasterUom.quantity;
            }
        }

        /// <summary>
        /// Same resolution as GetMultiplerForBaseUOM, but it returns null instead of a default when
        /// either the unit or the item's row is missing.
        /// </summary>
        public static ItemMasterUom GetUOMByName(int imasterId, string uomName)
        {
            lock (locker)
            {
                var selectedUom = UnitOfMeasurementDataAccess.GetByName(uomName);
                if (selectedUom == null)
                {
                    return null;
                }
                return ReferenceConn.Query<ItemMasterUom>("select * from itemmasteruom where imasterid = ? and uomid = ?", imasterId, selectedUom.uomid).FirstOrDefault();
            }
        }

        /// <summary>
        /// Case-insensitive (ASCII) match on the alternate barcode. The first match is returned, or
        /// null.
        /// </summary>
        public static ItemMasterUom GetItemMasterUOMByAltBarcode(string altBarcode)
        {
            lock (locker)
            {
                return ReferenceConn.Query<ItemMasterUom>("select * from itemmasteruom where barcode = ? collate nocase", altBarcode).FirstOrDefault();
            }
        }

        public static ItemMasterUom GetByImUomId(int imuomid)
        {
            lock(locker)
            {
                return ReferenceConn.Query<ItemMasterUom>("select * from itemmasteruom where imuomid = ?", imuomid).FirstOrDefault();
            }
        }
    }
}
