/*
 * Stores the current user's transfer order pick lines (transferorderpick) and their scanned
 * serials (transferorderpickserial) for the current company, and rebuilds them as
 * TransferOrderItemPick lists keyed by transfer order id. Saving writes one pick row per item plus
 * one serial row per serial. Reading loads the pick rows and then looks up each row's serials by
 * item and location. Helpers list which orders have picks, check whether a serial is already
 * recorded, and delete an order's rows. All database work runs under locker.
 */
using Core.Rest;

namespace Core.Data
{
    public class TransferOrderPickDataAccess : BaseDataAccess
    {
        public TransferOrderPickDataAccess()
        {

        }

        #region Get methods
        public static Dictionary<int, List<TransferOrderItemPick>> GetTransferOrderPicksForRest()
        {
            List<TransferOrderPick> pickFromDB = new List<TransferOrderPick>();

            lock (locker)
            {
                // Only the logged-in user's picks are read. Rows come back sorted by
                // transferorderid, but grouping below does not depend on that order.
                pickFromDB = BaseConn.Query<TransferOrderPick>("select * from transferorderpick where userid = ?  and companyid = ? order by transferorderid", App.LoggedInUser.userid, App.Settings.lastcompanyid);
            }

            Dictionary<int, List<TransferOrderItemPick>> pick = new Dictionary<int, List<TransferOrderItemPick>> ();

            foreach (TransferOrderPick tPick in pickFromDB)
            {
                // The first row for an order creates its list, so every key holds at least one
                // pick.
                if (!pick.ContainsKey(tPick.transferorderid))
                    pick.Add(tPick.transferorderid, new List<TransferOrderItemPick>());

                TransferOrderItemPick itemPick = new TransferOrderItemPick(tPick);

                // This lookup runs after the lock above is released, and the helper takes locker
                // itself. The match is on item, location and company only, not on transfer order
                // or user.
                List<string> serials = GetSerialsForTransferOrderPickItem(itemPick.TransferOrderItemId, itemPick.LocationId);

                if (serials != null)
                    itemPick.Serials = serials;

                pick[tPick.transferorderid].Add(itemPick);
            }

            return pick;
        }

        public static List<string> GetSerialsForTransferOrderPickItem(int transferOrderItemId, int locationId)
        {
            lock(locker)
            {
                // Only the serial column is selected, so the other fields of each
                // TransferOrderPickSerial keep their default values.
                List<TransferOrderPickSerial> serialsFromDB = BaseConn.Query<TransferOrderPickSerial>("select serial from transferorderpickserial where transferorderitemid = ? and locationid = ? and companyid = ?", transferOrderItemId, locationId, App.Settings.lastcompanyid);
                List<string> serials = new List<string>();

                foreach (TransferOrderPickSerial serial in serialsFromDB)
                {
                    serials.Add(serial.serial);
                }

                return serials;
            }
        }
        #endregion

        #region Save Methods
        /// <summary>
        /// Rows are inserted one at a time with no transaction around them. If an insert throws
        /// partway through, the rows written before it stay stored.
        /// </summary>
        public static void SaveTransferOrderPickFromRest(int transferOrderId, List<TransferOrderItemPick> items)
        {
            lock (locker)
            {
                foreach (TransferOrderItemPick item in items)
                {
                    TransferOrderPick pick = new TransferOrderPick();

                    // Stamps each pick row with the logged-in user and the current company, which
                    // the read and delete queries filter on.
                    pick.userid = App.LoggedInUser.userid;
                    pick.transferorderid = transferOrderId;
                    pick.transferorderitemid = item.TransferOrderItemId;
                    pick.locationid = item.LocationId;
                    pick.lotnumber = item.LotNumber;
                    pick.expirationdate = item.ExpirationDate;
                    pick.quantity = item.Quantity;
                    pick.companyid = App.Settings.lastcompanyid;

                    BaseConn.Insert(pick);

                    // Serials is read without a null check, so each item must carry a list, even
                    // an empty one.
                    if (item.Serials.Count > 0)
                    {
                        foreach (string serial in item.Serials)
                        {
                            TransferOrderPickSerial pickSerial = new TransferOrderPickSerial();

                            // Serial rows store the order, item, location and company, but no user
                            // id.
                            pickSerial.transferorderid = transferOrderId;
                            pickSerial.transferorderitemid = item.TransferOrderItemId;
                            pickSerial.locationid = item.LocationId;
                            pickSerial.serial = serial;
                            // Copies the pick's company id so the pick row and its serial rows
                            // agree.
                            pickSerial.companyid = pick.companyid;

                            BaseConn.Insert(pickSerial);
                        }
                    }
                }
            }
        }
        #endregion

        #region Helper Methods
        public static HashSet<int> GetPickedTransferOrderIds()
        {
            lock (locker)
            {
                // Only transferorderid is selected, so each returned object carries just that
                // field. The HashSet gives callers quick lookups by order id.
                List<TransferOrderPick> orders = BaseConn.Query<TransferOrderPick>("select distinct transferorderid from transferorderpick where userid = ? and companyid = ?", App.LoggedInUser.userid, App.Settings.lastcompanyid);
                HashSet<int> orderIds = new HashSet<int>();

                foreach(TransferOrderPick order in orders)
                {
                    orderIds.Add(order.transferorderid);
                }
                return orderIds;
            }
        }
        #endregion

        #region Validation Methods
        public static bool IsSerialScanned(string serial)
        {
            lock (locker)
            {
                // Searches serials across every transfer order and user in the current company. A
                // serial recorded on any pick therefore counts as scanned.
                var existingSerials = BaseConn.Query<TransferOrderPickSerial>("select * from transferorderpickserial where serial = ? and companyid = ?", serial, App.Settings.lastcompanyid);
                return existingSerials.Count > 0;
            }
        }

        #endregion

        #region Remove Methods
        public static void RemoveTransferOrderPickById(int transferOrderId)
        {
            lock (locker)
            {
                // Pick rows are limited to the current user. The serial rows for the order are
                // removed for every user in the company.
                BaseConn.Execute("delete from transferorderpick where transferorderid = ? and userid = ? and companyid = ?", transferOrderId, App.LoggedInUser.userid, App.Settings.lastcompanyid);
                BaseConn.Execute("delete from transferorderpickserial where transferorderid = ? and companyid = ?", transferOrderId, App.Settings.lastcompanyid);
            }
        }


        #endregion
    }
}
