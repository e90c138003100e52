/*
 * Starts the app by creating local tables, loading device settings and the saved user session,
 * setting the branding image and web service address, and opening either the login page or the
 * home page. A background task then takes the subdomain from the stored address, tags Sentry
 * events with an environment and looks up the subdomain's SSO settings. When that lookup returns a
 * domain, the task builds an Auth0 client and updates the login page's SSO flag and logo. While
 * the app is in the foreground, a connectivity handler repeats the lookup, restores the SSO
 * session and runs offline sync when the network returns. These paths share static fields on App,
 * and ReportException sends non-fatal errors to Sentry and appends them to a size-capped local log
 * file.
 */
using Core.Classes;
using Core.Data;
using Core.Lang;
using Core.Rest;
using Core.Helpers;
using Microsoft.Maui.Networking;
using Sentry;
using CommunityToolkit.Maui.Behaviors;
using System.Net;
using Android.Content;
using Duende.IdentityModel.OidcClient;
using Microsoft.Maui.Controls;
using Auth0.OidcClient;
using System.Diagnostics;

namespace Core
{
    /// <summary>
    /// Holds process-wide state in static fields. The constructor, the background SSO task and the
    /// connectivity handler all read and overwrite these fields, so a value read in one place may
    /// since have been replaced by another.
    /// </summary>
    public class App : Application
    {
        //Rest and normal session vars
        public static ZenSession restfulSession = null;
        /// <summary>
        /// Restored from local storage in the constructor. It stays null when no saved session is
        /// found or the lookup throws, which sends the user to the login page. The connectivity
        /// handler reads its stored auth token and nonce to log in again.
        /// </summary>
        public static UserSession userSession = null;
        /// <summary>
        /// Base address plus the fixed service path, set in the constructor.
        /// </summary>
        public static string WebServiceURL;
        /// <summary>
        /// Host label taken from the stored address by the background task; it chooses the Sentry
        /// environment and the SSO callback.
        /// </summary>
        public static string subDomain;
        public static Data.User LoggedInUser;
        /// <summary>
        /// Set to a fixed value while the certificate callback's cycle-count request runs, and set
        /// back to null afterwards.
        /// </summary>
        public static string GainAccessToRest;
        public static string VersionNumber;
        public static string userPassForReconnectingSession;
        public static TaskManager TaskManager { get; set; } = new TaskManager();
        public static DeviceSettings Settings { get; set; } = null;

        //Alternate brand mode
        public static bool QuaralixMode = false;

        //SSO Vars for Google and Windows
        public static bool SSOEnabled = false;
        /// <summary>
        /// True only when the last SSO status lookup returned a domain.
        /// </summary>
        public static bool subdomainSSOEnabled = false;
        /// <summary>
        /// Follows subdomainSSOEnabled, but the connectivity handler forces it to false while
        /// offline.
        /// </summary>
        public static bool CanUseSSO = false;
        public static string auth0nonce;
        /// <summary>
        /// Last SSO status from the server. It is null until a lookup succeeds and is cleared at
        /// the start of the background task.
        /// </summary>
        public static Core.Rest.SSOStatus status;
        /// <summary>
        /// Redirect URI given to the Auth0 client, chosen by SetSSOCallback from the subdomain.
        /// </summary>
        public static string ssoCallback;
        /// <summary>
        /// Rebuilt each time a status lookup returns a domain.
        /// </summary>
        public static Auth0Client _auth0Client;
        public static LoginResult auth0LoginResult;

        public static Context BaseContext;

        //Need to log all errors with these companyIds
        public static int[] companyIdsForLogging = new int[] { 14043, 3983 };

