/*
 * Reads warehouses and warehouse-group membership from the core database while holding the shared
 * lock. It also stores the logged-in user's chosen warehouse, then reopens the connection and
 * refreshes the page.
 */
using Core.Classes;

namespace Core.Data;

public class WarehouseDataAccess : CoreDataAccess {
    public static List<Warehouse> GetWarehouses() {
        lock (locker) {
            return CoreConn.Query<Warehouse>("select * from warehouse");
        }
    }

    public static Warehouse GetWarehouse(int id) {
        lock (locker) {
            // Returns the first warehouse with this id, or null when none matches; the name
            // overload below works the same way on whname.
            var results = CoreConn.Query<Warehouse>("select * from warehouse where whid = ?", id);
            if (results != null && results.Count > 0) {
                return results.First();
            }
            return null;
        }
    }
    
    public static Warehouse GetWarehouse(string name) {
        lock (locker) {
            var results = CoreConn.Query<Warehouse>("select * from warehouse where whname = ?", name);
            if (results != null && results.Count > 0) {
                return results.First();
            }
            return null;
        }
    }

    public static void setWarehouse() {
        lock (locker) {
            // Writes App.LoggedInUser.whid back to the user's row; the update is issued through
            // Query, whose result list is discarded, and the connection is then reopened.
            CoreConn.Query<User>("update users set whid = ? where userid = ?", App.LoggedInUser.whid,
                App.LoggedInUser.userid);
            ResetConnection();
            GenericPageRefresh.RefreshPage(false, true);
        }
    }

    public static List<int> GetWarehouseGroupWarehousesByWarehouseGroupId(int warehouseGroupId) {
		lock (locker) {
			return CoreConn.Query<int>("select warehouseid from warehousegroupwarehouse where warehousegroupid = ?", warehouseGroupId).ToList();
		}
	}
}
