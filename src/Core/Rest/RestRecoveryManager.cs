/*
 * Replays work saved on the device while it was offline against the server through RestManager,
 * and removes each local record once its upload succeeds. ProcessSavedRequests starts the queue
 * handlers as background tasks; ProcessNewCycleCountsRequestAsync is not among them and has to be
 * called on its own. Each handler has its own static flag, so a call that arrives while the same
 * handler is still running returns at once instead of sending the same records twice. An
 * OfflineException keeps a record for the next run without reporting it, while most other
 * exceptions go to App.ReportException.
 */
using Core.Data;
using Newtonsoft.Json;
using System.Diagnostics;
using System.IO.Compression;

namespace Core.Rest
{
    public static class RestRecoveryManager
    {
        /// <summary>
        /// Each flag is true only while its matching handler is running and is cleared when the
        /// handler ends, so one run of a handler does not overlap another.
        /// </summary>
        private static bool _CustomerOrdersProcessing = false;
        private static bool _TransferOrdersProcessing = false;
        private static bool _CycleCountLocationProcessing = false;
        private static bool _StockAdjustmentProcessing = false;
        private static bool _NewCycleCountProcessing = false;
        private static bool _ReceiveTransferOrderProcessing = false;
        private static bool _RemoveCycleCountLocation = false;
        private static bool _TransferOrderRequestProcessing = false;
        private static bool _TransferOrderRequestEditProcessing = false;

        /// <summary>
        /// Starts eight handlers without awaiting them, so the call returns immediately and the
        /// handlers run side by side, each under its own flag.
        /// </summary>
        public static void ProcessSavedRequests()
        {
            Task.Run(() => ProcessCustomerOrderPickRequestsAsync());
            Task.Run(() => ProcessTransferOrderPickRequestsAsync());
            Task.Run(() => ProcessCycleCountLocationCompleteRequestsAsync());
            Task.Run(() => ProcessStockAdjustmentsRequestAsync());
            Task.Run(() => ProcessReceiveTransferOrders());
            Task.Run(() => ProcessRemovedCycleCountLocations());
            Task.Run(() => ProcessTransferOrderRequestsRequestAsync());
            Task.Run(() => ProcessTransferOrderEditRequestsRequestAsync());
        }