        public App()
        {

            #region Core Initialization
            // Tables must exist before the settings and session reads below.
            BaseDataAccess.CreateTables();
            Settings = DeviceSettingsDataAccess.GetDeviceSettings();
            try
            {
                // Any failure here leaves userSession null, which the page choice below treats the
                // same as having no session.
                userSession = UserSessionDataAccess.GetUserSessionById(Settings.LastUserSessionId);
            }
            catch(Exception ex)
            {
            }
            auth0LoginResult = null;

            string devWebServiceURl = "http://app.pelviria.com";
            string productionWebServiceURL = "https://app.pelviria.com";

            // Adds CheckCert to the validation chain for connections made through
            // ServicePointManager.
            ServicePointManager.ServerCertificateValidationCallback += CheckCert;
            VersionNumber = AppInfo.VersionString;

            //Quaralix Mode theming
            if (!StringHelper.StringContainsText(Settings.siteskin))
            {
                // An empty skin gets the default image for the active brand.
                if (QuaralixMode)
                {
                    Settings.siteskin = "alloiconsmall.png";
                }
                else
                {
                    Settings.siteskin = "kabutowhite.png";
                }

            }
            else
            {
                // A stored default image of the other brand is swapped for this brand's default.
                // Any other value, such as a downloaded logo address, is kept.
                if (StringHelper.StringContainsText(Settings.siteskin) && QuaralixMode && (Settings.siteskin == "kabutowhite.png"))
                {
                    Settings.siteskin = "alloiconsmall.png";
                }
                else if (StringHelper.StringContainsText(Settings.siteskin) && QuaralixMode == false && (Settings.siteskin == "alloiconsmall.png"))
                {
                    Settings.siteskin = "kabutowhite.png";
                }
            }
            

            // Saved even when nothing changed above.
            DeviceSettingsDataAccess.UpdateSettings(Settings);

            if (QuaralixMode)
            {
                devWebServiceURl = "http://app.quaralix.com";
                productionWebServiceURL = "https://app.quaralix.com";
            }

            // A stored address equal to the plain-http form is replaced by the https form and
            // saved, so in that case the service URL is built on the https base.
            if (Settings != null && Settings.webserviceurl != null && Settings.webserviceurl != "")
            {
                if (Settings.webserviceurl.Equals(devWebServiceURl))
                {
                    Settings.webserviceurl = productionWebServiceURL;
                    DeviceSettingsDataAccess.UpdateSettings(Settings);
                }

                WebServiceURL = Settings.webserviceurl + "/services/pelviria.php";
            }
            else if (Settings != null)
            {
                // With no stored address, the production base is stored and used.
                Settings.webserviceurl = productionWebServiceURL;
                WebServiceURL = Settings.webserviceurl + "/services/pelviria.php";
                DeviceSettingsDataAccess.UpdateSettings(Settings);
            }
            else
            {
                // Used when no settings object exists; nothing is saved.
                WebServiceURL = productionWebServiceURL + "/services/pelviria.php";
            }




            // Created before the page choice so the background task can set its SSO flag and logo,
            // even when a session is restored and this page is never shown.
            LoginPage loginPage = new LoginPage
            {
                SSOAvailable = false,
            };

            // A missing or invalid session opens the login page. Otherwise the data connections
            // are reset, the user is loaded and the home page is shown.
            if (userSession == null || !userSession.IsValid)
            {
                MainPage = new NavigationPage(loginPage)
                {
                    BarBackgroundColor = AppColors.NavBarBackground,         // Navigation bar background color
                    BarTextColor = AppColors.NavBarText                      // Text and icon color in the navigation bar
                };
            }
            else
            {
                // Connections are reset before UserDataAccess reads the user and Lexicon builds.
                CoreDataAccess.ResetConnection();
                InventoryDataAccess.ResetConnection();
                ReferenceDataAccess.ResetConnection(); ;
                BaseDataAccess.ResetConnection(); ;
                LoggedInUser = UserDataAccess.GetUser(userSession.UserId);
                Lexicon.Build();
                MainPage = new NavigationPage(new HomePage())
                {
                    BarBackgroundColor = AppColors.NavBarBackground,         // Navigation bar background color
                    BarTextColor = AppColors.NavBarText                      // Text and icon color in the navigation bar
                };
                
                // Only the home page branch adds the status bar styling.
                MainPage.Behaviors.Add(new StatusBarBehavior
                {
                    StatusBarColor = AppColors.NavBarBackground,
                    StatusBarStyle = CommunityToolkit.Maui.Core.StatusBarStyle.LightContent
                });
            }
            #endregion

            //Restful authorization load.  Must always be done on the session in background thread
            #region In-Background SSO and Old Rest Checking Setup

            Task.Run(async () =>
            {
                // Runs only when no REST session exists yet.
                if (restfulSession == null)
                {
                    // Cleared so the checks below see only this run's lookup.
                    status = null;
                    //Setting values for subdomain SSO
                    try
                    {
                        subDomain = Settings.webserviceurl.Split('.')[0].Split('/')[2];
                        // Needs subDomain, so it runs after the parse.
                        SentryScopeConfiguration();
                        // The shared default host skips the SSO lookup. Status was cleared above,
                        // so SSO is marked unavailable and the login page gets the brand's default
                        // image.
                        if (subDomain == "app")
                        {
                            subdomainSSOEnabled = ((status != null && status.Domain != null) ? true : false);
                            Settings.siteskin = QuaralixMode ? "alloiconsmall.png" : "kabutowhite.png";

                            DeviceSettingsDataAccess.UpdateSettings(Settings);
                            loginPage.SSOAvailable = subdomainSSOEnabled;
                            loginPage.ImageSource = Settings.siteskin;

                            return;
                        }
                        
                        // The callback must be set before the Auth0 client below is built with it.
                        SetSSOCallback(subDomain);

                        try
                        {
                            //Get SSO status for the editable subdomain, and then attempt session login
                            status = await RestManager.GetSSOStatusForSubdomain();
                        }
                        catch(Exception e)
                        {
                            // A failed lookup is logged and leaves status null, so no client is
                            // built.
                            await ReportException(e);
                        }
                        if (status != null && status.Domain != null)
                        {
                            _auth0Client = new Auth0Client(new Auth0ClientOptions
                            {
                                Domain = status.Domain,
                                ClientId = status.ClientId,
                                RedirectUri = ssoCallback,
                                PostLogoutRedirectUri = ssoCallback,
                                Scope = "openid profile email"
                            });

                        }
                    }
                    catch (Exception e)
                    {
                    }

                    // Recomputed after the try, so a thrown parse or lookup still arrives here
                    // with SSO off.
                    subdomainSSOEnabled = ((status != null && status.Domain != null) ? true : false);

                    CanUseSSO = subdomainSSOEnabled;

                    // A server logo is used only when SSO is available. Its last three characters
                    // are compared case-insensitively, so logo.svg or LOGO.SVG falls back to the
                    // bundled image, while logo.png is stored as the base address plus the logo
                    // path.
                    if (CanUseSSO && status != null && status.SiteSkin.AppLogo != null)
                    {
                        if (!status.SiteSkin.AppLogo.Substring(status.SiteSkin.AppLogo.Length - 3).Equals("SVG", StringComparison.OrdinalIgnoreCase))
                        {
                            Settings.siteskin = Settings.webserviceurl + status.SiteSkin.AppLogo;
                            DeviceSettingsDataAccess.UpdateSettings(Settings);
                        }
                        else
                        {
                            Settings.siteskin = QuaralixMode ? "alloiconsmall.png" : "kabutowhite.png";
                            DeviceSettingsDataAccess.UpdateSettings(Settings);
                        }
                    }

                    // The login page receives these values only after the lookup finishes, so it
                    // can first show the earlier ones.
                    loginPage.SSOAvailable = subdomainSSOEnabled;
                    loginPage.ImageSource = Settings.siteskin;
                }
                
            });


            #endregion

            #region Save Crash Log

            // Uncaught exceptions go to Sentry only, not to the local error log.
            AppDomain.CurrentDomain.UnhandledException += async (sender, e) =>
            {
                SentrySdk.CaptureException((Exception)e.ExceptionObject);
            };

            // Faulted tasks that nothing awaited are written to the local log and sent to Sentry,
            // and SetObserved marks them handled. This would include the setup task above if it
            // faulted.
            TaskScheduler.UnobservedTaskException += async (sender, e) =>
            {
                await ReportException(e.Exception);
                SentrySdk.CaptureException(e.Exception);
                e.SetObserved();
            };
            #endregion
        }

