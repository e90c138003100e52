/*
 * Records picked quantities for customer and transfer orders in the inventory database. Each
 * picked line becomes one PickedItem row stamped with the logged-in user and the current UTC time,
 * and each listed serial number is reserved for the order item it was picked for.
 */
using Core.Rest;
using Microsoft.Maui.Graphics;
using SQLite;
using Serial = AlroRel.Models.Serial;

namespace Core.Data;

public class CustomerOrderDataAccess : InventoryDataAccess {
    public static List<CustomerOrder> GetCustomerOrders() {
        lock (locker) {
            return InventoryConn.Query<CustomerOrder>("select * from customerorder");
        }
    }

    public static void SaveCustomerOrderPickFromRest(int customerOrderId, List<CustomerOrderItemPick> items) {
        lock (locker) {
            // RunInTransaction commits all pick rows and serial reservations together, or rolls
            // all of them back if any step throws.
            InventoryConn.RunInTransaction(() => {
            //loop through the items we want to insert
            foreach (var item in items) {
                //insert the picked items
                var pickeditem = new PickedItem();
                pickeditem.pickedby = App.LoggedInUser.userid;
                pickeditem.customerorderid = customerOrderId;
                pickeditem.customerorderitemid = item.CustomerOrderItemId;
                pickeditem.pickedfromlocationid = item.LocationId;
                pickeditem.lotnumber = item.LotNumber;
                pickeditem.expirydate = item.ExpirationDate;
                pickeditem.pickedquantity = item.Quantity;
                pickeditem.pickeddate = DateTime.UtcNow;

                InventoryConn.Insert(pickeditem);

                if (item.Serials.Count > 0) {
                    foreach (var serial in item.Serials) {
                        // First throws when no serial matches serialno, which aborts the whole
                        // transaction.
                        var currentSerial = InventoryConn.Query<Serial>("select * from serials where serialno = ?", serial).First();
                        // The reservation points at the order item id, not the order id.
                        currentSerial.reservefororderid = item.CustomerOrderItemId;
                        InventoryConn.Update(currentSerial);
                    }
                }
            }
            });
        }
    }
    
    
    public static void SaveTransferOrderPickFromRest(int transferOrderId, List<TransferOrderItemPick> items) {
        // Unlike the customer version there is no transaction here: each insert and update commits
        // as it runs, so an exception partway through leaves the rows already written.
        lock (locker) {
            //loop through the items we want to insert
            foreach (var item in items) {
                //insert the picked items
                var pickeditem = new PickedItem();
                pickeditem.pickedby = App.LoggedInUser.userid;
                pickeditem.transferorderid = transferOrderId;
                pickeditem.transferorderitemid = item.TransferOrderItemId;
                pickeditem.pickedfromlocationid = item.LocationId;
                pickeditem.lotnumber = item.LotNumber;
                pickeditem.expirydate = item.ExpirationDate;
                pickeditem.pickedquantity = item.Quantity;
                pickeditem.pickeddate = DateTime.UtcNow;

                InventoryConn.Insert(pickeditem);

                if (item.Serials.Count > 0) {
                    foreach (var serial in item.Serials) {
                        var currentSerial = InventoryConn.Query<Serial>("select * from serials where serialno = ?", serial).First();
                        // Reserves the serial against the transfer order item id.
                        currentSerial.reservefortransferid = item.TransferOrderItemId;
                        InventoryConn.Update(currentSerial);
                    }
                }
            }
        }
    }
}
