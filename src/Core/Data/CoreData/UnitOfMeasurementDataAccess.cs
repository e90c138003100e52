/*
 * Looks up one unit of measurement by name or by id while holding the shared core lock, returning
 * the first matching row or null when none exists.
 */
namespace Core.Data;

public class UnitOfMeasurementDataAccess : CoreDataAccess {
    public static UnitOfMeasurement GetByName(string uomName) {
        lock (locker) {
            return CoreConn.Query<UnitOfMeasurement>("select * from unitofmeasurement where uomname = ?", uomName)
                .FirstOrDefault();
        }
    }

    public static UnitOfMeasurement GetById(int uomId) {
        lock (locker) {
            return CoreConn.Query<UnitOfMeasurement>("select * from unitofmeasurement where uomid = ?", uomId)
                .FirstOrDefault();
        }
    }
}
