/*
 * Keeps local SQLite copies of pick orders, cycle counts, transfer-order receives and stock, so
 * the app can keep working without a connection. It also replays claims made while offline once a
 * connection returns. SaveOfflineTableData, or its background variant, refreshes pick orders
 * first, then cycle counts, then transfer-order receives. For each of these three, the server
 * fetch runs before the matching local delete, so a failed fetch leaves the earlier offline rows
 * in place. The read methods hand off to data-access classes that turn offline rows back into
 * REST-shaped objects. AttemptRestServices is the reconnect path, and company, warehouse and user
 * come from App.Settings and App.LoggedInUser.
 */
using Core.Data;
using Core.Rest;
using ItemMaster = Core.Data.ItemMaster;
using Microsoft.Maui.Storage;
using Sentry;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading.Tasks;

namespace Core
{
    public static class OfflineManager
    {
        /// <summary>
        /// fullyAllocated is passed through unchanged; GetOrdersCount sets it from the
        /// partial-orders setting.
        /// </summary>
        public static List<Order> GetOfflineOrders(bool fullyAllocated = true)
        {
            return CustomerOrderPickDataAccess.GetOfflineOrders(fullyAllocated);
        }

        /// <summary>
        /// Merges a server copy of a customer order into the local store. If the order is already
        /// stored, it updates the header and upserts each item line by CustomerOrderItemId and each
        /// serial by SerialId. Otherwise it saves the order, items and serials in one call. Stored
        /// lines or serials missing from the incoming lists are left as they are.
        /// </summary>
        private static void CheckCustomerOrderOrderAndItemsExist(Order order, List<CustomerOrderItemAllocation> items, List<Serial> serials)
        {
            // The stored order is found by CustomerOrderId alone; TransferOrderId is not consulted
            // on this path.
            if (CustomerOrderPickDataAccess.IsCustomerOrderSavedOffline(order.CustomerOrderId) == true)
            {
                // update the order if it exists
                CustomerOrderPickDataAccess.UpdateOfflineOrder(order);

                // Stored lines are loaded once, before the loop, so each incoming line is matched
                // against the same snapshot.
                List<CustomerOrderItemAllocation> offlineItems = CustomerOrderPickDataAccess.GetOfflineCustomerOrderItems(order.CustomerOrderId);
                // loop through the rest order lines
                foreach (CustomerOrderItemAllocation item in items)
                {
                    // check if the item line exists in offline
                    CustomerOrderItemAllocation offlineItem = offlineItems.Find((offlineItem) => offlineItem.CustomerOrderItemId == item.CustomerOrderItemId);
                    // A missing match adds the incoming line; a match is overwritten with the
                    // incoming line's values.
                    if (offlineItem == null)
                    {
                        // add the rest item to offline if it doesn't exist
                        CustomerOrderPickDataAccess.AddOfflineCustomerOrderItem(item);
                    }
                    else
                    {
                        // update the offline item if it exists
                        CustomerOrderPickDataAccess.UpdateOfflineCustomerOrderItem(item);
                    }
                }

                //loop through the available serials
                List<Serial> currentProcessedSerials = CustomerOrderPickDataAccess.GetAvailableOfflineCustomerOrderSerials(order.CustomerOrderId).SelectMany(x => x.Value).ToList();
                // The stored serials arrive grouped, and SelectMany flattens every group into one
                // list so each incoming serial can be looked up by SerialId.
                foreach (var serial in serials)
                {
                    // A serial counts as existing if its SerialId appears in any stored group,
                    // whatever item or location that group belongs to.
                    Serial existing = currentProcessedSerials.Find((offlineSerial) => offlineSerial.SerialId == serial.SerialId);
                    if (existing == null)
                    {
                        // add the serial to offline if it doesn't already exits
                        CustomerOrderPickDataAccess.AddOfflineCustomerOrderSerial(serial, order.CustomerOrderId);
                    }
                    else
                    {
                        // update the offline serial if it exits
                        CustomerOrderPickDataAccess.UpdateOfflineOrderSerial(existing, order.CustomerOrderId, 0);
                    }
                }
            }
            else
            {
                //save the customer order and its items and serials offline
                CustomerOrderPickDataAccess.SaveClaimedCustomerOrderOffline(order, items, serials);
            }
        }

