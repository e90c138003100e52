/*
 * Queries warehouse storage locations from the core database while holding the shared lock.
 * Single-row lookups return null when nothing matches. The tree query expands a set of location
 * ids into those locations plus every location nested under them, using the stored lft/rgt bounds.
 */
namespace Core.Data;

public class LocationDataAccess : CoreDataAccess {
    public static List<InvLocation> GetGoodsInLocationsForWarehouse(int whid) {
        lock (locker) {
            return CoreConn.Query<InvLocation>("select * from invlocations where warehouseid = ? and ilgoodsin = 1",
                whid);
        }
    }

    public static List<InvLocation> GetLocationsForWarehouse(int whid) {
        lock (locker) {
            return CoreConn.Query<InvLocation>("select * from invlocations where warehouseid = ? order by ilname asc",
                whid);
        }
    }

    public static InvLocation GetLocationForWarehouseByName(int whid, string name) {
        lock (locker) {
            return CoreConn
                .Query<InvLocation>("select * from invlocations where warehouseid = ? and ilname = ?", whid, name)
                .FirstOrDefault();
        }
    }

    public static InvLocation GetInvLocation(int locationId) {
        lock (locker) {
            return CoreConn.Get<InvLocation>(locationId);
        }
    }

    public static InvLocation GetDefaultLocation(int whid) {
        lock (locker) {
            // ToArray()[0] throws on an empty result, so a warehouse without a default location
            // comes back as null through the catch; any other query failure also yields null.
            try {
                return CoreConn.Query<InvLocation>("select * from invlocations where ildefault = 1 and warehouseid = ?",
                    whid).ToArray()[0];
            }
            catch (Exception) {
                return null;
            }
        }
    }

    public static int TotalLocations() {
        lock (locker) {
            // Counts by loading every location row and taking the list length.
            var results = CoreConn.Query<InvLocation>("select * from invlocations");
            return results != null ? results.Count : 0;
        }
    }

    public static List<InvLocation> GetTreeListForIdList(List<int> locations) {
        var idsCsv = "";

        // Builds one placeholder per id, e.g. ids [5, 9] give "?, ?", so the values are passed as
        // parameters rather than written into the SQL.
        for (int i = 0; i < locations.Count; i++) {
            if (i == 0) {
                idsCsv += "?";
            }
            else {
                idsCsv += ", ?";
            }
        }

        List<InvLocation> tree = new List<InvLocation>();
        lock (locker) {
            // A row i2 is included when it is the requested location itself, or when its lft lies
            // between that location's lft and rgt in the same warehouse, i.e. it is a descendant;
            // overlapping ids can return the same descendant more than once.
            tree = CoreConn.Query<InvLocation>(
                "select i2.* from invlocations i inner join invlocations i2 on i2.ilid = i.ilid or (i2.lft between i.lft and i.rgt and i2.warehouseid = i.warehouseid) where i.ilid in (" +
                idsCsv + ") order by i2.lft asc", locations.Cast<object>().ToArray());
        }

        return tree;
    }
}
