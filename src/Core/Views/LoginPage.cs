/*
 * Signs a user in, either with a user name and password or by single sign-on through
 * App._auth0Client. Online logins go to the web service and then through CompleteLogin.
 * CompleteLogin saves the device settings and the user's session and resets the three local
 * database connections. It then downloads the databases while a progress bar moves one third per
 * finished database, and opens the home page. With no internet, or when the service call throws
 * OfflineException or HttpRequestException, the password is checked against locally stored users
 * and the home page opens without a download. SetLoading disables the login button during an
 * attempt, and both the button and the password field's Completed event run a handler that returns
 * early while the button is disabled. The SSOAvailable and ImageSource setters update the view on
 * the main thread, so background code may set them.
 */
using Core.AutomationIDs;
using Core.Data;
using User = Core.Data.User;
using Core.Elements;
using Core.Lang;
using Core.Rest;
using Core.TelriLia;
using Core.Views.Elements;

namespace Core
{
    public class LoginPage : ContentPage
    {
        Image logo;
        Label versionLabel;
        Button serverChangeButton, loginButton, auth0Button;
        BackgroundImageInputRow usernameRow, passwordRow;
        LoginInputRowSwitch rememberMeRow;
        ActivityIndicator loadingIndicator;
        ProgressBar downloadProgress;

        bool ssoAvailable;
        string imageSource;

        public bool SSOAvailable
        {
            get => ssoAvailable;
            // This stores the flag and shows or hides the SSO button; the change to the button is
            // marshalled to the main thread.
            set { ssoAvailable = value; MainThread.BeginInvokeOnMainThread(() => auth0Button.IsVisible = value); }
        }

        public string ImageSource
        {
            get => imageSource;
            set { imageSource = value; MainThread.BeginInvokeOnMainThread(() => logo.Source = value); }
        }

        public LoginPage()
        {
            BackgroundColor = AppColors.ZenLoginBackground;
            AutomationId = LoginPageIds.Root;
            Title = ZenStrings.Login;

            // The null-conditional lets the page be built before any settings exist; the logo then
            // has no source until ImageSource is set.
            logo = new Image { Source = App.Settings?.siteskin, HeightRequest = 120 };
            versionLabel = new Label { Text = "v" + App.VersionNumber, AutomationId = LoginPageIds.VersionLabel, TextColor = AppColors.ButtonText, HorizontalOptions = LayoutOptions.Center };
            serverChangeButton = new Button { Text = ZenStrings.WebServerURL, AutomationId = LoginPageIds.ServerChangeButton };
            usernameRow = new BackgroundImageInputRow(ZenStrings.Username, "");
            usernameRow.RowEntry.AutomationId = LoginPageIds.UsernameEntry;
            passwordRow = new BackgroundImageInputRow(ZenStrings.Password, true, "");
            passwordRow.RowEntry.AutomationId = LoginPageIds.PasswordEntry;
            rememberMeRow = new LoginInputRowSwitch(ZenStrings.RememberUsername);
            rememberMeRow.RowSwitch.AutomationId = LoginPageIds.RememberMeSwitch;
            loginButton = new Button { Text = ZenStrings.Login, AutomationId = LoginPageIds.LoginButton };
            auth0Button = new Button { Text = ZenStrings.ContinueWithSSO, AutomationId = LoginPageIds.Auth0Button, IsVisible = false };
            loadingIndicator = new ActivityIndicator { AutomationId = LoginPageIds.LoadingIndicator, IsRunning = false, IsVisible = false };
            downloadProgress = new ProgressBar { AutomationId = LoginPageIds.DownloadProgress, IsVisible = false };

            // The last user name is restored only when rememberusername is 1, the value
            // CompleteLogin writes while the switch is on.
            if (App.Settings != null && App.Settings.rememberusername == 1)
            {
                usernameRow.Value = App.Settings.lastusername;
                rememberMeRow.RowSwitch.IsToggled = true;
            }

            serverChangeButton.Clicked += ServerChangeButton_Clicked;
            loginButton.Clicked += LoginButton_Clicked;
            // Pressing return in the password field runs the same handler as the button, which is
            // why that handler checks IsEnabled first.
            passwordRow.RowEntry.Completed += LoginButton_Clicked;
            auth0Button.Clicked += Auth0Button_Clicked;

            Content = new ScrollView
            {
                Content = new StackLayout
                {
                    Padding = new Thickness(20),
                    Spacing = 10,
                    VerticalOptions = LayoutOptions.Center,
                    Children = { logo, usernameRow, passwordRow, rememberMeRow, loginButton, auth0Button, loadingIndicator, downloadProgress, serverChangeButton, versionLabel }
                }
            };
        }

