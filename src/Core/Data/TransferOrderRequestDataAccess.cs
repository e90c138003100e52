/*
 * Keeps transfer order requests made offline in the base database, scoped to the current company,
 * and converts between them and the REST request models. Saving inserts a header row, reads its
 * generated id back, then inserts item rows that carry that id. Reading reverses this, loading
 * each company header and its items into REST objects that carry OfflineRequestId, so a caller can
 * delete a single request after sending it. A separate table holds edited requests, inserted only
 * once per offline order id.
 */
using Core.Rest;

namespace Core.Data;

public class TransferOrderRequestDataAccess : BaseDataAccess {
    public static void SaveTransferOrderRequest(TransferOrderRequest orderRequest) {
        var convertedOrderRequest = ConvertRestOrderRequestToOffline(orderRequest);
        var offlineRequestId = 0;
        lock (locker) {
            // The insert and the read-back of the newest rowid for this company happen under one
            // lock, so no other locked insert can slip in between and give these items the wrong
            // header id.
            BaseConn.Insert(convertedOrderRequest);
            offlineRequestId = BaseConn
                .Query<OfflineTransferOrderRequest>(
                    "select offlineTransferOrderRequestId from offlinetransferorderrequest where companyId = ? order by rowid desc limit 1",
                    convertedOrderRequest.companyId).First()
                .offlineTransferOrderRequestId;
        }

        // With no REST items, the prepared offlineItems are stored as they are after each is
        // stamped with the new header id and the current company; otherwise the REST items are
        // converted first.
        if (orderRequest.items == null || orderRequest.items.Count == 0) {
            lock (locker) {
                foreach (var item in orderRequest.offlineItems) {
                    item.offlineTransferOrderRequestId = offlineRequestId;
                    item.companyId = App.Settings.lastcompanyid;
                    BaseConn.Insert(item);
                }
            }
        }
        else {
            var convertedOrderRequestItems = ConvertRestOrderRequestItemsToOffline(orderRequest.items, offlineRequestId);
            lock (locker) {
                foreach (var item in convertedOrderRequestItems) {
                    BaseConn.Insert(item);
                }
            }
        }
    }

    /// <summary>
    /// Copies header fields only; companyId comes from App.Settings.lastcompanyid and the items are
    /// saved separately.
    /// </summary>
    public static OfflineTransferOrderRequest ConvertRestOrderRequestToOffline(TransferOrderRequest orderRequest) {
        var offlineOrder = new OfflineTransferOrderRequest();
        offlineOrder.RequiredBy = orderRequest.requiredBy;
        offlineOrder.originWarehouseId = orderRequest.originWarehouseId;
        offlineOrder.originWarehouseName = orderRequest.originWarehouseName;
        offlineOrder.destinationWarehouseId = orderRequest.destinationWarehouseId;
        offlineOrder.destinationWarehouseName = orderRequest.destinationWarehouseName;
        offlineOrder.transferOrderId = orderRequest.TransferOrderId;
        offlineOrder.companyId = App.Settings.lastcompanyid;
        offlineOrder.note = orderRequest.notes;

        return offlineOrder;
    }

    public static List<OfflineTransferOrderRequestItems> ConvertRestOrderRequestItemsToOffline(
        List<TransferOrderRequestItem> restItems,
        int offlineOrderRequestId) {
        var list = new List<OfflineTransferOrderRequestItems>();

        foreach (var item in restItems) {
            // Maps itemId to imasterid and quantity to requestCount, and keeps instock,
            // originwarehousestock and parlevel as stock, stockAtRequestedWarehouse and parLevel.
            list.Add(new OfflineTransferOrderRequestItems {
                imasterid = item.itemId,
                sku = item.sku,
                requestCount = item.quantity,
                companyId = App.Settings.lastcompanyid,
                offlineTransferOrderRequestId = offlineOrderRequestId,
                stock = item.instock,
                stockAtRequestedWarehouse = item.originwarehousestock,
                parLevel = item.parlevel
            });
        }

        return list;
    }

    public static List<TransferOrderRequest> ConvertOfflineOrderRequestsToRest(
        List<OfflineTransferOrderRequest> orders) {
        var restOrders = new List<TransferOrderRequest>();

        // Runs one item query per header, each taking the lock on its own.
        foreach (var order in orders) {
            // Warehouse ids and names come from the OriginWarehouse and DestinationWarehouse
            // objects rather than from the id fields written on save, and OfflineRequestId carries
            // the local row id back to the caller.
            restOrders.Add(new TransferOrderRequest {
                requiredBy = order.RequiredBy,
                originWarehouseId = order.OriginWarehouse.WarehouseId,
                originWarehouseName = order.OriginWarehouse.WarehouseName,
                destinationWarehouseId = order.DestinationWarehouse.WarehouseId,
                destinationWarehouseName = order.DestinationWarehouse.WarehouseName,
                TransferOrderId = order.transferOrderId,
                OfflineRequestId = order.offlineTransferOrderRequestId,
                notes = order.note,
                items = ConvertOfflineRequestItemsToRest(
                    GetOfflineTransferOrderRequestItems(order.offlineTransferOrderRequestId))
            });
        }

        return restOrders;
    }