        /// <summary>
        /// Transfer-order counterpart of the method above. The lookups are keyed on TransferOrderId
        /// and TransferOrderItemId, and the steps run in the same order: update the header, upsert
        /// the lines, then upsert the serials.
        /// </summary>
        private static void CheckTansferOrderOrderAndItemsExist(Order order, List<TransferOrderItemAllocation> items, List<Serial> serials)
        {
            if (CustomerOrderPickDataAccess.IsTransferOrderSavedOffline(order.TransferOrderId) == true)
            {
                // update the order if it exists
                CustomerOrderPickDataAccess.UpdateOfflineOrder(order);

                // As in the customer-order version, the stored lines are read once and every
                // incoming line is matched against that list.
                List<TransferOrderItemAllocation> offlineItems = CustomerOrderPickDataAccess.GetOfflineTransferOrderItems(order.TransferOrderId);
                // loop through the rest order lines
                foreach (TransferOrderItemAllocation item in items)
                {
                    // check if the item line exists in offline
                    TransferOrderItemAllocation offlineItem = offlineItems.Find((offlineItem) => offlineItem.TransferOrderItemId == item.TransferOrderItemId);
                    if (offlineItem == null)
                    {
                        // add the rest item to offline if it doesn't exist
                        CustomerOrderPickDataAccess.AddOfflineTransferOrderItem(item);
                    }
                    else
                    {
                        // update the offline item if it exists
                        CustomerOrderPickDataAccess.UpdateOfflineTransferOrderItem(item);
                    }
                }

                //loop through the available serials
                List<Serial> currentProcessedSerials = CustomerOrderPickDataAccess.GetAvailableOfflineTransferOrderSerials(order.TransferOrderId).SelectMany(x => x.Value).ToList();
                // Serials are matched by SerialId across all stored groups for this transfer
                // order.
                foreach (var serial in serials)
                {
                    Serial existing = currentProcessedSerials.Find((offlineSerial) => offlineSerial.SerialId == serial.SerialId);
                    if (existing == null)
                    {
                        // add the serial to offline if it doesn't already exits
                        CustomerOrderPickDataAccess.AddOfflineTransferOrderSerial(serial, order.TransferOrderId);
                    }
                    else
                    {
                        // update the offline serial if it exits
                        CustomerOrderPickDataAccess.UpdateOfflineOrderSerial(existing, 0, order.TransferOrderId);
                    }
                }
            }
            else
            {
                //save the transfer order and its items and serials offline
                CustomerOrderPickDataAccess.SaveClaimedTransferOrderOffline(order, items, serials);
            }
        }

