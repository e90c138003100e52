/*
 * Reads users, their roles and their customer, supplier and warehouse restrictions from the core
 * database, each call holding the shared lock. Lookups by id or by credentials return null when no
 * user is found.
 */
using Core.Classes;

namespace Core.Data;

public class UserDataAccess : CoreDataAccess {
    public static User GetUser(int userId) {
        lock (locker) {
            // Get throws when no row has this key; the catch turns that, and any other failure,
            // into null.
            try {
                var user = CoreConn.Get<User>(userId);
                return user;
            }
            catch (Exception e) {
                var m = e.Message;
                return null;
            }
        }
    }

    public static User GetUserByLoginCredentials(string username, string password) {
        lock (locker) {
            var users =
                CoreConn.Query<User>("select * from users where userloginname = ? and userpassword = ?", username,
                    password);
            return users.FirstOrDefault();
        }
    }

    public static List<Roles> GetAllUserRoles(int userid) {
        var roles = new List<Roles>();
        lock (locker) {
            // Tries the improveduserrole table first, ordered by lft then rgt; if that query
            // throws, roles come instead from the userrole join to roles, in no set order.
            try {
                roles = CoreConn.Query<Roles>(
                    "select ur.* from improveduserrole ur where ur.userid = ? order by ur.lft, ur.rgt",
                    userid);
            }
            catch (Exception) {
                roles = CoreConn.Query<Roles>(
                    "select roles.* from users" +
                    " inner join userrole on userrole.userid = users.userid" +
                    " inner join roles on roles.roleid = userrole.roleid where users.userid = ?", userid);
            }
        }

        return roles;
    }

    public static List<int> GetUserRestrictCustomerIds(int userid) {
        lock (locker) {
            return CoreConn
                .Query<UserRestrictCustomers>("select customerid from userrestrictcustomers where userid = ?", userid)
                .Select(r => r.customerid).ToList();
        }
    }

    public static List<int> GetUserRestrictSupplierIds(int userid) {
        lock (locker) {
            return CoreConn
                .Query<UserRestrictSuppliers>("select supplierid from userrestrictsuppliers where userid = ?", userid)
                .Select(r => r.supplierid).ToList();
        }
    }

    public static List<int> GetUserRestrictWarehouseIds(int userid) {
        lock (locker) {
            // The left join adds one row per warehouse in the restriction's warehouse group,
            // exposed as warehouseIdFromGroup.
            var warehouseRestrictions = CoreConn.Query<UserRestrictWarehouses>(
                "select urw.*, wgw.warehouseid as warehouseIdFromGroup " +
                "from userrestrictwarehouses urw left join warehousegroupwarehouse wgw on urw.warehousegroupid = wgw.warehousegroupid " +
                "where userid = ?", userid);

            // Direct ids and group-derived ids are merged and values of zero or below are dropped;
            // e.g. a direct row for warehouse 3 and a group row expanding to 10 and 11 give [3,
            // 10, 11], with repeats possible when both name the same warehouse.
            List<int> allWarehouses = warehouseRestrictions.Select(results => results.warehouseid)
                .Where(x => x > 0).ToList();
            allWarehouses.AddRange(warehouseRestrictions.Select(results => results.warehouseIdFromGroup)
                .Where(x => x > 0).ToList());
            return allWarehouses;
        }
    }
}
