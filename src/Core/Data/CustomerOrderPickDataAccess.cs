/*
 * Keeps a local copy of order picking data on the device through one shared connection, and scopes
 * queries to the current company setting and often to the logged-in user or warehouse. One group
 * of tables holds pick records (customerorderpick and its serial rows), which are grouped by
 * customer order so they can be sent over REST. A second group mirrors claimed orders: the order
 * header, customer or transfer order items, and serials, so picking can go on without a
 * connection. Static Convert methods copy fields between the live models and these flat offline
 * rows in both directions. Most methods take the shared locker before touching BaseConn, and calls
 * from one locked method into another still work because C# locks are reentrant on the same
 * thread. Each stored serial is tied to one order through AvailableForCustomerOrderId or
 * AvailableForTransferOrderId, and the other tag is set to 0.
 */
using Core.Rest;

namespace Core.Data
{
    public class CustomerOrderPickDataAccess : BaseDataAccess
    {
        public CustomerOrderPickDataAccess()
        {

        }
        /// <summary>
        /// Builds the pick payload for the logged-in user and current company, keyed by customer
        /// order id. The rows come back sorted by customerorderid, and each row becomes a
        /// CustomerOrderItemPick that gets the serials recorded for its item and location. For
        /// example, two rows for order 100 and one row for order 101 give two keys, holding lists
        /// of two items and one item.
        /// </summary>
        public static Dictionary<int, List<CustomerOrderItemPick>> GetCustomerOrderPicksForRest()
        {
            List<CustomerOrderPick> picks = new List<CustomerOrderPick>();

            // Only the query runs under locker. The loop below runs outside it, and
            // GetSerialsForCustomerOrderPickItem takes the lock again once for each row.
            lock (locker)
            {
                picks = BaseConn.Query<CustomerOrderPick>("select * from customerorderpick where userid = ? and companyid = ? order by customerorderid", App.LoggedInUser.userid, App.Settings.lastcompanyid);
            }

            Dictionary<int, List<CustomerOrderItemPick>> returnDict = new Dictionary<int, List<CustomerOrderItemPick>>();
            foreach (CustomerOrderPick pick in picks)
            {
                // The first row for an order creates its list, and later rows for the same order
                // append to that list, so no key is added twice.
                if (!returnDict.ContainsKey(pick.customerorderid))
                {
                    returnDict.Add(pick.customerorderid, new List<CustomerOrderItemPick>());
                }

                CustomerOrderItemPick itm = new CustomerOrderItemPick(pick);
                // Serials are matched on item id, location id and company only, not on user or
                // customer order.
                List<string> serials = GetSerialsForCustomerOrderPickItem(itm.CustomerOrderItemId, itm.LocationId);
                if (serials != null)
                {
                    itm.Serials = serials;
                }


                returnDict[pick.customerorderid].Add(itm);
            }

            return returnDict;
        }

        /// <summary>
        /// Returns the serial strings recorded for one picked item at one location in the current
        /// company. When nothing matches, the list is empty.
        /// </summary>
        public static List<string> GetSerialsForCustomerOrderPickItem(int customerOrderItemId, int locationId)
        {
            lock (locker)
            {
                // Only the serial column is selected, so only that property is filled on each
                // returned row.
                var serialPicks = BaseConn.Query<CustomerOrderPickSerial>("select serial from customerorderpickserial where customerorderitemid = ? and locationid = ? and companyid = ?", customerOrderItemId, locationId, App.Settings.lastcompanyid);

                List<string> retn = new List<string>();
                foreach (CustomerOrderPickSerial pick in serialPicks)
                {
                    retn.Add(pick.serial);
                }

                return retn;
            }
        }

