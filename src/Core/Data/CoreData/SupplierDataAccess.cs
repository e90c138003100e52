/*
 * Reads suppliers from the core database while holding the shared lock. The list can be narrowed
 * to the suppliers linked to one user, and single lookups by id or by name return the first match
 * or null.
 */
namespace Core.Data;

public class SupplierDataAccess : CoreDataAccess {
	public static List<Supplier> GetSuppliers(bool restrictSuppliers = false, int userId = 0) {
		lock (locker) {
			// With restrictSuppliers set, the inner join keeps only suppliers that have a
			// userrestrictsuppliers row for userId, and that id is the single parameter; otherwise
			// no arguments are passed.
			string sql = restrictSuppliers
				? "select * from suppliers s inner join userrestrictsuppliers urs on urs.supplierid = s.supplierid where urs.userid = ?"
				: "select * from suppliers";
			var args = restrictSuppliers ? new object[] { userId } : new object[0];
			return CoreConn.Query<Supplier>(sql, args);
		}
	}

	public static Supplier GetSupplier(int id) {
        lock (locker) {
	        var results = CoreConn.Query<Supplier>("select * from suppliers where supplierid = ?", id);
	        if (results != null && results.Count > 0) {
		        return results.First();
	        }

	        return null;
        }
    }

    public static Supplier GetSupplier(string name) {
        lock (locker) {
	        var results = CoreConn.Query<Supplier>("select * from suppliers where suppliername = ?", name);
	        if (results != null && results.Count > 0) {
		        return results.First();
	        }

	        return null;
        }
    }
}