        /// <summary>
        /// Rebuilds the offline pick-order tables from the server. It returns false when the fetch
        /// fails, and in that case the local orders are not deleted.
        /// </summary>
        private static async Task<bool> SaveOrdersOffline()
        {
            // With partial orders enabled (setting 1), "open" orders are requested with the extra
            // flag true. With any other value, "pick" orders are requested.
            Task<List<Order>> task = App.Settings.enablepartialorders == 1 ? RestManager.GetOrdersAysnc("open", true) : RestManager.GetOrdersAysnc("pick");
            List<Order> pickOrders = null;
            try
            {
                pickOrders = await task;
                // The delete runs only after the await succeeds, so the old offline orders survive
                // any fetch failure.
                CustomerOrderPickDataAccess.DeleteAllOfflineOrders();
            }
            catch (OfflineException ex)
            {
                // An OfflineException returns false without being reported, unlike the general
                // catch below.
                return false;
            }
            catch (Exception ex)
            {
                App.ReportException(ex);
                return false;
            }
            
            // Each order is saved as a customer order when CustomerOrderId is above 0, and as a
            // transfer order otherwise.
            for (int i = 0; i < pickOrders.Count; i++) 
            {
                Order order = pickOrders[i];
                if (order.CustomerOrderId > 0)
                {
                    // Available serials are grouped by (ItemMasterId, LocationId). Example: two
                    // entries for item 7 at location 3, holding 2 and 1 serials, become one key
                    // with 3 serials. AddRange appends into the first entry's own Serials list.
                    Dictionary<Tuple<int, int>, List<Serial>> serialDict = new Dictionary<Tuple<int, int>, List<Serial>>();
                    List<Serial> serials = new List<Serial>();
                    try
                    {
                        // Item masters are read from local storage again for every order inside
                        // the loop.
                        List<ItemMaster> itemMasters = ItemMasterDataAccess.GetItemMasters(true);
                        foreach (CustomerOrderItemAllocation item in order.COItems)
                        {
                            // Each allocation line is matched to a local item master by IMasterId.
                            // If no master matches, the line keeps its own user fields.
                            ItemMaster serial = itemMasters.Find((iMaster) => iMaster.imasterid == item.ItemMaster.IMasterId);
                            if (serial != null)
                            {
                                item.Userfield1 = serial.userfield1;
                                item.Userfield2 = serial.userfield2;
                                item.Userfield3 = serial.userfield3;
                                item.Userfield4 = serial.userfield4;
                                item.Userfield5 = serial.userfield5;
                            }
                        }
                        foreach (AvailableSerials serial in order.AvailableSerials)
                        {
                            Tuple<int, int> tuple = new Tuple<int, int>(serial.ItemMasterId, serial.LocationId);
                            if (serialDict.ContainsKey(tuple))
                            {
                                serialDict[tuple].AddRange(serial.Serials);
                            }
                            else
                            {
                                serialDict.Add(tuple, serial.Serials);
                            }
                        }
                        // The flattened list holds every serial from every AvailableSerials entry,
                        // with serials of the same key placed together.
                        serials = serialDict.SelectMany(x => x.Value).ToList();

                    }
                    catch (Exception)
                    {
                        // Any failure while enriching skips this order entirely. Because the local
                        // delete has already run, the order is then absent offline until the next
                        // refresh.
                        continue;
                    }

                    // Items are saved with the user fields copied above, since the same COItems
                    // objects were modified in place.
                    CustomerOrderPickDataAccess.SaveClaimedCustomerOrderOffline(order, order.COItems, serials);
                }
                else
                {
                    // Same enrichment as the customer branch, applied to TOItems and saved through
                    // the transfer-order call.
                    Dictionary<Tuple<int, int>, List<Serial>> serialDict = new Dictionary<Tuple<int, int>, List<Serial>>();
                    List<Serial> serials = new List<Serial>();
                    try
                    {
                        List<ItemMaster> itemMasters = ItemMasterDataAccess.GetItemMasters(true);
                        foreach (TransferOrderItemAllocation item in order.TOItems)
                        {
                            ItemMaster serial = itemMasters.Find((iMaster) => iMaster.imasterid == item.ItemMaster.IMasterId);
                            if (serial != null)
                            {
                                item.Userfield1 = serial.userfield1;
                                item.Userfield2 = serial.userfield2;
                                item.Userfield3 = serial.userfield3;
                                item.Userfield4 = serial.userfield4;
                                item.Userfield5 = serial.userfield5;
                            }
                        }
                        foreach (AvailableSerials serial in order.AvailableSerials)
                        {
                            Tuple<int,int> tuple = new Tuple<int,int>(serial.ItemMasterId, serial.LocationId);
                            if (serialDict.ContainsKey(tuple))
                            {
                                serialDict[tuple].AddRange(serial.Serials);
                            }
                            else
                            {
                                serialDict.Add(tuple, serial.Serials);
                            }
                        }
                        serials = serialDict.SelectMany(x => x.Value).ToList();
                    }
                    catch (Exception)
                    {
                        // A failure here also drops just this transfer order and moves on to the
                        // next one.
                        continue;
                    }
                    CustomerOrderPickDataAccess.SaveClaimedTransferOrderOffline(order, order.TOItems, serials);
                }
            }
            // Returns true even when some orders were skipped by the continue statements above.
            return true;
               
        }

        /// <summary>
        /// Updates the claimer on the stored order and queues a claim row for ProcessClaims to send
        /// later. A claimerId of 0 (the default) queues an unclaim, because ProcessClaims only
        /// claims when userid is above 0. The claimer is then read back from the stored order.
        /// </summary>
        public static UserMini UpdateClaimOnOfflineOrder(Order order, int claimerId = 0)
        {
            CustomerOrderPickDataAccess.UpdateClaimOnOrder(order, claimerId);
            ClaimDataAccess.SaveClaimOffline(claimerId, order.CustomerOrderId, order.TransferOrderId, 0, 0);
            return GetClaimer(order);
        }