    public static List<OfflineTransferOrderRequestItems> GetOfflineTransferOrderRequestItems(
        int offlineTransferOrderRequestId) {
        lock (locker) {
            // Filters by company as well, so a request id that belongs to another company's rows
            // returns nothing.
            return BaseConn.Query<OfflineTransferOrderRequestItems>(
                "select * from offlinetransferorderrequestitems where offlineTransferOrderRequestId = ? and companyId = ?",
                offlineTransferOrderRequestId, App.Settings.lastcompanyid);
        }
    }

    public static List<TransferOrderRequestItem> ConvertOfflineRequestItemsToRest(
        List<OfflineTransferOrderRequestItems> items) {
        var restItems = new List<TransferOrderRequestItem>();

        foreach (var item in items) {
            // Only item id, sku and quantity go back out; the stock and par level values saved
            // with the item are dropped.
            restItems.Add(new TransferOrderRequestItem {
                itemId = item.imasterid,
                sku = item.sku,
                quantity = item.requestCount
            });
        }

        return restItems;
    }

    public static List<OfflineTransferOrderRequest> GetOfflineTransferOrderRequests() {
        var orders = new List<OfflineTransferOrderRequest>();

        lock (locker) {
            orders = BaseConn.Query<OfflineTransferOrderRequest>(
                "select * from offlinetransferorderrequest where companyId = ?", App.Settings.lastcompanyid);
        }

        return orders;
    }

    public static List<TransferOrderRequest> GetTransferOrderRequests() {
        // The header list is read under the lock, but items are fetched per order afterwards, each
        // with its own lock.
        var offlineOrders = GetOfflineTransferOrderRequests();
        return ConvertOfflineOrderRequestsToRest(offlineOrders);
    }

    public static void DeleteTransferOrderRequest() {
        lock (locker) {
            // Delete statements are run through Query, which executes them and returns an empty
            // list; headers and items for the current company are both removed.
            BaseConn.Query<OfflineTransferOrderRequest>(
                "delete from offlinetransferorderrequest where companyId = ?", App.Settings.lastcompanyid);
            BaseConn.Query<OfflineTransferOrderRequestItems>(
                "delete from offlinetransferorderrequestitems where companyId = ?", App.Settings.lastcompanyid);
        }
    }

    public static void DeleteTransferOrderRequestById(int offlineId) {
        lock (locker) {
            BaseConn.Query<OfflineTransferOrderRequest>(
                "delete from offlinetransferorderrequest where companyId = ? and offlineTransferOrderRequestId = ?",
                App.Settings.lastcompanyid, offlineId);
            BaseConn.Query<OfflineTransferOrderRequestItems>(
                "delete from offlinetransferorderrequestitems where companyId = ? and offlineTransferOrderRequestId = ?",
                App.Settings.lastcompanyid, offlineId);
        }
    }

    public static void SaveEditedTransferOrderRequest(EditedOfflineTransferOrderRequest transferOrderRequest) {
        lock (locker) {
            // The nested lock inside the lookup is allowed because C# locks are re-entrant on the
            // same thread. An existing edit for the same offlineTransferOrderId leaves the stored
            // row unchanged, so only the first edit is kept.
            var existing = GetEditedOfflineTransferOrderRequestById(transferOrderRequest.offlineTransferOrderId);
            if (existing == null) {
                BaseConn.Insert(transferOrderRequest);
            }
        }
    }
    
    
    public static EditedOfflineTransferOrderRequest GetEditedOfflineTransferOrderRequestById(
        int offlineTransferOrderId) {
        lock (locker) {
            return BaseConn.Query<EditedOfflineTransferOrderRequest>(
                    "select * from editedofflinetransferorderrequest where companyId = ? and offlineTransferOrderId = ?",
                    App.Settings.lastcompanyid, offlineTransferOrderId)
                .FirstOrDefault();
        }
    }

    public static List<EditedOfflineTransferOrderRequest> GetEditedTransferOrderRequests() {
        lock (locker) {
            return BaseConn.Query<EditedOfflineTransferOrderRequest>(
                "select * from editedofflinetransferorderrequest where companyId = ?",
                App.Settings.lastcompanyid);
        }
    }

    public static void DeleteEditedTransferOrderRequests() {
        lock (locker) {
            BaseConn.Query<EditedOfflineTransferOrderRequest>(
                "delete from editedofflinetransferorderrequest where companyId = ?",
                App.Settings.lastcompanyid);
        }
    }

    public static void DeleteEditedTransferOrderRequestById(int editId) {
        lock (locker) {
            // Removes one edit by its editedId, not by the offline order id used for lookups.
            BaseConn.Query<EditedOfflineTransferOrderRequest>(
                "delete from editedofflinetransferorderrequest where companyId = ? and editedId = ?",
                App.Settings.lastcompanyid, editId);
        }
    }
}
