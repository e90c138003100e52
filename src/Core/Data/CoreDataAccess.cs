/*
 * Owns the single static SQLite connection to the per-company core database, and the lock that
 * every core query takes. The connection opens lazily on first construction, is replaced by
 * ResetConnection and is cleared by CloseConnection.
 */
using Core.Classes;
using Core.Rest;
using SQLite;

namespace Core.Data;

public class CoreDataAccess {
    protected static object locker = new();
    protected static SQLiteConnection CoreConn;

    public CoreDataAccess() {
        if (CoreConn == null) {
            CoreConn = new SQLiteConnection(GetDatabasePath());
        }
    }

    public static string GetDatabasePath() {
        string filename = "zen_core.sqlite";
        // The file sits in a folder named after App.Settings.lastcompanyid, so a change of company
        // only takes effect once ResetConnection opens the new path.
        var path = Path.Combine(FileSystem.AppDataDirectory, App.Settings.lastcompanyid.ToString());
        Directory.CreateDirectory(path);
        return Path.Combine(path, filename);
    }

    public static void CreateTables() {
        CoreConn.CreateTable<Category>();
        CoreConn.CreateTable<InvLocation>();
        CoreConn.CreateTable<Roles>();
        CoreConn.CreateTable<UnitOfMeasurement>();
        CoreConn.CreateTable<User>();
        CoreConn.CreateTable<Warehouse>();
    }

    public static int GetVersion() {
        try {
            if (CoreConn == null) {
                ResetConnection();
            }

            lock (locker) {
                return CoreConn.ExecuteScalar<int>("PRAGMA user_version");
            }
        }
        catch (Exception) {
            return 0;
        }
    }

    public static void ResetConnection() {
        lock (locker) {
            var oldConnection = CoreConn;
            // The new connection is assigned before the old one is closed, so CoreConn is never
            // null for callers waiting on the lock; errors while closing are ignored.
            CoreConn = new SQLiteConnection(GetDatabasePath());
            try {
                oldConnection?.Close();
            }
            catch (Exception) { }
        }
    }

    public static void CloseConnection() {
        if (CoreConn != null) {
            lock (locker) {
                CoreConn.Close();
                CoreConn = null;
            }
        }
    }
}