        //Configure sentry events to be marked with loaded environment of the subdomain selected, whether it's production, qa or dev
        public static void SentryScopeConfiguration()
        {
            string[] testing = new string[]{"qa7","test","auth0qa"};
            // Subdomains in this list, compared lower-cased, tag events as qa. The value 10 tags
            // them as dev, and anything else, including app, is tagged production.
            if (Enumerable.Contains(testing,subDomain.ToLower()))
                SentrySdk.ConfigureScope(scope =>
                {
                    scope.Environment = "qa";
                });
            else if (subDomain.ToLower() == "10")
                SentrySdk.ConfigureScope(scope =>
                {
                    scope.Environment = "dev";
                });
            else
                SentrySdk.ConfigureScope(scope =>
                {
                    scope.Environment = "production";
                });
        }

        public static void SetSSOCallback(string subdomain)
        {
            // These three subdomains get the QA tenant callback. Every other subdomain, including
            // test, gets the production callback.
            if (subdomain == "auth0qa" || subdomain == "10" || subdomain == "qa7")
                ssoCallback = "com.pelviria.pelviriadroid://qa-tenant.auth.example/android/com.pelviria.pelviriadroid/callback";
            else
                ssoCallback = "com.pelviria.pelviriadroid://prod-tenant.auth.example/android/com.pelviria.pelviriadroid/callback";
        }
        