        /// <summary>
        /// The order type is chosen the same way as in SaveOrdersOffline: a positive
        /// CustomerOrderId means a customer order, and anything else is looked up by
        /// TransferOrderId.
        /// </summary>
        public static bool CheckOfflineOrderExists(Order order)
        {
            bool isOfflineOrder = false;
            if (order.CustomerOrderId > 0)
            {
                isOfflineOrder = CustomerOrderPickDataAccess.IsCustomerOrderSavedOffline(order.CustomerOrderId);
            }
            else
            {
                isOfflineOrder = CustomerOrderPickDataAccess.IsTransferOrderSavedOffline(order.TransferOrderId);
            }
            return isOfflineOrder;
        }

        public static List<CustomerOrderItemAllocation> GetCustomerOrderItemsAllocationById(int customerOrderId)
        {
            return CustomerOrderPickDataAccess.GetOfflineCustomerOrderItems(customerOrderId);
        }
        public static List<TransferOrderItemAllocation> GetTransferOrderItemsAllocationById(int transferOrderId)
        {
            return CustomerOrderPickDataAccess.GetOfflineTransferOrderItems(transferOrderId);
        }

        /// <summary>
        /// Returns a UserMini with only UserId set, taken from the stored PickClaimerId. It returns
        /// null when the order is not stored offline.
        /// </summary>
        public static UserMini GetClaimer(Order order)
        {
            if (CheckOfflineOrderExists(order))
            {
                OfflineOrder offlineOrder = CustomerOrderPickDataAccess.GetOfflineOrder(order);
                return new UserMini() { UserId = offlineOrder.PickClaimerId};
            }
            else
            {
                return null;
            }
        }

        public static int GetOrdersCount()
        {
            // Setting 0 passes true and any other value passes false. Example: with partial orders
            // enabled (1), the count comes from GetOfflineOrders(false).
            return GetOfflineOrders(App.Settings.enablepartialorders == 0).Count;
        }

        public static int GetCycleCountsCount()
        {
            return GetCycleCounts().Count;
        }

        public static List<CycleCount> GetCycleCounts()
        {
            return CycleCountLocationCountDataAccess.GetOfflineCycleCounts();
        }

        /// <summary>
        /// The cycle count can be identified by its server id, by its offline id, or by both.
        /// </summary>
        public static List<CycleCountLocation> GetCycleCountLocationsById(int cycleCountId, int offlineCycleCountId = 0)
        {
            return CycleCountLocationCountDataAccess.GetOfflineCycleCountLocations(cycleCountId, offlineCycleCountId);
        }

        public static List<CycleCountLocation> GetAllCycleCountLocations()
        {
            return CycleCountLocationCountDataAccess.GetOfflineCycleCountLocations(0, 0);
        }

        /// <summary>
        /// Loads the stored cycle count, queues a claim with the cycle count id in the fourth slot,
        /// then marks the row claimed and writes it back. The returned UserMini is built from
        /// claimerId, not read back from storage.
        /// </summary>
        public static UserMini UpdateCycleCountClaim(int ccId, int claimerId, int offCcId = 0)
        {
            OfflineCycleCount offline = CycleCountLocationCountDataAccess.GetOfflineCycleCount(ccId, offCcId);
            ClaimDataAccess.SaveClaimOffline(claimerId, 0, 0, ccId, 0);
            offline.ClaimerUserId = claimerId;
            offline.Claimed = true;
            UpdateCycleCount(offline);
            return new UserMini() { UserId = claimerId};
        }

        public static void UpdateCycleCount(OfflineCycleCount cc)
        {
            CycleCountLocationCountDataAccess.UpdateOfflineCycleCount(cc);
        }

        /// <summary>
        /// The header is saved first so that its generated offlinecyclecountid can be stamped on
        /// each location before that location is saved. Saving the locations first would leave them
        /// without the link. The result is built from the stored header, not from the cc argument.
        /// </summary>
        public static CycleCount SaveCycleCountOffline(CycleCount cc)
        {

            OfflineCycleCount offlineCC = CycleCountLocationCountDataAccess.SaveClaimedCycleCountOffline(cc);
            foreach (var loc in cc.CycleCountLocations)
            {
                loc.OfflineCycleCountId = offlineCC.offlinecyclecountid;
                CycleCountLocationCountDataAccess.SaveClaimedCycleCountLocation(loc);
            }
            return CycleCountLocationCountDataAccess.ConvertOfflineToCycleCount(offlineCC);
        }