        public static async Task ProcessNewCycleCountsRequestAsync()
        {
            // Returns at once if a run is already in progress, so the same offline cycle count is
            // not created on the server twice.
            if (_NewCycleCountProcessing)
                return;
            _NewCycleCountProcessing = true;
            CycleCount cc = null;
            try
            {
                var offlineCycleCounts = CycleCountLocationCountDataAccess.GetOfflineCycleCounts(true);

                foreach (var c in offlineCycleCounts)
                {
                    var cclocations = CycleCountLocationCountDataAccess.GetOfflineCycleCountLocations(c.CycleCountId, c.OfflineCycleCountId, false, false);
                   
                    var completedlocations = CycleCountLocationCountDataAccess.GetCompletedLocationsByOfflineCycleCountId(c.OfflineCycleCountId);
                    // The new server cycle count gets both the locations still open offline and
                    // the ones already completed offline, so every location the user touched is
                    // part of it.
                    var locationids = new List<int>();
                    foreach (var l in cclocations)
                    {
                        locationids.Add(l.Location.Id);
                    }
                    foreach (var l in completedlocations)
                    {
                        locationids.Add(l.locationid);
                    }
                    try
                    {
                         // The local count is loaded before the server call so that its
                         // identifiers can be switched to the server's as soon as the count exists
                         // there.
                         var offCC = CycleCountLocationCountDataAccess.GetOfflineCycleCount(c.CycleCountId, c.OfflineCycleCountId);
                         cc = await RestManager.CreateCycleCount(locationids, c.Claimer.UserId);
                        // Once the server has the count, the local copy stops being offline-only
                        // and takes the server id, so later uploads are aimed at the server count.
                        offCC.MadeOffline = false;
                        offCC.CycleCountId = cc.CycleCountId;
                        OfflineManager.UpdateCycleCount(offCC);

                        foreach (var cclocation in cclocations)
                        {
                            // Each open offline location is reloaded by its offline ids and moved
                            // to the new server cycle count id.
                            var offlineccl = CycleCountLocationCountDataAccess.GetOfflineCycleCountLocation(0, 0, cclocation.OfflineCycleCountLocationId, cclocation.OfflineCycleCountId);
                            offlineccl.CycleCountId = offCC.CycleCountId;
                            // The server gives out new cycle-count-location ids, so the offline
                            // location is matched to its server twin by physical location id.
                            var ccl = cc.CycleCountLocations.Find(l => l.Location.Id == offlineccl.LocationId);
                            if (ccl != null)
                            {
                                offlineccl.CycleCountLocationId = ccl.CycleCountLocationId;
                                CycleCountLocationCountDataAccess.UpdateOfflineCycleCountLocation(offlineccl, cclocation.Items);

                                // The draft counts of this location are re-keyed to the server
                                // cycle count and location ids, and their offline ids are set to 0
                                // so they are keyed by server ids from now on.
                                var cyclecountlocationcounts = CycleCountLocationCountDataAccess.GetCycleCountLocationsDraftCountsByOfflineId(CycleCountLocationCountDataAccess.ConvertOfflineToCycleCountLocation(offlineccl));
                                foreach (var cl in cyclecountlocationcounts)
                                {
                                    cl.cyclecountid = ccl.CycleCountId;
                                    cl.cyclecountlocationid = ccl.CycleCountLocationId;
                                    cl.offlinecyclecountlocationid = 0;
                                    cl.offlinecyclecountid = 0;
                                }
                                CycleCountLocationCountDataAccess.updateCompletedCycleCountLocations(cyclecountlocationcounts);
                            }
                            else
                            {
                                // The server count has no entry for this location, so the local
                                // claimed location and its counts are deleted; each delete has its
                                // own try so that one failing does not stop the other.
                                try
                                {
                                    CycleCountLocationCountDataAccess.DeleteClaimedCycleCountLocationOfflineById(0, 0, offCC.offlinecyclecountid, cclocation.OfflineCycleCountLocationId);

                                }
                                catch (Exception)
                                {
                                }
                                try
                                {
                                    CycleCountLocationCountDataAccess.RemoveCycleCountLocationCountsByIds(0, 0, offCC.offlinecyclecountid, cclocation.OfflineCycleCountLocationId);
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                        // Completed locations are read again after the updates above, then given
                        // the server cycle count id. A location id is set only where the server
                        // count has a matching location.
                        completedlocations = CycleCountLocationCountDataAccess.GetCompletedLocationsByOfflineCycleCountId(c.OfflineCycleCountId);
                        foreach (var completedLocation in completedlocations)
                        {
                            completedLocation.cyclecountid = cc.CycleCountId;
                            var createdLocation = cc.CycleCountLocations.Find(l => l.Location.Id == completedLocation.locationid);
                            if (createdLocation != null)
                                completedLocation.cyclecountlocationid = createdLocation.CycleCountLocationId;
                        }
                        CycleCountLocationCountDataAccess.updateCompletedCycleCountLocations(completedlocations);

                    }
                    catch (OfflineException ex)
                    {
                        // Offline: the local count is left unchanged, so the next run tries to
                        // create it again.
                        cc = null;
                    }
                    catch (Exception e)
                    {
                        // Any failure other than going offline deletes the offline cycle count, so
                        // it is not retried.
                        CycleCountLocationCountDataAccess.DeleteClaimedCycleCountOfflineById(c.CycleCountId, c.OfflineCycleCountId);
                        cc = null;

                    }

                }
            }
            catch (Exception e)
            {
                App.ReportException(e);
            }
            // Sits after the outer catch, so the flag is cleared even when loading the offline
            // counts fails.
            _NewCycleCountProcessing = false;
        }

        private static async Task ProcessCustomerOrderPickRequestsAsync()
        {
            if (_CustomerOrdersProcessing)
                return;
            _CustomerOrdersProcessing = true;
            try
            {
                // Each entry's Key is the local pick id, used both for the upload and for removing
                // the record afterwards.
                var orders = CustomerOrderPickDataAccess.GetCustomerOrderPicksForRest();
                bool error = false;
                foreach (var order in orders)
                {
                    // Reset for each order so that one failed order does not stop later orders
                    // from being removed once they upload.
                    error = false;
                    try
                    {
                        await RestManager.PickCustomerOrderByIdAsync(order.Key, order.Value);
                    }
                    catch (OfflineException ex)
                    {
                        error = true;
                    }
                    catch (Exception e)
                    {
                        error = true;
                        App.ReportException(e);
                    }
                    if (!error)
                    {
                        // Removed only after a successful upload; a failed order stays saved and
                        // is sent again on the next run.
                        CustomerOrderPickDataAccess.RemoveCustomerOrderPickById(order.Key);
                    }
                }
            }
            catch (Exception e)
            {
                App.ReportException(e);
            }

            _CustomerOrdersProcessing = false;
        }
        private static async Task ProcessStockAdjustmentsRequestAsync()
        {
            if (_StockAdjustmentProcessing)
                return;
            _StockAdjustmentProcessing = true;
            try
            {
                var stockAdjustments = OfflineManager.GetStockAdjustments();
                bool error = false;
                foreach (var stockAdjustment in stockAdjustments)
                {
                    error = false;
                    try
                    {
                        // For companies listed in App.companyIdsForLogging, each retry is logged
                        // to Sentry at Debug level with the user id and the serialized adjustment.
                        if (App.companyIdsForLogging.Contains(App.Settings.lastcompanyid))
                            Sentry.SentrySdk.CaptureMessage($"Stock Adjustment Retried while user {App.LoggedInUser.userid} was logged in :" + JsonConvert.SerializeObject(stockAdjustment), Sentry.SentryLevel.Debug);
                        await RestManager.UpdateStockLevelsAsync(stockAdjustment);
                    }
                    catch (OfflineException ex)
                    {
                        error = true;
                    }
                    catch (Exception e)
                    {
                        error = true;
                        // The same companies also get an Error-level Sentry message with the
                        // adjustment that failed.
                        if (App.companyIdsForLogging.Contains(App.Settings.lastcompanyid))
                            Sentry.SentrySdk.CaptureMessage("Stock Adjustment Retry failed: " + JsonConvert.SerializeObject(stockAdjustment), Sentry.SentryLevel.Error);
                        App.ReportException(e);
                    }
                    if (!error)
                    {
                       // Deleted by its offline id only after the server accepted it, so a failed
                       // adjustment is retried on the next run.
                       OfflineManager.DeleteStockAdjustmentById(stockAdjustment.offlinestockadjustmentid);
                    }
                }
            }
            catch (Exception e)
            {
                App.ReportException(e);
            }

            _StockAdjustmentProcessing = false;
        }
        private static async Task ProcessTransferOrderPickRequestsAsync()
        {
            if (_TransferOrdersProcessing)
                return;
            _TransferOrdersProcessing = true;
            try
            {
                // Follows the same pattern as the customer order picks: upload each pick by its
                // key and remove it only when the upload succeeds.
                var orders = TransferOrderPickDataAccess.GetTransferOrderPicksForRest();
                bool error = false;
                foreach (var order in orders)
                {
                    error = false;
                    try
                    {
                        await RestManager.PickTransferOrderByIdAsync(order.Key, order.Value);
                    }
                    catch (OfflineException ex)
                    {
                        error = true;
                    }
                    catch (Exception e)
                    {
                        error = true;
                        App.ReportException(e);
                    }
                    if (!error)
                    {
                        TransferOrderPickDataAccess.RemoveTransferOrderPickById(order.Key);
                    }
                }
            }
            catch (Exception e)
            {
                App.ReportException(e);
            }
            _TransferOrdersProcessing = false;
        }
        private static async Task ProcessCycleCountLocationCompleteRequestsAsync()
        {
            if (_CycleCountLocationProcessing)
                return;
            _CycleCountLocationProcessing = true;
            try
            {
                // Each key is a four-part tuple; Item1 is used as the cycle count id and Item2 is
                // passed with it to the server, while all four parts identify the local rows to
                // remove.
                var counts = CycleCountLocationCountDataAccess.GetCycleCountLocationCountsForRest();
                bool error = false;
                foreach (var count in counts)
                {
                    error = false;
                    // The offline count is looked up outside the inner try, so an exception here
                    // goes to the outer catch and ends the whole pass.
                    var oc = CycleCountLocationCountDataAccess.GetOfflineCycleCount(count.Key.Item1, 0);
                    try
                    {
                        // A stored notify email is sent to the server before the location result.
                        if (!string.IsNullOrEmpty(oc.NotifyEmail))
                        {
                            await RestManager.UpdateNotifyEmailAsync(count.Key.Item1, oc.NotifyEmail);
                        }

                        await RestManager.ProcessCycleCountLocationAsync(count.Key.Item1, count.Key.Item2, count.Value);

                    }
                    catch (OfflineException ogEx)
                    {
                        error = true;
                    }
                    catch (Exception e)
                    {
                        error = true;
                        App.ReportException(e);
                        // Any failure other than going offline also discards the saved counts, so
                        // only an OfflineException keeps them for another attempt.
                        CycleCountLocationCountDataAccess.RemoveCycleCountLocationCountsByIds(count.Key.Item1, count.Key.Item2, count.Key.Item3, count.Key.Item4);

                    }
                    if (!error)
                    {
                        // After a successful upload, the counts sent are removed from the device.
                        CycleCountLocationCountDataAccess.RemoveCycleCountLocationCountsByIds(count.Key.Item1, count.Key.Item2, count.Key.Item3, count.Key.Item4);
                    }
                }
            }
            catch (Exception e)
            {
                App.ReportException(e);
            }
            _CycleCountLocationProcessing = false;
        }



        public static async Task ProcessReceiveTransferOrders()
        {
            if (_ReceiveTransferOrderProcessing)
                return;
            _ReceiveTransferOrderProcessing = true;
            var offlineTransferOrderReceives = TransferOrderReceiveDataAccess.GetOfflineTransferOrderReceives(App.Settings.lastcompanyid);
            foreach (var to in offlineTransferOrderReceives)
            {
                var items = TransferOrderReceiveDataAccess.GetExtendedTransferOrderItemReceives(App.Settings.lastcompanyid, to.OfflineTransferOrderReceiveId);
                bool error = false;

                // Gathers the distinct positive location ids of the items. Only positive ids are
                // added, so Find returns 0 exactly when an id is not yet in the list; items at
                // locations 5, 5, 0, 7 give [5, 7].
                List<int> locationIds = new List<int>();
                foreach (var item in items)
                {
                    int locfind = locationIds.Find(id => id == item.LocationId);
                    if (item.LocationId > 0 && locfind == 0)
                    {
                        locationIds.Add(item.LocationId);
                    }
                }
                try
                {
                    foreach (var locId in locationIds)
                    {
                        // One receive call is made per location, carrying only the items at that
                        // location with a received quantity above zero.
                        var sentItems = items.FindAll(i => i.LocationId == locId && i.ReceivedQuantity > 0);
                        var transferOrder = await RestManager.ReceiveTransferOrder(sentItems, to.TransferOrderId, locId, false);
                        foreach (var sentItem in sentItems)
                        {
                            sentItem.ReceivedQuantity = 0; // received: nothing left to send again
                            // Each item is written back as soon as its location's call returns, so
                            // if a later location fails, the next run sends only the locations
                            // still outstanding.
                            TransferOrderReceiveDataAccess.UpdateTransferOrderItemReceive(TransferOrderReceiveDataAccess.ConvertTransferOrderItemReceiveToOffline(sentItem, to.OfflineTransferOrderReceiveId,
                                TransferOrderReceiveDataAccess.GetTransferOrderItemReceive(0, App.Settings.lastcompanyid, to.OfflineTransferOrderReceiveId, sentItem.OfflineTransferOrderItemId)));
                        }
                        // The completed state reported by the server is saved locally so it
                        // survives until the local data is deleted.
                        if (transferOrder != null && transferOrder.Completed)
                        {
                            to.Completed = transferOrder.Completed;
                            TransferOrderReceiveDataAccess.UpdateTransferOrderReceive(to);
                        }
                    }
                }
                catch (OfflineException ogEx)
                {
                    error = true;
                }
                catch (Exception)
                {
                    error = true;
                }

                // The local receive data is deleted only when every location was sent and the
                // server reported the transfer order complete; otherwise it stays, with the sent
                // quantities at zero, for a later run.
                if (!error && to.Completed)
                {
                    TransferOrderReceiveDataAccess.DeleteTransferOrderReceiveData(App.Settings.lastcompanyid, to.OfflineTransferOrderReceiveId);
                }
            }
            _ReceiveTransferOrderProcessing = false;
        }

        public static async Task ProcessRemovedCycleCountLocations()
        {
            if (_RemoveCycleCountLocation)
                return;
            _RemoveCycleCountLocation = true;
            var offlineRemovedCCLs = CycleCountLocationCountDataAccess.GetRemoveCycleCountLocations();
            bool error = false;
            foreach (var removedCC in offlineRemovedCCLs)
            {
                try
                {
                    // A stored notify email is sent to the server first, using the offline count's
                    // cycle count id.
                    var oc = CycleCountLocationCountDataAccess.GetOfflineCycleCount(removedCC.cycleCountId, removedCC.offlineCycleCountId);
                    if (!string.IsNullOrEmpty(oc.NotifyEmail))
                    {
                        await RestManager.UpdateNotifyEmailAsync(oc.CycleCountId, oc.NotifyEmail);
                    }
                    // The server is called only when the record has a positive cycle count id and
                    // a positive location id; a record without them is simply deleted from the
                    // device.
                    if (removedCC.cycleCountId > 0 && removedCC.cycleCountLocationId > 0)
                    {
                        await RestManager.RemoveCycleCountLocationAsync(removedCC.cycleCountId, removedCC.cycleCountLocationId);
                    }
                    // Reached only if the server calls above did not throw, so a failed removal
                    // stays saved.
                    CycleCountLocationCountDataAccess.DeleteRemovedCycleCountLocation(removedCC);
                }
                catch (OfflineException ogEx)
                {
                    error = true;
                }
                catch (Exception)
                {
                    error = true;
                }
            }
            // The bulk delete runs only when no record in this pass raised an exception.
            if (!error)
            {
                CycleCountLocationCountDataAccess.DeleteRemovedCycleCountLocations();
            }
            _RemoveCycleCountLocation = false;
        }

        private static async void ProcessTransferOrderRequestsRequestAsync()
        {
            if (_TransferOrderRequestProcessing)
                return;
            _TransferOrderRequestProcessing = true;
            try
            {
                // Each saved request is created on the server and then deleted locally by its
                // OfflineRequestId; failed requests stay for the next run.
                var orders = TransferOrderRequestDataAccess.GetTransferOrderRequests();
                foreach (var order in orders)
                {
                    bool error = false;
                    try
                    {
                        await RestManager.CreateTransferOrderRequest(order);
                    }
                    catch (OfflineException ex)
                    {
                        error = true;
                    }
                    catch (Exception e)
                    {
                        error = true;
                        App.ReportException(e);
                    }
                    if (!error)
                    {
                        TransferOrderRequestDataAccess.DeleteTransferOrderRequestById(order.OfflineRequestId);
                    }
                }
            }
            catch (Exception e)
            {
                App.ReportException(e);
            }

            _TransferOrderRequestProcessing = false;
        }
        private static async void ProcessTransferOrderEditRequestsRequestAsync()
        {
            if (_TransferOrderRequestEditProcessing)
                return;
            _TransferOrderRequestEditProcessing = true;
            try
            {
                var edits = TransferOrderRequestDataAccess.GetEditedTransferOrderRequests();
                bool error = false;
                foreach (var edit in edits)
                {
                    error = false;
                    var items = new List<TransferOrderRequestItem>();
                    // The offline transfer order and its item receives are loaded outside the try,
                    // so an exception here goes to the outer catch and ends the pass.
                    var offlineTo = TransferOrderReceiveDataAccess.GetOfflineTransferOrderReceive(0, edit.companyId, edit.offlineTransferOrderId);
                    var itemReceives = TransferOrderReceiveDataAccess.GetExtendedTransferOrderItemReceives(edit.companyId, edit.offlineTransferOrderId);

                    try
                    {
                        // A cancel edit sends only the server transfer order id with the edit
                        // record. Any other edit sends the full current item list rebuilt from the
                        // local item receives.
                        if (edit.isCancelEdit)
                        {
                            await RestManager.CancelTransferOrders(offlineTo.TransferOrderId, edit);
                        }
                        else
                        {
                            foreach (var itemReceive in itemReceives)
                            {
                                // Each item receive becomes a request item, with its
                                // TransferOrderItemId as the id, so the server can match it to the
                                // existing line.
                                items.Add(new TransferOrderRequestItem()
                                {
                                    itemId = itemReceive.ItemId,
                                    sku = itemReceive.Sku,
                                    quantity = itemReceive.Quantity,
                                    id = itemReceive.TransferOrderItemId
                                });
                            }
                            await RestManager.EditTransferOrderRequest(offlineTo, items, null);
                        }
                    }
                    catch (OfflineException ex)
                    {
                        error = true;
                    }
                    catch (Exception e)
                    {
                        error = true;
                        App.ReportException(e);
                    }
                    if (!error)
                    {
                        // Only an edit that the server accepted is deleted by its edit id.
                        TransferOrderRequestDataAccess.DeleteEditedTransferOrderRequestById(edit.editedId);
                    }
                }

                TransferOrderRequestDataAccess.DeleteEditedTransferOrderRequests();
            }
            catch (Exception e)
            {
                App.ReportException(e);
            }

            _TransferOrderRequestEditProcessing = false;
        }

    }
}