        /// <summary>
        /// Stores the subdomain's SSO status in the shared status field.
        /// </summary>
        private async void Setup()
        {
            //get initial SSO status
            status = await RestManager.GetSSOStatusForSubdomain();
        }

        /// <summary>
        /// Accepts a certificate only when the platform found no policy errors and a cycle-count
        /// request then succeeds. When policy errors exist, the request is never made, because the
        /// &amp;&amp; stops early.
        /// </summary>
        private bool CheckCert(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors) =>
          sslPolicyErrors == System.Net.Security.SslPolicyErrors.None && CheckCertValidationAsync(sender, certificate, chain, sslPolicyErrors).Result;

        /// <summary>
        /// Returns true only when the device has internet and the cycle-count call returns a
        /// non-null list. A call that throws is reported and counts as a failure.
        /// </summary>
        private async Task<bool> CheckCertValidationAsync(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            GainAccessToRest = "-12345";
            if (Microsoft.Maui.Networking.Connectivity.NetworkAccess == Microsoft.Maui.Networking.NetworkAccess.Internet)
            {
                List<CycleCount> count = null;
                try
                {
                    count = await RestManager.GetCycleCountsAsync(true, false);
                }
                catch (Exception ex)
                {
                    ReportException(ex);
                }
                // Restored to null on both the online and the offline path.
                GainAccessToRest = null;

                return count != null;
            }
            else
            {
                GainAccessToRest = null;
                return false;
            }
        }

        /// <summary>
        /// Shorthand that passes the tag as the title, with no elapsed time and the Info level.
        /// </summary>
        public static Task ReportException(Exception exception, string tag) => ReportException(exception, tag, 0);

        /// <summary>
        /// Sends the exception to Sentry, raises the settings flag for new error data, and then
        /// appends a text entry to the local log.
        /// </summary>
        public static async Task ReportException(Exception ex, string title = "", double timeElapsedInSeconds = 0, SentryLevel sentryLevel = SentryLevel.Info)
        {
            SentrySdk.CaptureMessage($"Non-fatal error captured: \n\n \tMessage:{ex.Message} \n\n \tInner Exception:{ex.InnerException} \n\n \tStackTrace:{ex.StackTrace}",sentryLevel);
            Settings.newerrordata = true;
            DeviceSettingsDataAccess.UpdateSettings(Settings);

            string filePath = GetErrorLogPath();
            // 10 × 1024 × 1024 = 10,485,760 bytes. A log larger than this is deleted and recreated
            // empty, so the new entry starts a fresh file.
            long maxLogSize = 1024 * 1024 * 10;

            if (ErrorLogExists() && new System.IO.FileInfo(filePath).Length > maxLogSize)
            {
                File.Delete(filePath);
                File.Create(filePath).Close();
            }

            // Covers the first write on a device.
            if (!ErrorLogExists())
                File.Create(filePath).Close();

            string log = "";

            // Entry layout: an optional title line, an elapsed-time line only for positive values,
            // then a timestamped line with type and message, the stack trace and a blank line.
            if (title != "")
                log += title + "\n";
            if (timeElapsedInSeconds > 0)
                log += $"Time Elapsed: {timeElapsedInSeconds} seconds\n";

            log += $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} - {ex.GetType()}: {ex.Message}\n{ex.StackTrace}\n\n";