        /// <summary>
        /// Refreshes offline cycle counts only for users with the stock-taker role. Otherwise it
        /// returns false before any network call.
        /// </summary>
        public static async Task<bool> SaveCycleCountsOffline()
        {
            if (UserRoleManager.CheckStockTakerRole(UserDataAccess.GetAllUserRoles(App.LoggedInUser.userid)) == false)
            {
                return false;
            }
            List<CycleCount> counts;
            try
            {

                counts = await RestManager.GetCycleCountsAsync(false, true);
                // As with orders, the local delete follows a successful fetch, so a failed fetch
                // keeps the old cycle counts.
                CycleCountLocationCountDataAccess.DeleteAllOfflineCycleCounts();
            }
            catch (OfflineException ex)
            {
                // OfflineException is returned as false silently, while other exceptions are
                // reported first.
                return false;
            }
            catch (Exception ex)
            {
                App.ReportException(ex);
                return false;
            }

            // Each count is saved through SaveCycleCountOffline, which links its locations to the
            // new header row.
            foreach (CycleCount cc in counts)
            {
                SaveCycleCountOffline(cc);
            }
            return true;
        }

        public static void SaveStockAdjustmentOffline(StockAdjustment sa)
        {
            CycleCountLocationCountDataAccess.SaveStockAdjustmentOffline(sa);
        }

        public static List<InventoryItemLocation> GetInvetoryItemLocations(int imasterid)
        {
            return InventoryDataAccess.GetInventoryItemLocations(imasterid);
        }

        public static List<InventoryItem> GetInvetoryItems()
        {
            return InventoryDataAccess.GetInventoryItems();
        }

        public static List<InventoryStockAdjustItem> GetSplitInventoryStockAdjustItems(int imasterid)
        {
            return InventoryDataAccess.GetSplitLocationInvItems(imasterid);
        }

        public static List<StockAdjustment> GetStockAdjustments()
        {
            return CycleCountLocationCountDataAccess.GetStockAdjustments();
        }

        public static void DeleteStockAdjustmentById(int stockAdjustmentId)
        {
            CycleCountLocationCountDataAccess.DeleteStockAdjustmentById(stockAdjustmentId);
        }


        /// <summary>
        /// Checks a login against local user data. All four data-access connections are reset
        /// first, so the lookup runs on fresh connections.
        /// </summary>
        public static Data.User GetUserByLoginCredentials(string username, string password)
        {
            CoreDataAccess.ResetConnection();
            InventoryDataAccess.ResetConnection();
            ReferenceDataAccess.ResetConnection();
            BaseDataAccess.ResetConnection();

            var sha1 = System.Security.Cryptography.SHA1.Create();
            byte[] inputBytes = System.Text.Encoding.UTF8.GetBytes(password);
            // The password is hashed with SHA-1 over its UTF-8 bytes and written as lowercase hex.
            // That gives a 40-character string, which is compared in place of the plain text.
            string encodedPassword = String.Concat(sha1.ComputeHash(inputBytes).Select(h => h.ToString("x2")));

            try 
            {
                return UserDataAccess.GetUserByLoginCredentials(username, encodedPassword);
            }
            catch (Exception ex)
            {
                // Any failure during the lookup is returned to the caller as null.
                return null;
            }
        }

        /// <summary>
        /// Finds the stored receive either by transfer order and company or by offlineId. Tags and
        /// items are then loaded by the stored row's OfflineTransferOrderReceiveId, not by the
        /// transfer order id.
        /// </summary>
        public static TransferOrderReceive GetTransferOrderReceive(int transferOrderId, int companyId, int offlineId = 0)
        {
            TransferOrderReceiveOffline offline = TransferOrderReceiveDataAccess.GetOfflineTransferOrderReceive(transferOrderId, companyId, offlineId);
            TransferOrderReceive order = TransferOrderReceiveDataAccess.ConvertOfflineTransferOrderReceiveToRest(offline);
            order.Tags = TransferOrderReceiveDataAccess.GetTagsForTransferOrderReceive(companyId, offline.OfflineTransferOrderReceiveId);
            order.Items = TransferOrderReceiveDataAccess.GetTransferOrderItemReceives(companyId, offline.OfflineTransferOrderReceiveId);
            return order;
        }

