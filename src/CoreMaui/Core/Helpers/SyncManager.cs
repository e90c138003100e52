/*
 * Keeps the device's three local SQLite databases (reference, inventory and core) in step with the
 * server and uploads local inventory changes back to it. GetZenDatabasesAsync asks RestManager for
 * the download URIs and checksums. DownloadDatabases then closes each data-access connection, has
 * SaveDatabase fetch, verify and unzip the file, and reopens the connection. ProcessInventoryData
 * goes the other way: it gzips a slim copy of the inventory database, uploads it with its MD5, and
 * after a reconnect calls ForceSync. Progress is reported as string-keyed MessagingCenter messages
 * through one shared SyncMessager instance, and CheckValidWarehouse may log the user out
 * afterwards.
 */
using CommunityToolkit.Mvvm.Messaging;
using Core.Classes;
using Core.Data;
using Core.Helpers;
using Core.Lang;
using Core.Rest;
using Core.TelriLia;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace Core
{
    public static class SyncManager
    {

        static string DocumentsPath;
        static string mErrorDownloadRefernceDatabase;
        static string mErrorDownloadCoreDatabase;
        static string mErrorDownloadInventoryDatabase;
        static string mErrorProcessInventoryData;
        static string mConnectionError;


        static SyncMessager Messager;

        /// <summary>
        /// Runs once, the first time SyncManager is used, so the localized ZenStrings texts are
        /// read only then and are not read again later.
        /// </summary>
        static SyncManager()
        {
            mErrorDownloadRefernceDatabase = ZenStrings.ErrorDownloadRefernceDatabase;
            mErrorDownloadCoreDatabase = ZenStrings.ErrorDownloadCoreDatabase;
            mErrorDownloadInventoryDatabase = ZenStrings.ErrorDownloadInventoryDatabase;
            mErrorProcessInventoryData = ZenStrings.ErrorProcessInventoryData;
            mConnectionError = ZenStrings.ConnectionError;
            // The single SyncMessager shared by all static methods, so every message goes out with
            // the same sender object.
            Messager = new SyncMessager();
        }

        /// <summary>
        /// Fetches the download descriptors on the caller's context, then runs the downloads and
        /// the warehouse check on the thread pool. The bool that CheckValidWarehouse returns is
        /// discarded here.
        /// </summary>
        public static async Task ForceSync(bool fromReconnect = false, bool nextVersion = false)
        {
            var dbs = await GetZenDatabasesAsync(nextVersion);

            await Task.Run(async () =>
            {
                await DownloadDatabases(dbs, fromReconnect);
                await CheckValidWarehouse();
            });
        }

        public static async void DownloadInventory()
        {
        }

        #region GetDatabases
        /// <summary>
        /// Asks for the three descriptors one after another, pausing 500 ms between requests. Any
        /// request that returns null leaves that part of Dbs as the ZenDatabases constructor set
        /// it. getNext is passed unchanged to each RestManager call.
        /// </summary>
        public static async Task<ZenDatabases> GetZenDatabasesAsync(bool getNext = false) 
        {
            ZenDatabases Dbs = new ZenDatabases();

            var refDb = await RestManager.GetReferenceDb(getNext);
            if (refDb != null)
            {
                Dbs.ReferenceData = refDb.ReferenceData;
            }

            await Task.Delay(500);

            var coreDb = await RestManager.GetCoreDb(getNext);
            if (coreDb != null)
            {
                Dbs.CoreData = coreDb.CoreData;
            }

            await Task.Delay(500);

            var invDb = await RestManager.GetInventoryDb(getNext);
            if (invDb != null)
            {
                Dbs.InvData = invDb.InvData;
            }

            return Dbs;
        }

        #region Download and save databases
        /// <summary>
        /// Installs the three databases in a fixed order: reference, inventory, then core. A
        /// failure in one does not stop the others; it only sets errors, which picks the final
        /// overall message. When a descriptor has no URI, that part still counts as a success.
        /// Whatever happens, the last-sync time, Lexicon and the current page are refreshed at the
        /// end.
        /// </summary>
        public static async Task DownloadDatabases(ZenDatabases dbs, bool fromReconnect = false)
        {
            Exception exc = null;
            bool errors = false;

            #region Process Saved Request
            // Queued offline requests are replayed only for a logged-in user and not on a
            // reconnect. Any exception they throw is swallowed so the downloads still run.
            if (App.LoggedInUser != null && !fromReconnect)
            {
                try { RestRecoveryManager.ProcessSavedRequests(); }
                catch (Exception) { }
            }
            #endregion

            #region Reference db
            if (StringHelper.StringContainsText(dbs.ReferenceData.Database))
            {
                try
                {
                    // The connection is closed before SaveDatabase truncates and rewrites the
                    // file, and is reset afterwards so later queries open the new file.
                    ReferenceDataAccess.CloseConnection();
                    await SaveDatabase(dbs.ReferenceData.Database, dbs.ReferenceData.MD5, "zen_reference");
                    ReferenceDataAccess.ResetConnection();
                    Messager.SendMessage(SyncMessager.DownloadReferenceSuccess);
                }
                catch (Exception e)
                {
                    exc = e;

                    // check if we had a Reference database to download first
                    if (!string.IsNullOrEmpty(dbs.ReferenceData.Database))
                    {
                        Messager.SendMessage(SyncMessager.DownloadDatabasesFailure);
                        errors = true;
                    }

                    await App.ReportException(
                        exception: exc,
                        tag: "Reference Install Error");
                }
                // exc is cleared so the next section starts without the previous error.
                exc = null;
            }
            else
            {
                SyncManager.Messager.SendMessage(SyncMessager.DownloadReferenceSuccess);
            }
            #endregion

            #region Inventory Db
            if (StringHelper.StringContainsText(dbs.InvData.Database))
            {
                try
                {
                    InventoryDataAccess.CloseConnection();
                    await SaveDatabase(dbs.InvData.Database, dbs.InvData.MD5, "zen_inventory");
                    InventoryDataAccess.ResetConnection();
                    Messager.SendMessage(SyncMessager.DownloadInventorySuccess);
                }
                catch (Exception e)
                {
                    exc = e;
                    // check if we had an Inventory database to download first
                    if (!string.IsNullOrEmpty(dbs.InvData.Database))
                    {
                        Messager.SendMessage(SyncMessager.DownloadInventoryFailure);
                        errors = true;
                    }

                    await App.ReportException(
                        exception: exc,
                        tag: "Inventory Install Error");
                }
                exc = null;
            }
            else
            {
                SyncManager.Messager.SendMessage(SyncMessager.DownloadInventorySuccess);
            }
            #endregion

            #region Core db
            if (StringHelper.StringContainsText(dbs.CoreData.Database))
            {
                try
                {
                    CoreDataAccess.CloseConnection();
                    await SaveDatabase(dbs.CoreData.Database, dbs.CoreData.MD5, "zen_core");
                    CoreDataAccess.ResetConnection();
                    Messager.SendMessage(SyncMessager.DownloadCoreSuccess);
                }
                catch (Exception e)
                {
                    exc = e;
                    // check if we had a Core database to download first
                    if (!string.IsNullOrEmpty(dbs.CoreData.Database))
                    {
                        Messager.SendMessage(SyncMessager.DownloadCoreFailure);
                        errors = true;
                    }
                    await App.ReportException(
                        exception: exc,
                        tag: "Core Install Error");
                }
            }
            else
            {
                // When there is no core URI, a SimpleMessage is sent through
                // WeakReferenceMessenger rather than DownloadCoreSuccess through SyncMessager.
                WeakReferenceMessenger.Default.Send(new SimpleMessage("Core download completed"));
            }
            #endregion

            // If we had errors
            if (errors)
            {
                Messager.SendMessage(SyncMessager.DownloadDatabasesFailure);
            }
            else
            {
                Messager.SendMessage(SyncMessager.DownloadDatabasesSuccess);
            }
            App.Settings.lastsync = DateTime.UtcNow;
            Lexicon.Build();
            GenericPageRefresh.RefreshPage();
        }
        #endregion
        #endregion

        #region ProcessInventoryData
        /// <summary>
        /// Uploads only when there are pending changes. The changes are purged only after
        /// RestManager.ProcessInvDb returns, so a failed upload keeps them for the next attempt. An
        /// OfflineException escapes to the caller and skips the ForceSync below. Any other failure
        /// sends ProcessInventoryFailure and carries on.
        /// </summary>
        public static async Task ProcessInventoryData(bool fromReconnect = false)
        {
            if (InventoryDataAccess.GetChangesCount() > 0)
            {
                // The slim copy is created first because the path read with GetDatabasePath(true)
                // is the file that gets compressed and sent.
                InventoryDataAccess.CreateSlimDatabase();
                var fileInBytes = CompressData(InventoryDataAccess.GetDatabasePath(true));
                // The checksum covers the gzipped bytes, not the raw file, and is lower-cased. For
                // example, hash bytes 0A FF give "0AFF" from GetCheckSum and "0aff" here.
                var md5 = GetCheckSum(fileInBytes).ToLower();
                var invdata = Convert.ToBase64String(fileInBytes);
                try
                {
                    await RestManager.ProcessInvDb(invdata, md5);
                    InventoryDataAccess.PurgeChanges();
                    SyncManager.Messager.SendMessage(SyncMessager.ProcessInventorySuccess);
                }
                catch (OfflineException)
                {
                    throw new OfflineException();
                }
                catch (Exception)
                {
                    SyncManager.Messager.SendMessage(SyncMessager.ProcessInventoryFailure);
                }
            }
            else
            {
                SyncManager.Messager.SendMessage(SyncMessager.ProcessInventorySuccess);
            }
            if (fromReconnect)
            {
                // After a reconnect, the upload is followed by a full download that requests the
                // next version (nextVersion true).
                await ForceSync(fromReconnect, true).ConfigureAwait(false);
            }
        }
        #endregion

        #region Download Database File
        /// <summary>
        /// Writes to AppDataDirectory/&lt;lastcompanyid&gt;/&lt;databaseName&gt;.sqlite. For
        /// example, company 42 and "zen_reference" give .../42/zen_reference.sqlite. An empty URI
        /// returns at once and leaves the file untouched. Every exception is reported here and not
        /// rethrown.
        /// </summary>
        private static async Task SaveDatabase(string databaseUri, string databaseMD5, string databaseName)
        {
            if (string.IsNullOrEmpty(databaseUri)) { return; }
            var dbFilename = databaseName + ".sqlite";
            var client = new HttpClient();

            try
            {
                // The company id splits the databases per company, so switching company never
                // overwrites another company's files.
                string lastCompanyId = App.Settings.lastcompanyid.ToString();
                string dbDirPath = Path.Combine(FileSystem.AppDataDirectory, lastCompanyId);
                string dbPath = Path.Combine(FileSystem.AppDataDirectory, lastCompanyId, dbFilename);

                // create the directory if it does not exist
                Directory.CreateDirectory(dbDirPath);

                // get the gzipped content from the API; a failed download, or one that does not match its checksum, leaves the local file as it is
                byte[] gzipBytes = await (await client.GetAsync(databaseUri)).EnsureSuccessStatusCode().Content.ReadAsByteArrayAsync();
                // The whole compressed body is held in memory and checked against the server's MD5
                // before the file is opened. This keeps FileMode.Create from truncating the
                // existing database when the download is bad. The comparison ignores case because
                // GetCheckSum returns uppercase hex.
                if (!string.Equals(GetCheckSum(gzipBytes), databaseMD5, StringComparison.OrdinalIgnoreCase))
                    throw new InvalidDataException("The checksum of the downloaded " + dbFilename + " does not match");
                using (var gzipStream = new MemoryStream(gzipBytes))
                // delete db file if it exists from any previous download
                // open the local file for writing
                using (var fileStream = new FileStream(dbPath, FileMode.Create, FileAccess.Write))
                    // copy from the web to the local file, decompressing on the way (efficiently)
                using (GZipStream decompressionStream = new GZipStream(gzipStream, CompressionMode.Decompress))
                {
                    await decompressionStream.CopyToAsync(fileStream);
                }
            }
            catch (Exception e)
            {
                await App.ReportException(
                    exception: e,
                    tag: "Failed downloading " + dbFilename);
            }
        }


        #endregion

        #region Send Inventory Data to Eldelia
        /// <summary>
        /// Hashes a file on disk. BitConverter gives "0A-FF-...", and removing the dashes yields
        /// the same 32-character uppercase form as the byte-array overload.
        /// </summary>
        private static string GetCheckSum(string filename)
        {
            using (var md5 = MD5.Create())
            {
                using (var stream = File.OpenRead(filename))
                {
                    return BitConverter.ToString(md5.ComputeHash(stream))
                        .Replace("-", string.Empty);
                }
            }
        }
        /// <summary>
        /// Produces 32 uppercase hex characters, two per byte of the 16-byte MD5. For example, the
        /// byte 10 becomes "0A".
        /// </summary>
        private static string GetCheckSum(byte[] input)
        {
            var md5 = MD5.Create();
            byte[] data = md5.ComputeHash(input);
            var sBuilder = new System.Text.StringBuilder();
            for (int i = 0; i < data.Length; i++)
            {
                sBuilder.Append(data[i].ToString("X2"));
            }
            return sBuilder.ToString();
        }


        /// <summary>
        /// Gzips the whole file into memory. If opening or reading the file fails, it returns null
        /// instead of throwing.
        /// </summary>
        private static byte[] CompressData(string filename)
        {
            try
            {
                using (var compressedMemoryStream = new MemoryStream())
                using (var zipStream = new GZipStream(compressedMemoryStream, CompressionMode.Compress))
                using (var fileStream = new FileStream(filename, FileMode.Open))
                {
                    // bytesRead starts at the buffer size so the loop runs at least once. Each
                    // read asks for as many bytes as the previous read returned. For example, a
                    // 5000-byte file reads 2048, 2048, 904 and then 0, which ends the loop.
                    int bytesRead = 2048;
                    byte[] buffer = new byte[bytesRead];
                    while (bytesRead > 0)
                    {
                        bytesRead = fileStream.Read(buffer, 0, bytesRead);
                        if (bytesRead > 0)
                        {
                            zipStream.Write(buffer, 0, bytesRead);
                        }
                    }
                    zipStream.Flush();
                    // Closing the GZipStream writes the gzip trailer into the MemoryStream.
                    // ToArray is called after that, so the returned bytes form a complete gzip
                    // stream; MemoryStream.ToArray still works after the stream is closed.
                    zipStream.Close();
                    return compressedMemoryStream.ToArray();
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
        #endregion
        /// <summary>
        /// Returns true only when the user was logged out because warehouse restriction is on and
        /// no warehouse is allowed. Otherwise it may move the user to their first allowed warehouse
        /// and returns false. A user without restriction is left as is.
        /// </summary>
        public static async Task<bool> CheckValidWarehouse()
        {
            List<int> restrictedLocIds = UserDataAccess.GetUserRestrictWarehouseIds(App.LoggedInUser.userid);
            // Need to validate that the warehouse is valid for the users roles
            // First is the warehouse empty..
            if (App.LoggedInUser.restrictwarehouses && restrictedLocIds.Count == 0)
            {
                // this user is not valid, bounce them back to the logon screen
                App.LoggedInUser = null;
                // The session and the password kept for reconnecting are cleared, so a later
                // reconnect cannot silently log back in.
                App.restfulSession = null;
                App.userPassForReconnectingSession = null;
                if (App.SSOEnabled)
                {
                    // The flag is cleared before the Auth0 logout is attempted. A logout error,
                    // offline or otherwise, is ignored and does not stop the redirect to login.
                    App.SSOEnabled = false;
                    try
                    {
                        await App._auth0Client.LogoutAsync();
                    }
                    catch (OfflineException) { }
                    catch (Exception) { }
                }

                // The alert and the switch to a new login page are queued on the main thread
                // because this method runs on the thread pool when called from ForceSync. The cast
                // assumes MainPage is a NavigationPage.
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    var currentPageStack = (App.Current.MainPage as NavigationPage).CurrentPage;
                    await currentPageStack.DisplayAlert("Error", "You do not have access to any warehouses", "Ok");
                });


                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    var loginpage = new LoginPage
                    {
                        SSOAvailable = App.subdomainSSOEnabled,
                        ImageSource = App.Settings.siteskin
                    };
                    App.Current.MainPage = new NavigationPage(loginpage) { BarBackgroundColor = AppColors.NavBarBackground, BarTextColor = AppColors.NavBarText };
                });

                // true means the user was logged out.
                return true;
            }
            else if (App.LoggedInUser.restrictwarehouses && !restrictedLocIds.Contains(App.LoggedInUser.whid))
            {
                // if they are not set to a valid warehouse.. 
                var whid = restrictedLocIds.FirstOrDefault();
                // This branch is reached only with a non-empty list, because the empty case
                // returned above, so whid is a real allowed warehouse. The local whid and
                // warehouse are set only after the server accepts the change. On failure the user
                // keeps the old warehouse.
                try
                {
                    // try to set them to a warehouse
                    await RestManager.ChangeWarehouse(App.LoggedInUser.userid, whid);
                    App.LoggedInUser.whid = whid;
                    WarehouseDataAccess.setWarehouse();
                }
                catch (Exception)
                {
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Sends sync progress through MessagingCenter, with the constant strings as message names.
    /// Subscribers must subscribe with SyncMessager as the sender type and the same string to
    /// receive them.
    /// </summary>
    public class SyncMessager
    {
        #region Download Core databases
        /// <summary>
        /// By convention, a name ending in 1 means success and one ending in 0 means failure for
        /// the same step.
        /// </summary>
        public const string GetSessionSuccess = "getsession1";
        public const string GetSessionFailure = "getsession0";

        public const string DownloadDatabasesSuccess = "downloaddatabases1";
        public const string DownloadDatabasesFailure = "downloaddatabases0";

        public const string DownloadReferenceSuccess = "downloadreference1";
        public const string DownloadReferenceFailure = "downloadreference0";

        public const string DownloadCoreSuccess = "downloadcore1";
        public const string DownloadCoreFailure = "downloadcore0";

        public const string DownloadInventorySuccess = "downloadinventory1";
        public const string DownloadInventoryFailure = "downloadinventory0";

        public const string ProcessInventorySuccess = "processinventory1";
        public const string ProcessInventoryFailure = "processinventory0";
        #endregion

        /// <summary>
        /// Always returns true; the result carries no delivery information.
        /// </summary>
        public bool SendMessage(string messageType)
        {
            MessagingCenter.Send(this, messageType);
            return true;
        }

        /// <summary>
        /// The same as the overload above, but it also passes a string argument, which subscribers
        /// receive as the message payload.
        /// </summary>
        public bool SendMessage(string messageType, string message)
        {
            MessagingCenter.Send(this, messageType, message);
            return true;
        }
    }
}