        async void ServerChangeButton_Clicked(object sender, EventArgs e)
        {
            // The dialog's result decides whether the SSO button is shown, and the logo is
            // reloaded from App.Settings.siteskin once the dialog closes.
            SSOAvailable = await new WebServerPage(true).DisplayDialog();
            ImageSource = App.Settings.siteskin;
        }

        async void Auth0Button_Clicked(object sender, EventArgs e)
        {
            try
            {
                // A result with IsError is turned into an exception so that the single catch below
                // shows its error text, as it does for any other failure.
                App.auth0LoginResult = await App._auth0Client.LoginAsync();
                if (App.auth0LoginResult.IsError)
                    throw new Exception(App.auth0LoginResult.Error);
                // The nonce claim, if present, is kept on App; CompleteLogin saves it with the
                // session as AuthNonce.
                App.auth0nonce = App.auth0LoginResult.User?.FindFirst("nonce")?.Value;
                // The password is passed as null and the identity token as authToken;
                // CompleteLogin treats a non-null token as an SSO login.
                await CompleteLogin(await RestManager.ssoMobileLogin(App.auth0LoginResult.IdentityToken, App.auth0nonce), null, App.auth0LoginResult.IdentityToken);
            }
            catch (Exception ex)
            {
                await new ZenAlert(ZenStrings.LoginError, ex.Message, ZenStrings.Ok).DisplayZenAlert();
            }
        }

        async void LoginButton_Clicked(object sender, EventArgs e)
        {
            if (!loginButton.IsEnabled)
                return;
            // Only the user name is trimmed; the password is used exactly as typed, both online
            // and offline.
            string username = usernameRow.Value?.Trim();
            string password = passwordRow.Value;
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
            {
                await new ZenAlert(ZenStrings.MissingFieldsHeader, ZenStrings.MissingFieldsBody, ZenStrings.Ok).DisplayZenAlert();
                return;
            }

            SetLoading(true);
            try
            {
                // The server is tried only with internet access. OfflineException or
                // HttpRequestException from it fall through to the offline check instead of an
                // alert, and any other exception reaches the outer catch.
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    try
                    {
                        await CompleteLogin(await RestManager.mobileLogin(username, password), password, null);
                        return;
                    }
                    catch (OfflineException) { }
                    catch (HttpRequestException) { }
                }

                // No connection: log in against the user table of the last download.
                User user = OfflineManager.GetUserByLoginCredentials(username, password);
                if (user == null)
                {
                    await new ZenAlert(ZenStrings.LoginError, ZenStrings.InvalidUsernameOrPassword, ZenStrings.Ok).DisplayZenAlert();
                    return;
                }
                // An offline login takes whatever session is stored for this user, with no new
                // expiry; the password is kept for reconnecting later.
                App.userSession = UserSessionDataAccess.GetUserSessionByUserId(user.userid);
                App.userPassForReconnectingSession = password;
                OpenHomePage(user);
            }
            catch (Exception ex)
            {
                // The error is reported first and then shown to the user; the finally block
                // re-enables the form in every case, including the early returns.
                await App.ReportException(ex, "Login Error");
                await new ZenAlert(ZenStrings.LoginError, ex.Message, ZenStrings.Ok).DisplayZenAlert();
            }
            finally
            {
                SetLoading(false);
            }
        }