        /// <summary>
        /// Lists stored receives for the current company and the logged-in user's warehouse. Each
        /// receive's header is looked up again with offlineId 0 to find the id that links its tags
        /// and items.
        /// </summary>
        public static List<TransferOrderReceive> GetTransferOrderReceives()
        {
            int companyId = App.Settings.lastcompanyid;
            List<TransferOrderReceive> transferOrders = TransferOrderReceiveDataAccess.GetTransferOrderReceives(companyId, App.LoggedInUser.whid);
            foreach (TransferOrderReceive tOReceive in transferOrders)
            {
                TransferOrderReceiveOffline offline = TransferOrderReceiveDataAccess.GetOfflineTransferOrderReceive(tOReceive.TransferOrderId, companyId, 0);
                tOReceive.Tags = TransferOrderReceiveDataAccess.GetTagsForTransferOrderReceive(companyId, offline.OfflineTransferOrderReceiveId);
                tOReceive.Items = TransferOrderReceiveDataAccess.GetTransferOrderItemReceives(companyId, offline.OfflineTransferOrderReceiveId);
            }
            // Cancelled or completed receives are removed only after every receive has been
            // enriched.
            transferOrders.RemoveAll(tor => tor.Cancelled || tor.Completed);
            return transferOrders;
        }

        public static Tag GetTag(int tagId, int companyId, int offlineTransferOrderReceiveId)
        {
            return TransferOrderReceiveDataAccess.ConvertOfflineTagToRest(TransferOrderReceiveDataAccess.GetOfflineTag(tagId, companyId, offlineTransferOrderReceiveId));
        }
        public static TransferOrderItemReceiveExtra GetTransferOrderItemReceive(int transferOrderId, int companyId, int offlineTransferOrderReceiveId, int offlineTransferOrderItemId = 0) 
        {
            return TransferOrderReceiveDataAccess.ConvertOfflineTransferOrderItemReceiveToRest(TransferOrderReceiveDataAccess.GetTransferOrderItemReceive(transferOrderId, companyId, offlineTransferOrderReceiveId, offlineTransferOrderItemId));
        }

        /// <summary>
        /// Refreshes the offline receive tables. Pending offline receives are sent first, then
        /// every page is fetched, and only then is the old data deleted.
        /// </summary>
        public static async Task<bool> SaveTransferOrderReceivesOffline()
        {
            List<TransferOrderReceive> transferOrdersForReceiving = new List<TransferOrderReceive>();
            try
            {
                await RestRecoveryManager.ProcessReceiveTransferOrders(); // what was received offline goes out before these tables are filled anew
                int pages = await RestManager.GetTotalPagesForTransferOrderCount();
                // Fetches pages from 0 up to the page count returned by the call above.
                transferOrdersForReceiving = await RestManager.GetReceivableTransferOrders(0, pages, true);
                TransferOrderReceiveDataAccess.DeleteAllTransferOrderReceiveData();
            }
            catch (Exception ex){ 
                // If any step in the try fails, the list stays empty and nothing is deleted. The
                // loop below then does nothing, and the method still returns true.
                string error = ex.Message;
            }
            
            int companyId = App.Settings.lastcompanyid;
            List<TagOffline> tagsToAdd = new List<TagOffline>();
            List<TransferOrderItemReceiveOffline> itemsToAdd = new List<TransferOrderItemReceiveOffline>();
            foreach (TransferOrderReceive order in transferOrdersForReceiving)
            {
                int offlineTransferOrderReceiveId = 0;
                if (!order.Completed) //No point saving fully completed tors
                {
                    // The stored receive's new offline id links each of its tags and item lines to
                    // it.
                    offlineTransferOrderReceiveId = await TransferOrderReceiveDataAccess.SaveTransferOrderReceive(order);
                    foreach (Tag tag in order.Tags)
                    {
                        TagOffline tagOffline = TransferOrderReceiveDataAccess.ConvertTagToOffline(tag, offlineTransferOrderReceiveId);
                        tagsToAdd.Add(tagOffline);
                    }
                    foreach (TransferOrderItemReceive item in order.Items)
                    {
                        // Each item is wrapped in TransferOrderItemReceiveExtra before conversion,
                        // since the converter takes that type.
                        TransferOrderItemReceiveExtra extra = new TransferOrderItemReceiveExtra(item);
                        TransferOrderItemReceiveOffline offline = TransferOrderReceiveDataAccess.ConvertTransferOrderItemReceiveToOffline(extra, offlineTransferOrderReceiveId);
                        itemsToAdd.Add(offline);
                    }
                }
            }
            // Tags and items from all receives are collected first and written here in two batch
            // calls.
            await TransferOrderReceiveDataAccess.SaveTagsOffline(tagsToAdd);
            await TransferOrderReceiveDataAccess.SaveTransferOrderItemsReceive(itemsToAdd);
            return true;
        }