            await File.AppendAllTextAsync(filePath, log);
        }

        public static string GetErrorLogPath()
        {
            // Fixed file name in the local application data folder, shared by ReportException and
            // ErrorLogExists.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "error_log.txt");
        }

        public static bool ErrorLogExists()
        {
            return File.Exists(GetErrorLogPath());
        }

        #region Core Life Event Overrides

        /// <summary>
        /// Start reuses OnResume so the connectivity handler is attached from launch.
        /// </summary>
        protected override void OnStart()
        {
            OnResume();
        }

        /// <summary>
        /// Detaching on sleep and reattaching on resume keeps a single subscription while the app
        /// is in the foreground, so network changes that happen in the background are not handled.
        /// </summary>
        protected override void OnSleep()
        {
            //remove event listsener
            Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
        }

        protected override void OnResume()
        {
            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
        }

        #endregion Core Life Event Overrides

        /// <summary>
        /// Reacts to network changes in four cases, chosen by online state, whether a user is
        /// logged in and, when no user is, whether the login page is on top of the navigation
        /// stack. A change while logged out on any other page does nothing.
        /// </summary>
        private async void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            //Get current page due to resuming from background causes django gateway session to refresh,
            // So we need to get the most up to date session to avoid InActive errors not connectiong and saving.
            var currentPageType = Microsoft.Maui.Controls.Application.Current.MainPage.Navigation.NavigationStack.Last();
            // Online and logged in: the SSO session is restored if possible, then REST services
            // are retried, inventory data is uploaded, offline tables are saved and the page is
            // refreshed, in that order.
            if (e.NetworkAccess == NetworkAccess.Internet && LoggedInUser != null)
            {
                 
                // When an SSO login already succeeded and a status is cached, the stored token and
                // nonce are reused without a new status lookup; a null token or nonce is sent as
                // an empty string.
                if (status != null && SSOEnabled)
                {
                    //set our singleton restfulSession object to whatever we got from the SSO login session.
                    // We're doing all this again because if the app loses internet and then reconnects it and re-upload much later, then the restfulsession user id could be looged in as zero
                    // This will re-log it in using our stored cookie and nonce from usersessions

                    ZenSessionResponse session = await RestManager.ssoMobileLogin(userSession.AuthToken ?? "", userSession.AuthNonce ?? "");
                    // Only a returned session replaces the shared REST session and saves its id
                    // into the stored user session.
                    if (session.Session != null)
                    {
                        SSOEnabled = true;
                        restfulSession = session.Session;
                        userSession.SessionId = session.Session.id;
                        UserSessionDataAccess.UpdateOrSaveSession(userSession);
                    }

                }
                else
                {

                    //Fetching SSO and Old Rest session
                    try
                    {
                        // Otherwise the status is fetched again. A failure is logged and keeps the
                        // previous status.
                        status = await RestManager.GetSSOStatusForSubdomain();
                    }
                    catch (Exception ex)
                    {
                        await ReportException(ex);
                    }

                    if (status != null && status.Domain != null)
                    {
                        _auth0Client = new Auth0Client(new Auth0ClientOptions
                        {
                            Domain = status.Domain,
                            ClientId = status.ClientId,
                            RedirectUri = ssoCallback,
                            PostLogoutRedirectUri = ssoCallback,
                            Scope = "openid profile email"
                        });
                    }

                    subdomainSSOEnabled = ((status != null && status.Domain != null) ? true : false);

                    CanUseSSO = subdomainSSOEnabled;

                    // Same logo rule as in the startup task.
                    if (CanUseSSO && status != null && status.SiteSkin.AppLogo != null)
                    {
                        if (!status.SiteSkin.AppLogo.Substring(status.SiteSkin.AppLogo.Length - 3).Equals("SVG", StringComparison.OrdinalIgnoreCase))
                        {
                            Settings.siteskin = Settings.webserviceurl + status.SiteSkin.AppLogo;
                            DeviceSettingsDataAccess.UpdateSettings(Settings);
                        }
                        else
                        {
                            Settings.siteskin = QuaralixMode ? "alloiconsmall.png" : "kabutowhite.png";
                            DeviceSettingsDataAccess.UpdateSettings(Settings);
                        }
                    }

                    // An SSO login is attempted only when the fresh lookup offered SSO.
                    if (status != null && CanUseSSO)
                    {
                        //set our singleton restfulSession object to whatever we got from the SSO login session.
                        // We're doing all this again because if the app loses internet and then reconnects it and re-upload much later, then the restfulsession user id could be looged in as zero
                        // This will re-log it in using our stored cookie and nonce from usersessions

                        ZenSessionResponse session = await RestManager.ssoMobileLogin(userSession.AuthToken ?? "", userSession.AuthNonce ?? "");
                        if (session.Session != null)
                        {
                            SSOEnabled = true;
                            restfulSession = session.Session;
                            userSession.SessionId = session.Session.id;
                            UserSessionDataAccess.UpdateOrSaveSession(userSession);

                        }
                    }
                }

                //Attempt Old Rest Connection
                try
                {
                    // This step and the upload below are wrapped separately, so a failure in one
                    // still lets the next run.
                    await OfflineManager.AttemptRestServices();
                }
                catch (Exception ex)
                {
                    await ReportException(ex);
                }

                //attempt to upload data
                try
                {
                    // After ConfigureAwait(false), the rest of the handler may continue off the UI
                    // thread.
                    await SyncManager.ProcessInventoryData(true).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    await ReportException(ex);
                }

                // Not wrapped, so an exception here skips the page refresh.
                await OfflineManager.SaveOfflineTableData(false);

                GenericPageRefresh.RefreshPage(true);
                
            }
            else if (e.NetworkAccess != NetworkAccess.Internet && LoggedInUser != null)
            {

                //we are offline but still logged in. do not allow SSO on anything
                CanUseSSO = false;
                // Offline while logged in: SSO is turned off and the page is refreshed with false.
                GenericPageRefresh.RefreshPage(false);
            }
            else if (e.NetworkAccess == NetworkAccess.Internet && LoggedInUser == null && typeof(LoginPage) == currentPageType.GetType())
            {
                //getting internet access and we're on the login page. Attempt to get SSO if the subdomain specified something.
                if (subdomainSSOEnabled)
                {
                    // Retried only when the last known status offered SSO.
                    try
                    {
                        status = await RestManager.GetSSOStatusForSubdomain();
                        if(status != null && status.Domain != null)
                        {
                        _auth0Client = new Auth0Client(new Auth0ClientOptions
                        {
                            Domain = status.Domain,
                            ClientId = status.ClientId
                        });
                        }
                        subdomainSSOEnabled = ((status != null && status.Domain != null) ? true : false);
                        CanUseSSO = subdomainSSOEnabled;
                    }
                    catch (Exception ex)
                    {
                        await ReportException(ex);
                        // A failed lookup turns SSO off but leaves subdomainSSOEnabled as it was.
                        CanUseSSO = false;

                    }
                }

                GenericPageRefresh.RefreshPage(false);
               
            }
            else if (e.NetworkAccess != NetworkAccess.Internet && LoggedInUser == null && typeof(LoginPage) == currentPageType.GetType())
            {
                //no internet but we are on the login page not signed in
                CanUseSSO = false;


                // Offline on the login page: SSO stays disabled until the network returns.
                GenericPageRefresh.RefreshPage(false);

            }
        }
    }
}