        /// <summary>
        /// Writes one customerorderpick row for each item, plus one customerorderpickserial row for
        /// each of its serials. All rows are written under a single lock, so no other locked caller
        /// can interleave its writes. Each item must have a non-null Serials list, because Count is
        /// read without a check.
        /// </summary>
        public static void SaveCustomerOrderPickFromRest(int customerOrderId, List<CustomerOrderItemPick> items)
        {
            lock (locker)
            {
                foreach (CustomerOrderItemPick item in items)
                {
                    CustomerOrderPick pick = new CustomerOrderPick();
                    // The user and company come from the current session rather than from the
                    // items, so the rows match the filters used by GetCustomerOrderPicksForRest
                    // and RemoveCustomerOrderPickById.
                    pick.userid = App.LoggedInUser.userid;
                    pick.customerorderid = customerOrderId;
                    pick.customerorderitemid = item.CustomerOrderItemId;
                    pick.locationid = item.LocationId;
                    pick.lotnumber = item.LotNumber;
                    pick.expirationdate = item.ExpirationDate;
                    pick.quantity = item.Quantity;
                    pick.companyid = App.Settings.lastcompanyid;
                    BaseConn.Insert(pick);

                    if (item.Serials.Count > 0)
                    {
                        foreach (string serial in item.Serials)
                        {
                            CustomerOrderPickSerial serialPick = new CustomerOrderPickSerial();
                            serialPick.customerorderid = customerOrderId;
                            serialPick.customerorderitemid = item.CustomerOrderItemId;
                            serialPick.locationid = item.LocationId;
                            serialPick.serial = serial;
                            // The serial row copies the pick's company, so both rows always carry
                            // the same company id.
                            serialPick.companyid = pick.companyid;
                            BaseConn.Insert(serialPick);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stores a claimed customer order for offline picking: first the header, then each
        /// allocation item, then the serials reserved for the order. The header conversion only
        /// copies fields, so it runs before the lock, while the inserts all run together under the
        /// lock. When items or serials is null, that part is skipped.
        /// </summary>
        public static void SaveClaimedCustomerOrderOffline(Order order, List<CustomerOrderItemAllocation> items, List<Serial>serials = null)
        {
            OfflineOrder offline = ConvertOrderToOffline(order);
            
            lock (locker)
            {
                BaseConn.Insert(offline);

                if (items != null)
                {
                    foreach (CustomerOrderItemAllocation item in items)
                    {
                        OfflineCustomerOrderItem offlineItem = ConvertCustomerOrderItemToOffline(item);
                        BaseConn.Insert(offlineItem);
                    }
                }

                //save serials too
                if (serials != null)
                {
                    foreach (Serial serial in serials)
                    {
                        OfflineSerial offlineSerial = ConvertSerialToOfflineSerial(serial);
                        // This tag is what lets GetAvailableOfflineCustomerOrderSerials and
                        // DeleteClaimedCustomerOrderOfflineById find these serial rows later.
                        offlineSerial.AvailableForCustomerOrderId = order.CustomerOrderId;
                        offlineSerial.AvailableForTransferOrderId = 0; //Make sure we this serial doesn't exist in the Transferorder offline dictionary; default is 0, so set that explicitly here just in case
                        BaseConn.Insert(offlineSerial);
                    }
                }
            }
        }

        /// <summary>
        /// Transfer order version of SaveClaimedCustomerOrderOffline. Items are stored as transfer
        /// order rows, and serials are tagged with the transfer order id instead.
        /// </summary>
        public static void SaveClaimedTransferOrderOffline(Order order, List<TransferOrderItemAllocation> items, List<Serial> serials = null)
        {
            OfflineOrder offline = ConvertOrderToOffline(order);

            lock (locker)
            {
                BaseConn.Insert(offline);

                if (items != null)
                {
                    foreach (TransferOrderItemAllocation item in items)
                    {
                        OfflineTransferOrderItem offlineItem = ConvertTransferOrderItemToOffline(item);
                        BaseConn.Insert(offlineItem);
                    }
                }
                
                //save serials too
                if (serials != null)
                {
                    foreach (Serial serial in serials)
                    {
                        OfflineSerial offlineSerial = ConvertSerialToOfflineSerial(serial);
                        offlineSerial.AvailableForCustomerOrderId = 0; //Make sure we this serial doesn't exist in the customerOrder offline dictionary; default is 0, so set that explicitly here just in case
                        // The transfer tag is the key used by
                        // GetAvailableOfflineTransferOrderSerials and
                        // DeleteClaimedTransferOrderOfflineById.
                        offlineSerial.AvailableForTransferOrderId = order.TransferOrderId;
                        BaseConn.Insert(offlineSerial);
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the header and each item row built from the given models; serial rows are not
        /// touched here. items is iterated without a null check, so it must not be null.
        /// </summary>
        public static void DeleteClaimedCustomerOrderOffline(Order order, List<CustomerOrderItemAllocation> items)
        {
            OfflineOrder offline = ConvertOrderToOffline(order);

            lock(locker)
            {
                BaseConn.Delete(offline);
                foreach (CustomerOrderItemAllocation item in items)
                {
                    OfflineCustomerOrderItem offlineItem = ConvertCustomerOrderItemToOffline(item);
                    BaseConn.Delete(offlineItem);
                }
            }
        }

        /// <summary>
        /// Transfer order version of the delete above. Serial rows are left in place here as well,
        /// and items must not be null.
        /// </summary>
        public static void DeleteClaimedTransferOrderOffline(Order order, List<TransferOrderItemAllocation> items)
        {
            OfflineOrder offline = ConvertOrderToOffline(order);

            lock (locker)
            {
                BaseConn.Delete(offline);
                foreach (TransferOrderItemAllocation item in items)
                {
                    OfflineTransferOrderItem offlineItem = ConvertTransferOrderItemToOffline(item);
                    BaseConn.Delete(offlineItem);
                }
            }
        }

        /// <summary>
        /// Clears everything stored offline for one customer order in the current company: the
        /// header, the items and the serials tagged for it. Transfer serials are stored with
        /// AvailableForCustomerOrderId 0, so the guard against ids of 0 or less keeps a call with
        /// an unset id from deleting those rows.
        /// </summary>
        public static void DeleteClaimedCustomerOrderOfflineById(int customerOrderId)
        {
            lock (locker)
            {
                if (customerOrderId > 0)
                {
                    // The deletes go through Query, and its returned list is ignored.
                    BaseConn.Query<OfflineOrder>($"delete from offlineorder where CustomerOrderId = ? and CompanyId = ?", customerOrderId, App.Settings.lastcompanyid);
                    BaseConn.Query<OfflineCustomerOrderItem>($"delete from offlinecustomerorderitem where CustomerOrderId = ? and CompanyId = ?", customerOrderId, App.Settings.lastcompanyid);
                    BaseConn.Query<OfflineSerial>($"delete from offlineserial where AvailableForCustomerOrderId = ? and CompanyId = ?", customerOrderId, App.Settings.lastcompanyid);
                }
            }
        }

        /// <summary>
        /// Clears the header, items and serials stored for one transfer order in the current
        /// company. Ids of 0 or less are ignored, which protects customer order serials, since they
        /// are stored with AvailableForTransferOrderId 0.
        /// </summary>
        public static void DeleteClaimedTransferOrderOfflineById(int transferOrderId)
        {
            lock (locker)
            {
                if (transferOrderId > 0)
                {
                    BaseConn.Query<OfflineOrder>($"delete from offlineorder where TransferOrderId = ? and CompanyId = ?", transferOrderId, App.Settings.lastcompanyid);
                    BaseConn.Query<OfflineTransferOrderItem>($"delete from offlinetransferorderitem where TransferOrderId = ? and CompanyId = ?", transferOrderId, App.Settings.lastcompanyid);
                    BaseConn.Query<OfflineSerial>($"delete from offlineserial where AvailableForTransferOrderId = ? and CompanyId = ?", transferOrderId, App.Settings.lastcompanyid);
                }
            }
        }

        /// <summary>
        /// Empties all four offline tables for every company and warehouse, not only the current
        /// ones.
        /// </summary>
        public static void DeleteAllOfflineOrders()
        {
            lock(locker)
            {
                BaseConn.DeleteAll<OfflineOrder>();
                BaseConn.DeleteAll<OfflineCustomerOrderItem>();
                BaseConn.DeleteAll<OfflineTransferOrderItem>();
                BaseConn.DeleteAll<OfflineSerial>();
            }
        }

        /// <summary>
        /// Returns the stored order headers for the current company and the user's warehouse,
        /// sorted by customer order id and converted back to Order. By default only rows with
        /// PartiallyAllocated = 0 are returned; pass false to include partially allocated orders
        /// too.
        /// </summary>
        public static List<Order> GetOfflineOrders(bool fullyAllocatedOnly = true)
        {
            List<OfflineOrder> offlineOrders = new List<OfflineOrder>();
            List<Order> retn = new List<Order>();

            lock (locker)
            {
                string ordersSql = "";
                if (fullyAllocatedOnly)
                {
                    //as long as the order is not partially allocated, go ahead and see if we can pick it up
                    ordersSql = "select * from offlineorder where CompanyId = ? and WhId = ? and PartiallyAllocated = 0 order by customerorderid";
                }
                else
                {
                    ordersSql = "select * from offlineorder where CompanyId = ? and WhId = ? order by customerorderid";
                }

                // Company comes first and warehouse second, which matches the placeholder order in
                // both SQL strings.
                offlineOrders = BaseConn.Query<OfflineOrder>(ordersSql, App.Settings.lastcompanyid, App.LoggedInUser.whid);
            }

            if (offlineOrders != null)
            {
                foreach (OfflineOrder o in offlineOrders)
                {
                    Order order = ConvertOfflineToOrder(o);
                    retn.Add(order);
                }
            }

            return retn;
        }

        /// <summary>
        /// Finds the stored header for an order. A CustomerOrderId of 0 or less marks a transfer
        /// order, so the lookup switches to TransferOrderId; an order with CustomerOrderId 0 and
        /// TransferOrderId 55 is looked up by transferorderid 55. First throws when no row matches,
        /// so the order must already be saved offline. This method takes no lock itself; the shown
        /// callers hold locker when they call it.
        /// </summary>
        public static OfflineOrder GetOfflineOrder(Order order)
        {
            if (order.CustomerOrderId <= 0)
            {
                return BaseConn.Query<OfflineOrder>("select * from offlineorder where transferorderid = ? and CompanyId = ?", order.TransferOrderId, App.Settings.lastcompanyid).First();
            }

            return BaseConn.Query<OfflineOrder>("select * from offlineorder where customerorderid = ? and CompanyId = ?", order.CustomerOrderId, App.Settings.lastcompanyid).First();
        }

        /// <summary>
        /// Loads the stored header, changes only PickClaimerId and writes the row back, all inside
        /// one lock so no other locked caller can run between the read and the update.
        /// </summary>
        public static void UpdateClaimOnOrder(Order order, int claimerId)
        {
            lock (locker)
            {
                OfflineOrder off = GetOfflineOrder(order);
                off.PickClaimerId = claimerId;
                BaseConn.Update(off);
            }
        }

        /// <summary>
        /// Copies every field of order onto the loaded row and reuses that row object, so Update
        /// writes to the record that was read. If the order isn't stored, the lookup throws before
        /// anything is written.
        /// </summary>
        public static void UpdateOfflineOrder(Order order)
        {
            lock (locker)
            {
                OfflineOrder off = GetOfflineOrder(order);
                off = ConvertOrderToOffline(order, off);
                BaseConn.Update(off);
            }
        }

        /// <summary>
        /// Adds one serial as available to a customer order. Its transfer tag is 0, so only the
        /// customer order lookups and deletes will find it.
        /// </summary>
        public static void AddOfflineCustomerOrderSerial(Serial serial, int coId)
        {
            lock (locker)
            {
                OfflineSerial offline = ConvertSerialToOfflineSerial(serial);
                offline.AvailableForCustomerOrderId = coId;
                offline.AvailableForTransferOrderId = 0;
                BaseConn.Insert(offline);
            }
        }

        /// <summary>
        /// Looks up a stored serial by id in the current company. First throws when there is no
        /// match.
        /// </summary>
        public static OfflineSerial GetOfflineSerial(int serialId)
        {
            lock (locker)
            {
                return BaseConn.Query<OfflineSerial>("select * from offlineserial where SerialId = ? and CompanyId = ?", serialId, App.Settings.lastcompanyid).First();
            }
        }

        /// <summary>
        /// Overwrites a stored serial's fields and both of its order tags. Both ids default to 0,
        /// so any tag not passed is cleared; for example, a call with coId 9 ties the serial to
        /// customer order 9 and clears its transfer tag. GetOfflineSerial takes locker again inside
        /// this lock, which works because the lock is reentrant.
        /// </summary>
        public static void UpdateOfflineOrderSerial(Serial serial, int coId = 0, int toId = 0)
        {
            lock (locker)
            {
                OfflineSerial off = GetOfflineSerial(serial.SerialId);
                off = ConvertSerialToOfflineSerial(serial, off);
                off.AvailableForCustomerOrderId = coId;
                off.AvailableForTransferOrderId = toId;

                BaseConn.Update(off);
            }
        }

        /// <summary>
        /// Adds one serial as available to a transfer order. Its customer tag is 0, so the customer
        /// order lookups won't return it.
        /// </summary>
        public static void AddOfflineTransferOrderSerial(Serial serial, int toId)
        {
            lock (locker)
            {
                OfflineSerial offline = ConvertSerialToOfflineSerial(serial);
                offline.AvailableForCustomerOrderId = 0;
                offline.AvailableForTransferOrderId = toId;
                BaseConn.Insert(offline);
            }
        }

        /// <summary>
        /// Inserts one extra customer order item row, converted from the allocation, for an order
        /// already stored offline.
        /// </summary>
        public static void AddOfflineCustomerOrderItem(CustomerOrderItemAllocation item)
        {
            lock (locker)
            {
                OfflineCustomerOrderItem i = ConvertCustomerOrderItemToOffline(item);
                BaseConn.Insert(i);
            }
        }

        /// <summary>
        /// Looks up one stored customer order item by its id in the current company. First throws
        /// when there is no match.
        /// </summary>
        public static OfflineCustomerOrderItem GetOfflineCustomerOrderItemById(int customerOrderItemId)
        {
            lock (locker)
            {
                return BaseConn.Query<OfflineCustomerOrderItem>("select * from offlinecustomerorderitem where CustomerOrderItemId = ? and CompanyId = ?", customerOrderItemId, App.Settings.lastcompanyid).First();
            }
        }

        /// <summary>
        /// Looks up one stored transfer order item by its id in the current company. First throws
        /// when there is no match.
        /// </summary>
        public static OfflineTransferOrderItem GetOfflineTransferOrderItemById(int transferOrderItemId)
        {
            lock (locker)
            {
                return BaseConn.Query<OfflineTransferOrderItem>("select * from offlinetransferorderitem where TransferOrderItemId = ? and CompanyId = ?", transferOrderItemId, App.Settings.lastcompanyid).First();
            }
        }

        /// <summary>
        /// Reloads the stored row for this item and overwrites its fields from item before updating
        /// it. If the row is missing, the lookup throws and nothing is written.
        /// </summary>
        public static void UpdateOfflineCustomerOrderItem(CustomerOrderItemAllocation item)
        {
            lock (locker)
            {
                var i = GetOfflineCustomerOrderItemById(item.CustomerOrderItemId);
                i = ConvertCustomerOrderItemToOffline(item, i);
                BaseConn.Update(i);
            }
        }

        /// <summary>
        /// Inserts one extra transfer order item row, converted from the allocation.
        /// </summary>
        public static void AddOfflineTransferOrderItem(TransferOrderItemAllocation item)
        {
            lock (locker)
            {
                OfflineTransferOrderItem i = ConvertTransferOrderItemToOffline(item);
                BaseConn.Insert(i);
            }
        }

        /// <summary>
        /// Reloads the stored transfer item row, copies the allocation's fields onto it and updates
        /// it. If the row is missing, the lookup throws first.
        /// </summary>
        public static void UpdateOfflineTransferOrderItem(TransferOrderItemAllocation item)
        {
            lock(locker)
            {
                var i = GetOfflineTransferOrderItemById(item.TransferOrderItemId);
                i = ConvertTransferOrderItemToOffline(item, i);
                BaseConn.Update(i);
            }
        }

        /* Cannot pick a customer or transfer order, if we have it in the picked orders */
        public static bool IsCustomerOrderSavedOffline(int CustomerOrderId)
        {
            // Returns true when at least one stored header has this customer order id in the
            // current company.
            List<OfflineOrder> coOrders = new List<OfflineOrder>();
            lock (locker)
            {
                coOrders = BaseConn.Query<OfflineOrder>("select * from offlineorder where CustomerOrderId = ? and CompanyId = ?", CustomerOrderId, App.Settings.lastcompanyid);
            }

            if (coOrders != null && coOrders.Count > 0)
            {
                return true;
            }
            return false;
        }

        public static bool IsTransferOrderSavedOffline(int TransferOrderId)
        {
            // Runs the same check as above, but matches on TransferOrderId.
            List<OfflineOrder> toOrders = new List<OfflineOrder>();
            lock (locker)
            {
                toOrders = BaseConn.Query<OfflineOrder>("select * from offlineorder where TransferOrderId = ? and CompanyId = ?", TransferOrderId, App.Settings.lastcompanyid);
            }

            if (toOrders != null && toOrders.Count > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// A transfer order counts as claimed when its stored header has a non-zero PickClaimerId.
        /// If no header is stored, the result is false. If several rows match, only the first one
        /// is checked.
        /// </summary>
        public static bool TransferOrderIsClaimed(int transferOrderId)
        {
            lock (locker)
            {
                var to = BaseConn.Query<OfflineOrder>("select * from offlineorder where CompanyId = ? and TransferOrderId = ?", App.Settings.lastcompanyid, transferOrderId).FirstOrDefault();
                if (to != null)
                {
                    return to.PickClaimerId != 0;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the headers claimed by the logged-in user in the current company, across all
        /// warehouses, sorted by customer order id.
        /// </summary>
        public static List<Order> GetOfflineClaimedOrders()
        {
            List<OfflineOrder> offlineOrders = new List<OfflineOrder>();
            List<Order> retn = new List<Order>();

            lock (locker)
            {
                offlineOrders = BaseConn.Query<OfflineOrder>($"select * from offlineorder where PickClaimerId = ? and CompanyId = ? order by customerorderid", App.LoggedInUser.userid, App.Settings.lastcompanyid);
            }

            if (offlineOrders != null)
            {
                foreach (OfflineOrder o in offlineOrders)
                {
                    Order order = ConvertOfflineToOrder(o);
                    retn.Add(order);
                }
            }

            return retn;
        }

        /// <summary>
        /// Loads the stored items for one customer order in the current company and the user's
        /// warehouse, sorted by location name so the picking order follows the locations.
        /// </summary>
        public static List<CustomerOrderItemAllocation> GetOfflineCustomerOrderItems(int customerOrderId)
        {
            List<OfflineCustomerOrderItem> offlineItems = new List<OfflineCustomerOrderItem>();
            List<CustomerOrderItemAllocation> items = new List<CustomerOrderItemAllocation>();

            lock (locker)
            {
                offlineItems = BaseConn.Query<OfflineCustomerOrderItem>($"select * from offlinecustomerorderitem where CustomerOrderId = ? and CompanyId = ? and WarehouseId = ? order by LocationName ASC", 
                    customerOrderId, App.Settings.lastcompanyid, App.LoggedInUser.whid);
            }

            if (offlineItems != null)
            {
                foreach (OfflineCustomerOrderItem o in offlineItems)
                {
                    CustomerOrderItemAllocation item = ConvertOfflineItemToCustomerOrderItem(o);
                    // LineItemQuantity isn't stored, so it is rebuilt as allocated plus picked;
                    // for example, 3 allocated and 2 picked give 5.
                    item.LineItemQuantity = item.AllocatedQuantity + item.PickedQuantity;
                    items.Add(item);
                }
            }

            return items;
        }

        /// <summary>
        /// Transfer order version of the item load. This query filters by order and company only,
        /// not by warehouse.
        /// </summary>
        public static List<TransferOrderItemAllocation> GetOfflineTransferOrderItems(int transferOrderId)
        {
            List<OfflineTransferOrderItem> offlineItems = new List<OfflineTransferOrderItem>();
            List<TransferOrderItemAllocation> items = new List<TransferOrderItemAllocation>();

            lock (locker)
            {
                offlineItems = BaseConn.Query<OfflineTransferOrderItem>($"select * from offlinetransferorderitem where TransferOrderId = ? and CompanyId = ? order by LocationName ASC", transferOrderId, App.Settings.lastcompanyid);
            }

            if (offlineItems != null)
            {
                foreach (OfflineTransferOrderItem o in offlineItems)
                {
                    TransferOrderItemAllocation item = ConvertOfflineItemToTransferOrderItem(o);
                    // Rebuilds LineItemQuantity the same way as for customer items, because the
                    // offline row doesn't store it.
                    item.LineItemQuantity = item.AllocatedQuantity + item.PickedQuantity;
                    items.Add(item);
                }
            }

            return items;
        }

        /// <summary>
        /// Groups the serials available to a customer order, in the current company and the user's
        /// warehouse, by the pair (item master id, location id). For example, three serials of item
        /// 7, two at location 12 and one at location 15, give key (7,12) with two serials and key
        /// (7,15) with one.
        /// </summary>
        public static Dictionary<Tuple<int, int>, List<Serial>> GetAvailableOfflineCustomerOrderSerials(int customerOrderId)
        {
            List<OfflineSerial> offlineSerials = new List<OfflineSerial>();
            List<Serial> serials = new List<Serial>();
            Dictionary<Tuple<int, int>, List<Serial>> retn = new Dictionary<Tuple<int, int>, List<Serial>>();

            lock (locker)
            {
                offlineSerials = BaseConn.Query<OfflineSerial>($"select * from offlineserial where AvailableForCustomerOrderId = ? and CompanyId = ? and WarehouseId = ?", 
                    customerOrderId, App.Settings.lastcompanyid, App.LoggedInUser.whid);
            }

            if (offlineSerials != null)
            {
                foreach (OfflineSerial s in offlineSerials)
                {
                    Serial serial = ConvertOfflineSerialToSerial(s);
                    serials.Add(serial);
                }
            }

            foreach (var serial in serials)
            {
                // Tuple keys compare by value, so serials with the same item and location end up
                // under one key.
                var key = new Tuple<int, int>(serial.Item.IMasterId, serial.Location.Id);
                var serialsList = new List<Serial>() { serial };
                if (retn.ContainsKey(key))
                {
                    retn[key].Add(serial);
                }
                else
                {
                    retn.Add(key, serialsList);
                }
            }

            return retn;
        }

        /// <summary>
        /// Transfer order version of the serial grouping, with the same (item, location) keys. It
        /// filters by company but not by warehouse.
        /// </summary>
        public static Dictionary<Tuple<int, int>, List<Serial>> GetAvailableOfflineTransferOrderSerials(int transferOrderId)
        {
            List<OfflineSerial> offlineSerials = new List<OfflineSerial>();
            List<Serial> serials = new List<Serial>();
            Dictionary<Tuple<int, int>, List<Serial>> retn = new Dictionary<Tuple<int, int>, List<Serial>>();

            lock (locker)
            {
                offlineSerials = BaseConn.Query<OfflineSerial>($"select * from offlineserial where AvailableForTransferOrderId = ? and CompanyId = ?", transferOrderId, App.Settings.lastcompanyid);
            }

            if (offlineSerials != null)
            {
                foreach (OfflineSerial s in offlineSerials)
                {
                    Serial serial = ConvertOfflineSerialToSerial(s);
                    serials.Add(serial);
                }
            }

            foreach (var serial in serials)
            {
                var key = new Tuple<int, int>(serial.Item.IMasterId, serial.Location.Id);
                var serialsList = new List<Serial>() { serial };
                if (retn.ContainsKey(key))
                {
                    retn[key].Add(serial);
                }
                else
                {
                    retn.Add(key, serialsList);
                }
            }

            return retn;
        }

        /// <summary>
        /// Copies the header fields onto a new row, or onto the passed-in row when an existing
        /// record is being updated. CompanyId always comes from the current setting, not from the
        /// order.
        /// </summary>
        public static OfflineOrder ConvertOrderToOffline(Order order, OfflineOrder? offlineOrder = null)
        {
            if (offlineOrder == null)
            {
                offlineOrder = new OfflineOrder();
            }
            offlineOrder.CustomerOrderId = order.CustomerOrderId;
            offlineOrder.TransferOrderId = order.TransferOrderId;
            offlineOrder.OrderNumber = order.OrderNumber;
            offlineOrder.CustomerFullName = order.CustomerFullName;
            offlineOrder.OrderedDate = order.OrderedDate;
            // PickClaimerId is what GetOfflineClaimedOrders and TransferOrderIsClaimed read.
            offlineOrder.PickClaimerId = order.PickClaimerId; /*Very Important*/
            offlineOrder.ColorIndex = order.ColorIndex;
            // PartiallyAllocated decides whether GetOfflineOrders returns this order when called
            // with its default argument.
            offlineOrder.PartiallyAllocated = order.PartiallyAllocated;/*Very Important*/
            offlineOrder.CompanyId = App.Settings.lastcompanyid;
            offlineOrder.PickedCount = order.PickedCount;
            offlineOrder.DropShipCount = order.DropShipCount;
            offlineOrder.OrderedCount = order.OrderedCount;
            offlineOrder.WhId = order.WhId;

            return offlineOrder;
        }

        /// <summary>
        /// Copies the stored header back onto a new Order. CompanyId is not copied, because Order
        /// isn't given one here.
        /// </summary>
        public static Order ConvertOfflineToOrder(OfflineOrder offlineOrder)
        {
            Order reOrder = new Order();
            reOrder.CustomerOrderId = offlineOrder.CustomerOrderId;
            reOrder.TransferOrderId = offlineOrder.TransferOrderId;
            reOrder.OrderNumber = offlineOrder.OrderNumber;
            reOrder.CustomerFullName = offlineOrder.CustomerFullName;
            reOrder.OrderedDate = offlineOrder.OrderedDate;
            reOrder.PickClaimerId = offlineOrder.PickClaimerId;
            reOrder.ColorIndex = offlineOrder.ColorIndex;
            reOrder.PartiallyAllocated = offlineOrder.PartiallyAllocated;
            reOrder.PickedCount = offlineOrder.PickedCount;
            reOrder.DropShipCount = offlineOrder.DropShipCount;
            reOrder.OrderedCount = offlineOrder.OrderedCount;
            reOrder.WhId = offlineOrder.WhId;

            return reOrder;
        }

        /// <summary>
        /// Flattens an allocation into one offline row. It reads the nested CustomerOrder, Company,
        /// ItemMaster, Warehouse and Location objects, so all of them must be non-null. Pass an
        /// existing row to update that row instead of creating a new one.
        /// </summary>
        public static OfflineCustomerOrderItem ConvertCustomerOrderItemToOffline(CustomerOrderItemAllocation item, OfflineCustomerOrderItem? offlineitem = null)
        {
            if (offlineitem == null)
            {
                offlineitem = new OfflineCustomerOrderItem();
            }           
            offlineitem.CustomerOrderItemId = item.CustomerOrderItemId;
            offlineitem.CustomerOrderId = item.CustomerOrder.CompanyId;
            offlineitem.CompanyId = item.Company.CompanyId;
            offlineitem.IMasterId = item.ItemMaster.IMasterId;
            offlineitem.SKU = item.ItemMaster.SKU;
            offlineitem.UPC = item.ItemMaster.UPC;
            offlineitem.Description = item.ItemMaster.Description;
            offlineitem.OrderQuantity = item.OrderQuantity;
            offlineitem.OrderUOM = item.OrderUOM;
            offlineitem.Quantity = item.Quantity;
            offlineitem.CustomerPrice = item.CustomerPrice;
            offlineitem.DiscountPercentage = item.DiscountPercentage;
            offlineitem.PartOfKit = item.PartOfKit;
            offlineitem.ColorIndex = item.ColorIndex;
            offlineitem.WarehouseId = item.Warehouse.WarehouseId;
            offlineitem.WarehouseName = item.Warehouse.WarehouseName;
            offlineitem.LocationId = item.Location.Id;
            offlineitem.LocationName = item.Location.Name;
            offlineitem.AllocatedQuantity = item.AllocatedQuantity;
            offlineitem.PickedQuantity = item.PickedQuantity;
            offlineitem.ShippedQuantity = item.ShippedQuantity;
            offlineitem.LotNumber = item.LotNumber;
            offlineitem.ExpirationDate = item.ExpirationDate;
            offlineitem.Serialized = item.Serialized;

            return offlineitem;
        }

        /// <summary>
        /// Rebuilds an allocation, creating new mini objects from the flat columns. Fields the row
        /// doesn't store, such as LineItemQuantity, keep their default values, so callers like
        /// GetOfflineCustomerOrderItems fill them in afterwards.
        /// </summary>
        public static CustomerOrderItemAllocation ConvertOfflineItemToCustomerOrderItem(OfflineCustomerOrderItem offlineItem)
        {
            CustomerOrderItemAllocation itm = new CustomerOrderItemAllocation();
            CustomerOrderMini co = new CustomerOrderMini();
            co.CompanyId = offlineItem.CustomerOrderId;

            CompanyMini cm = new CompanyMini();
            cm.CompanyId = offlineItem.CompanyId;

            ItemMasterMini im = new ItemMasterMini();
            im.IMasterId = offlineItem.IMasterId;
            im.Description = offlineItem.Description;
            im.SKU = offlineItem.SKU;
            im.UPC = offlineItem.UPC;

            WarehouseMini wh = new WarehouseMini();
            wh.WarehouseId = offlineItem.WarehouseId;
            wh.WarehouseName = offlineItem.WarehouseName;

            // The location object is created here but only filled further down, just before it is
            // assigned to the item.
            LocationMini lmini = new LocationMini();

            itm.CustomerOrderItemId = offlineItem.CustomerOrderItemId;
            itm.CustomerOrder = co;
            itm.Company = cm;
            itm.ItemMaster = im;
            itm.OrderQuantity = offlineItem.OrderQuantity;
            itm.OrderUOM = offlineItem.OrderUOM;
            itm.Quantity = offlineItem.Quantity;
            itm.CustomerPrice = offlineItem.CustomerPrice;
            itm.DiscountPercentage = offlineItem.DiscountPercentage;
            itm.PartOfKit = offlineItem.PartOfKit;
            itm.ColorIndex = offlineItem.ColorIndex;
            lmini.Id = offlineItem.LocationId;
            lmini.Name = offlineItem.LocationName;
            itm.Warehouse = wh;
            itm.Location = lmini;
            itm.AllocatedQuantity = offlineItem.AllocatedQuantity;
            itm.PickedQuantity = offlineItem.PickedQuantity;
            itm.ShippedQuantity = offlineItem.ShippedQuantity;
            itm.LotNumber = offlineItem.LotNumber;
            itm.ExpirationDate = offlineItem.ExpirationDate;
            itm.Serialized = offlineItem.Serialized;

            return itm;
        }

        /// <summary>
        /// Flattens a transfer allocation. It has no order quantity, price, discount, kit or
        /// shipped fields, and it needs non-null TransferOrder, Company, ItemMaster, Warehouse and
        /// Location objects.
        /// </summary>
        public static OfflineTransferOrderItem ConvertTransferOrderItemToOffline(TransferOrderItemAllocation item, OfflineTransferOrderItem? offlineitem = null)
        {
            if (offlineitem == null)
            {
                offlineitem = new OfflineTransferOrderItem();
            }
            offlineitem.TransferOrderItemId = item.TransferOrderItemId;
            offlineitem.TransferOrderId = item.TransferOrder.TransferOrderId;
            offlineitem.CompanyId = item.Company.CompanyId;
            offlineitem.IMasterId = item.ItemMaster.IMasterId;
            offlineitem.SKU = item.ItemMaster.SKU;
            offlineitem.UPC = item.ItemMaster.UPC;
            offlineitem.Description = item.ItemMaster.Description;
            offlineitem.Quantity = item.Quantity;
            offlineitem.UOM = item.UOM;
            offlineitem.ColorIndex = item.ColorIndex;
            offlineitem.WarehouseId = item.Warehouse.WarehouseId;
            offlineitem.WarehouseName = item.Warehouse.WarehouseName;
            offlineitem.LocationId = item.Location.Id;
            offlineitem.LocationName = item.Location.Name;
            offlineitem.AllocatedQuantity = item.AllocatedQuantity;
            offlineitem.PickedQuantity = item.PickedQuantity;
            offlineitem.LotNumber = item.LotNumber;
            offlineitem.ExpirationDate = item.ExpirationDate;
            offlineitem.Serialized = item.Serialized;

            return offlineitem;
        }

        /// <summary>
        /// Rebuilds a transfer allocation from a stored row using fresh mini objects.
        /// LineItemQuantity is again left for the caller to fill in.
        /// </summary>
        public static TransferOrderItemAllocation ConvertOfflineItemToTransferOrderItem(OfflineTransferOrderItem offlineItem)
        {

            TransferOrderItemAllocation itm = new TransferOrderItemAllocation();
            TransferOrderMini to = new TransferOrderMini();
            to.TransferOrderId = offlineItem.TransferOrderId;

            CompanyMini cm = new CompanyMini();
            cm.CompanyId = offlineItem.CompanyId;

            ItemMasterMini im = new ItemMasterMini();
            im.IMasterId = offlineItem.IMasterId;
            im.Description = offlineItem.Description;
            im.SKU = offlineItem.SKU;
            im.UPC = offlineItem.UPC;

            WarehouseMini wh = new WarehouseMini();
            wh.WarehouseId = offlineItem.WarehouseId;
            wh.WarehouseName = offlineItem.WarehouseName;

            LocationMini lmini = new LocationMini();
            lmini.Id = offlineItem.LocationId;
            lmini.Name = offlineItem.LocationName;

            itm.TransferOrderItemId = offlineItem.TransferOrderItemId;
            itm.TransferOrder = to;
            itm.Company = cm;
            itm.ItemMaster = im;
            itm.UOM = offlineItem.UOM;
            itm.Quantity = offlineItem.Quantity;
            itm.ColorIndex = offlineItem.ColorIndex;
            itm.Warehouse = wh;
            itm.Location = lmini;
            itm.AllocatedQuantity = offlineItem.AllocatedQuantity;
            itm.PickedQuantity = offlineItem.PickedQuantity;
            itm.LotNumber = offlineItem.LotNumber;
            itm.ExpirationDate = offlineItem.ExpirationDate;
            itm.Serialized = offlineItem.Serialized;

            return itm;
        }

        /// <summary>
        /// Flattens a serial and needs non-null Company, Item, Warehouse and Location objects. It
        /// doesn't set the two availability tags; every caller sets them right after this call.
        /// </summary>
        public static OfflineSerial ConvertSerialToOfflineSerial(Serial serial, OfflineSerial? offlineSerial = null)
        {
            if (offlineSerial == null)
            {
                offlineSerial = new OfflineSerial();
            }
            offlineSerial.SerialId = serial.SerialId;
            offlineSerial.SerialNumber = serial.SerialNumber;
            offlineSerial.ClientId = serial.ClientId;
            offlineSerial.ReserveForOrderId = serial.ReserveForOrderId;
            offlineSerial.ReserveForTransferId = serial.ReserveForTransferId;
            offlineSerial.CompanyId = serial.Company.CompanyId;
            offlineSerial.IMasterId = serial.Item.IMasterId;
            offlineSerial.SKU = serial.Item.SKU;
            offlineSerial.UPC = serial.Item.UPC;
            offlineSerial.Description = serial.Item.Description;
            offlineSerial.WarehouseId = serial.Warehouse.WarehouseId;
            offlineSerial.WarehouseName = serial.Warehouse.WarehouseName;
            offlineSerial.LocationId = serial.Location.Id;
            offlineSerial.LocationName = serial.Location.Name;

            return offlineSerial;
        }

        /// <summary>
        /// Rebuilds a Serial with new mini objects. The availability tags are not copied onto it,
        /// so the returned serial doesn't show which order it was stored for.
        /// </summary>
        public static Serial ConvertOfflineSerialToSerial(OfflineSerial offlineSerial)
        {
            Serial serial = new Serial();
            CompanyMini company = new CompanyMini();
            ItemMasterMini item = new ItemMasterMini();
            WarehouseMini wh = new WarehouseMini();
            LocationMini loc = new LocationMini();

            serial.SerialId = offlineSerial.SerialId;
            serial.SerialNumber = offlineSerial.SerialNumber;
            serial.ClientId = offlineSerial.ClientId;
            serial.ReserveForOrderId = offlineSerial.ReserveForOrderId;
            serial.ReserveForTransferId = offlineSerial.ReserveForTransferId;
            company.CompanyId = offlineSerial.CompanyId;
            serial.Company = company;
            item.IMasterId = offlineSerial.IMasterId;
            item.SKU = offlineSerial.SKU;
            item.UPC = offlineSerial.UPC;
            serial.Item = item;
            // Item was assigned just above, so this sets the Description on the same object.
            serial.Item.Description = offlineSerial.Description;
            wh.WarehouseId = offlineSerial.WarehouseId;
            wh.WarehouseName = offlineSerial.WarehouseName;
            serial.Warehouse = wh;
            loc.Id = offlineSerial.LocationId;
            loc.Name = offlineSerial.LocationName;
            serial.Location = loc;

            return serial;
        }

        /// <summary>
        /// Returns the distinct customer order ids that have picks for the logged-in user in the
        /// current company. Each row only fills customerorderid, and the HashSet would also drop
        /// any duplicates.
        /// </summary>
        public static HashSet<int> GetPickedCustomerOrderIds()
        {
            lock (locker)
            {
                var picks = BaseConn.Query<CustomerOrderPick>("select distinct customerorderid from customerorderpick where userid = ? and companyid = ?", App.LoggedInUser.userid, App.Settings.lastcompanyid);

                HashSet<int> retn = new HashSet<int>();
                foreach (CustomerOrderPick pick in picks)
                {
                    retn.Add(pick.customerorderid);
                }

                return retn;
            }
        }

        /// <summary>
        /// Returns true when this serial string is already recorded in any pick serial row for the
        /// current company, whatever the user or order.
        /// </summary>
        public static bool IsSerialScanned(string serial)
        {
            lock(locker)
            {
                return (BaseConn.Query<CustomerOrderPickSerial>("select * from customerorderpickserial where serial = ? and companyid = ?", serial, App.Settings.lastcompanyid).Count != 0);
            }
        }

        /// <summary>
        /// Deletes the pick rows for this order for the logged-in user only, but deletes its serial
        /// rows for every user in the company, because the serial table is filtered by order and
        /// company alone.
        /// </summary>
        public static void RemoveCustomerOrderPickById(int customerOrderId)
        {
            lock (locker)
            {
                BaseConn.Execute("delete from customerorderpick where customerorderid = ? and userid = ? and companyid = ?", customerOrderId, App.LoggedInUser.userid, App.Settings.lastcompanyid);
                BaseConn.Execute("delete from customerorderpickserial where customerorderid = ? and companyid = ?", customerOrderId, App.Settings.lastcompanyid);
            }
        }
    }
}