        /// <summary>
        /// Replays queued claims in three groups: customer orders, transfer orders, then cycle
        /// counts. A userid above 0 claims for that user and 0 or less unclaims. Each row is
        /// deleted only after its REST call returns, so an exception ends the pass and leaves that
        /// row and every later row queued.
        /// </summary>
        public static async Task ProcessClaims()
        {
            try
            {
                List<OfflineClaims> claims = ClaimDataAccess.GetOfflineCustomerOrderClaims();
                foreach (var claim in claims)
                {
                    if (claim.userid > 0)
                    {
                        await RestManager.ClaimCustomerOrderByIdAsync(claim.customerorderid, claim.userid);
                    }
                    else
                    {
                        await RestManager.UnClaimCustomerOrderByIdAysnc(claim.customerorderid);
                    }
                    ClaimDataAccess.DeleteClaim(claim); // sent: a later reconnect must not send it again
                }
                List<OfflineClaims> toclaims = ClaimDataAccess.GetOfflineTansferOrderClaims();
                foreach (var claim in toclaims)
                {
                    if (claim.userid > 0)
                    {
                        await RestManager.ClaimTransferOrderByIdAsync(claim.transferorderid, claim.userid);
                    }
                    else
                    {
                        await RestManager.UnClaimTransferorderByIdAsync(claim.transferorderid);
                    }
                    // Deleting here keeps a transfer-order claim from being sent again on a later
                    // pass.
                    ClaimDataAccess.DeleteClaim(claim);
                }
                List<OfflineClaims> cccaliams = ClaimDataAccess.GetOfflineCycleCountClaims();
                foreach (var claim in cccaliams)
                {
                    if (claim.userid > 0)
                    {
                        // The cycle count id on the claim row comes from the fourth argument of
                        // SaveClaimOffline in UpdateCycleCountClaim.
                        await RestManager.ClaimCycleCountAsync(claim.cyclecountid, claim.userid);
                    }
                    else
                    {
                        await RestManager.UnClaimCycleCountAsync(claim.cyclecountid);
                    }
                    ClaimDataAccess.DeleteClaim(claim);
                }
            }
            catch (Exception ex)
            {
                
            }
        }

        /// <summary>
        /// Without ordersOnly, result is overwritten at each step, so only the transfer-receive
        /// step decides the return. Example: orders false, cycle counts false, receives true
        /// returns true.
        /// </summary>
        public static async Task<bool> SaveOfflineTableData(bool ordersOnly = false)
        {
            bool result = await SaveOrdersOffline();
            if (ordersOnly)
            {
                return result;
            }
            result = await SaveCycleCountsOffline();
            result = await SaveTransferOrderReceivesOffline();
            return result;
        }

        /// <summary>
        /// Runs the same sequence on the thread pool and returns at once without waiting. Callers
        /// get no result, and any exception is reported from the background task.
        /// </summary>
        public static void SaveOfflineTableDataSynchronously(bool ordersOnly = false)
        {
            Task.Run(async () =>
            {
                try
                {
                    await SaveOrdersOffline();
                    // Returning here ends only the background task, after the orders step.
                    if (ordersOnly)
                    {
                        return;
                    }
                    await SaveCycleCountsOffline();
                    await SaveTransferOrderReceivesOffline();
                }
                catch (Exception ex)
                {
                    await App.ReportException(ex, "Failed to save data offline");
                }
                
            });
        }