        async Task CompleteLogin(ZenSessionResponse response, string password, string authToken)
        {
            // A missing response, session or user shows the server's error text, or the
            // invalid-credentials text when the response carries none.
            if (response?.Session?.user == null)
            {
                await new ZenAlert(ZenStrings.LoginError, response?.Error ?? ZenStrings.InvalidUsernameOrPassword, ZenStrings.Ok).DisplayZenAlert();
                return;
            }

            // int.Parse throws on a non-numeric userid. In the password flow that reaches the
            // outer catch and alert; in the SSO flow it reaches the SSO handler's catch.
            int userId = int.Parse(response.Session.user.userid);
            App.Settings.lastcompanyid = response.Session.user.companyid;
            App.Settings.rememberusername = (byte)(rememberMeRow.IsToggled ? 1 : 0);
            // The user name is saved only while the switch is on and is cleared otherwise, so the
            // constructor prefills it on the next login only in that case.
            App.Settings.lastusername = rememberMeRow.IsToggled ? usernameRow.Value.Trim() : "";

            // The user's stored session row is reused, or a new one is started for this company.
            // UpdateOrSaveSession returns the row id, which is kept on the session and in settings
            // as LastUserSessionId.
            var session = UserSessionDataAccess.GetUserSessionByUserId(userId) ?? new UserSession { UserId = userId, CompanyId = App.Settings.lastcompanyid };
            session.SessionId = response.Session.id;
            session.AuthToken = authToken;
            session.AuthNonce = App.auth0nonce;
            // The expiry is counted from now in UTC, so a SessionExpiryHours of 8 gives an expiry
            // eight hours ahead.
            session.ExpiresAt = DateTime.UtcNow.AddHours(response.Session.user.SessionExpiryHours);
            session.Id = UserSessionDataAccess.UpdateOrSaveSession(session);
            App.userSession = session;
            App.restfulSession = response.Session;
            // A non-null token means single sign-on. The password is null for SSO and set for a
            // password login.
            App.SSOEnabled = authToken != null;
            App.userPassForReconnectingSession = password;
            App.Settings.LastUserSessionId = session.Id;
            DeviceSettingsDataAccess.UpdateSettings(App.Settings);

            CoreDataAccess.ResetConnection();
            InventoryDataAccess.ResetConnection();
            ReferenceDataAccess.ResetConnection();
            // Each of the three success messages adds a third, so the bar goes 0, 0.33, 0.67 and
            // reaches 1.0 once the reference, inventory and core downloads have all reported.
            downloadProgress.Progress = 0;
            MessagingCenter.Subscribe<SyncMessager>(this, SyncMessager.DownloadReferenceSuccess, _ => StepProgress());
            MessagingCenter.Subscribe<SyncMessager>(this, SyncMessager.DownloadInventorySuccess, _ => StepProgress());
            MessagingCenter.Subscribe<SyncMessager>(this, SyncMessager.DownloadCoreSuccess, _ => StepProgress());
            try
            {
                await SyncManager.DownloadDatabases(await SyncManager.GetZenDatabasesAsync());
            }
            finally
            {
                // Unsubscribing in finally leaves no handler on this page even when the download
                // throws; the exception itself still reaches the caller's catch.
                MessagingCenter.Unsubscribe<SyncMessager>(this, SyncMessager.DownloadReferenceSuccess);
                MessagingCenter.Unsubscribe<SyncMessager>(this, SyncMessager.DownloadInventorySuccess);
                MessagingCenter.Unsubscribe<SyncMessager>(this, SyncMessager.DownloadCoreSuccess);
            }

            // The user is read only after the download, from the freshly downloaded data; a
            // missing user stops the login with an alert.
            User user = UserDataAccess.GetUser(userId);
            if (user == null)
            {
                await new ZenAlert(ZenStrings.LoginError, ZenStrings.FailedToGetUser, ZenStrings.Ok).DisplayZenAlert();
                return;
            }
            OpenHomePage(user);
            OfflineManager.SaveOfflineTableDataSynchronously();
        }

        /// <summary>
        /// The change is posted to the main thread because the sync messages arrive on whatever
        /// thread sends them.
        /// </summary>
        void StepProgress() => MainThread.BeginInvokeOnMainThread(() => downloadProgress.Progress += 1.0 / 3);

        void OpenHomePage(User user)
        {
            // The logged-in user is set and Lexicon.Build runs before HomePage is constructed, so
            // the new page sees both.
            App.LoggedInUser = user;
            Lexicon.Build();
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // The main page is replaced by a new navigation stack, so the login page is
                // dropped rather than left underneath the home page.
                Application.Current.MainPage = new NavigationPage(new HomePage())
                {
                    BarBackgroundColor = AppColors.NavBarBackground,
                    BarTextColor = AppColors.NavBarText
                };
            });
        }

        void SetLoading(bool loading)
        {
            // The spinner, the progress bar and the disabled login button all switch together,
            // which blocks a second attempt during the first.
            loadingIndicator.IsVisible = loadingIndicator.IsRunning = loading;
            downloadProgress.IsVisible = loading;
            loginButton.IsEnabled = !loading;
        }
    }
}
