/*
 * Holds one static SQLite connection to a per-company reference database, shared with subclasses
 * together with the static locker they lock around queries. The database lives at
 * AppDataDirectory/companyId/zen_reference.sqlite. The company id comes from
 * App.Settings.lastcompanyid, so switching company requires ResetConnection to point at the new
 * file. The connection is opened lazily by the constructor or GetVersion, replaced by
 * ResetConnection, and set to null by CloseConnection.
 */
using SQLite;

namespace Core.Data
{
    public class ReferenceDataAccess
    {
        /// <summary>
        /// Static, so every subclass and instance shares this one connection.
        /// </summary>
        protected static SQLiteConnection ReferenceConn;
        protected static object locker = new object();

        /// <summary>
        /// Opens the connection only when none exists, so constructing more instances reuses it.
        /// </summary>
        public ReferenceDataAccess()
        {
            if (ReferenceConn == null)
            {
                ReferenceConn = new SQLiteConnection(GetDatabasePath());
            }
        }

        /// <summary>
        /// Creates the company folder first, so SQLite can create the file inside it.
        /// </summary>
        public static string GetDatabasePath()
        {
            var sqliteFilename = "zen_reference.sqlite";
            var folderPath = FileSystem.AppDataDirectory;
            var companyId = App.Settings.lastcompanyid.ToString();
            Directory.CreateDirectory(Path.Combine(folderPath, companyId));
            var databasePath = Path.Combine(folderPath, companyId, sqliteFilename);
            return databasePath;
        }

        /// <summary>
        /// Requires an open connection. sqlite-net's CreateTable creates missing tables and adds
        /// missing columns.
        /// </summary>
        public static void CreateTables()
        {
            ReferenceConn.CreateTable<ItemMaster>();
            ReferenceConn.CreateTable<ItemMasterUom>();
            ReferenceConn.CreateTable<ItemMasterWh>();
        }

        /// <summary>
        /// Reopens the connection if it was closed. Returns SQLite's user_version value, or 0 when
        /// anything fails.
        /// </summary>
        public static int GetVersion()
        {
            try
            {
                if(ReferenceConn == null)
                {
                    ResetConnection();
                }
                lock (locker)
                {
                    return ReferenceConn.ExecuteScalar<int>("PRAGMA user_version");
                }
            } catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// The new connection is assigned before the old one is closed, and both happen under the
        /// lock. Queries waiting on the lock therefore never see a null or closed connection.
        /// </summary>
        public static void ResetConnection()
        {
            lock (locker)
            {
                var oldConnection = ReferenceConn;
                ReferenceConn = new SQLiteConnection(GetDatabasePath());
                try
                {
                    oldConnection?.Close();
                } catch (Exception)
                {
                    // do nothing if it errors out
                }
            }
        }

        /// <summary>
        /// After this, ReferenceConn is null until the constructor, GetVersion or ResetConnection
        /// opens it again.
        /// </summary>
        public static void CloseConnection()
        {
            if (ReferenceConn != null)
            {
                lock (locker)
                {
                    ReferenceConn.Close();
                    ReferenceConn = null;
                }
            }
        }
    }
}