        /// <summary>
        /// Reconnect path. A failed warehouse change is reported but does not stop the rest. Queued
        /// new cycle count requests go out before claims, so claims run after them.
        /// ProcessSavedRequests is called last and is not awaited.
        /// </summary>
        public static async Task AttemptRestServices()
        {
            try
            {
                // set geo settings to attempt to update
                await RestManager.ChangeWarehouse(App.LoggedInUser.userid, App.LoggedInUser.whid);
            }
            catch (Exception ex)
            {
                App.ReportException(ex);
            }

            await RestRecoveryManager.ProcessNewCycleCountsRequestAsync();
            await ProcessClaims();
            RestRecoveryManager.ProcessSavedRequests();
        }

        /// <summary>
        /// Stores the serials for one location. The location's existing serials are deleted only
        /// when at least one item carries a serial list, so a list where every serials value is
        /// null keeps the old serials.
        /// </summary>
        public static void SaveInvItemSerialsOffline(List<InvItemsRestObject> stock, int invLocationId, int whid)
        {
            if (stock != null)
            {
                if (stock.Any(i => i.serials != null))
                {
                    StockInvItemsDataAccess.DeleteStockItemSerials(invLocationId);
                }
                foreach(InvItemsRestObject item in stock)
                {
                    // imasterid is copied from the nested item id so it can be stamped on each
                    // serial below.
                    item.imasterid = item.item.id;
                    if (item.serials != null)
                    {
                        foreach (SimpleSerialObject serial in item.serials)
                        {
                            // Each serial is stamped with company, item, location and warehouse
                            // before its item's list is inserted.
                            serial.companyid = App.Settings.lastcompanyid;
                            serial.imasterid = item.imasterid;
                            serial.invlocationid = invLocationId;
                            serial.warehouseId = whid;
                        }
                        StockInvItemsDataAccess.InsertStockItemSerials(item.serials);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the offline stock items with a fresh download in pages of 500. The local delete
        /// runs first, and any failure there is ignored.
        /// </summary>
        public static async Task SaveStockInvItemsOffline()
        {
            int currentPage = 0;
            int perPage = 500;

            List<InvItemsRestObject> invItems = null;
            try
            {
                StockInvItemsDataAccess.DeleteStockItemsBeta();
            }
            catch (Exception ex)
            {

            }
            // The loop keeps going while a page is null or full. Example: 1,234 items gives pages
            // of 500, 500 and 234, stopping after page 2. Exactly 1,000 items needs a third page
            // that comes back empty. A null page moves on to the next page number.
            while (invItems == null || invItems.Count == perPage)
            {
                invItems = await RestManager.GetItemsAsync(currentPage, perPage);
                if (invItems != null)
                {
                    try
                    {
                        // A failed insert drops only that page; paging continues.
                        StockInvItemsDataAccess.InsertStockItems(invItems);
                    }
                    catch (Exception ex) { }
                }
                currentPage = currentPage + 1;
            }

        }

        /// <summary>
        /// Maps in-memory inventory items into the stock row shape and inserts them in one batch.
        /// No rows are deleted first. Company comes from settings and warehouse from the caller,
        /// and any insert failure is ignored.
        /// </summary>
        public static void SaveStockInvItemsOfflineBeta(List<InventoryItem> stock, int whid)
        {
            if (stock != null)
            {
                List<InvItemsRestObject> invItems = new List<InvItemsRestObject>();
                foreach (InventoryItem item in stock)
                {
                    InvItemsRestObject obj = new InvItemsRestObject();
                    obj.imasterid = item.Item.IMasterId;
                    // inStock and allocated are converted with explicit int casts to fit the row
                    // type.
                    obj.inStock = (int)item.InStock;
                    obj.allocated = (int)item.Allocated;
                    obj.invLocationId = item.Location.Id;
                    obj.companyid = App.Settings.lastcompanyid;
                    obj.sku = item.Item.SKU;
                    obj.upc = item.UPC;
                    obj.description = item.Item.Description;
                    obj.category = item.Item.Category.Name;
                    obj.lotNumber = item.LotNumber;
                    obj.warehouseId = whid;
                    invItems.Add(obj);
                }
                try
                {
                    StockInvItemsDataAccess.InsertStockItems(invItems);
                }
                catch (Exception ex) { }
            }
        }

    }
}
