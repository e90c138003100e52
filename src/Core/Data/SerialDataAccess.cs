/*
 * Looks up serial records by serial number and item or by item and location, and inserts received
 * serials for purchase order lines and no-PO receipts. All of it goes through the inherited
 * inventory connection under its locker. Single lookups return the first match or null.
 */
using Serial = AlroRel.Models.Serial;

namespace Core.Data
{
    public class SerialDataAccess : InventoryDataAccess
    {
        /// <summary>
        /// Matches on both the item and the serial number. It returns the first match, or null when
        /// none exists.
        /// </summary>
        public static Serial GetSerialForItemMaster(string serialNo, int imasterId)
        {
            lock (locker)
            {
                var result = InventoryConn.Query<Serial>("select * from serials where imasterid = ? and serialno = ?", imasterId, serialNo);
                return result.FirstOrDefault();
            }
        }

        public static ReceivedSerial GetReceivedSerialForItemMaster(string serialNo, int imasterId)
        {
            lock (locker)
            {
                var result = InventoryConn.Query<ReceivedSerial>("select * from receivedserial where imasterid = ? and serialno = ?", imasterId, serialNo);
                return result.FirstOrDefault();
            }
        }

        public static List<Serial> GetSerialsForItemMasterAndLocationId(int imasterId, int invLocationId)
        {
            lock (locker)
            {
                return InventoryConn.Query<Serial>("select * from serials where imasterid = ? and invlocationid = ?", imasterId, invLocationId);
            }
        }

        /// <summary>
        /// Links a received serial number to the purchase order line, item and location. Returns
        /// sqlite-net's inserted row count.
        /// </summary>
        public static int SaveReceivedSerial(string serialNo, int polId, int imasterId, int locationId)
        {
            lock (locker)
            {
                var item = new ReceivedSerial
                {
                    serialno = serialNo,
                    polid = polId,
                    imasterid = imasterId,
                    invlocationid = locationId
                };
                return InventoryConn.Insert(item);
            }
        }

        public static int SaveReceivedNoPoSerial(ReceivedNoPoSerial receivedSerial)
        {
            lock(locker)
            {
                return InventoryConn.Insert(receivedSerial);
            }
        }
    }
}
