using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Auth0.OidcClient;
using Core.Data;
using Core.TelriLia;
using Core.Views.Elements;
using Core.Rest;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Networking;

namespace Core
{
    public class WebServerPage
    {
        public Label WebServerLabel;
        public Entry subdomainEntry;
        public Entry fullUrlEntry;
        string mPelviria;
        string mWebServerURL;

        string mCancel;
        string mSave;
        string mYes;
        string mNo;

        /// <summary>
        /// Subdomain cut from the stored URL when the form is built; DisplayDialog compares the
        /// typed text to it to spot an unchanged value.
        /// </summary>
        string preloadedSubdomain;
        /// <summary>
        /// Set once a save has run, so later saves on the same instance do nothing.
        /// </summary>
        bool savePressed;
        /// <summary>
        /// True selects the full-URL form; false selects the subdomain form.
        /// </summary>
        private bool userAndPassComboUsed;
        DeviceSettings settings;
        StackLayout formStack;

        public WebServerPage(bool userAndPassComboUsed = false)
        {
            InitLexicon();
            this.userAndPassComboUsed = userAndPassComboUsed;
            // Settings are read here to prefill the entry and again in SaveServerName just before
            // writing.
            settings = DeviceSettingsDataAccess.GetDeviceSettings();
            WebServerLabel = new Label()
            {
                Text = mWebServerURL,
                VerticalTextAlignment = TextAlignment.Center
            };
            WebServerLabel.SetAppThemeColor(Label.TextColorProperty, Colors.Black, Colors.White);



            if (!this.userAndPassComboUsed)
            {
                //Subdomain Entry when old version of web areas is used
                subdomainEntry = new Entry
                {
                    ClassId = mWebServerURL + " Field",
                    FontAttributes = FontAttributes.Bold,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                subdomainEntry.SetAppThemeColor(Entry.TextColorProperty, Colors.Black, Colors.White);
                subdomainEntry.SetAppThemeColor(VisualElement.BackgroundColorProperty, AppColors.EntryBackground, AppColors.EntryBackgroundDark);
                // 63 is the DNS limit for a single label, which is all this entry holds.
                subdomainEntry.MaxLength = 63;
                subdomainEntry.WidthRequest = 150;
            }
            else
            {
                //Full Url Entry when new version of web areas is used
                fullUrlEntry = new Entry
                {
                    ClassId = mWebServerURL + " Field",
                    HorizontalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    MinimumWidthRequest = 300,
                };
                fullUrlEntry.SetAppThemeColor(Entry.TextColorProperty, Colors.Black, Colors.White);
                fullUrlEntry.SetAppThemeColor(VisualElement.BackgroundColorProperty, AppColors.EntryBackground, AppColors.EntryBackgroundDark);
            }
            //using ('.')Fulldomain(pelviria.com/quaralix.com) to set the preloadedSubdomain
            string[] parts = settings.webserviceurl.Split('.');//Splitting '.'

            preloadedSubdomain = parts[0].Split('/')[2];//Splitting '/' usind the first part of the begining['.']


            // This creates the label "https://" in front of the subdomain entry
            Label httpsLabel = new Label
            {
                Text = "https://",
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Italic,
            };
            httpsLabel.SetAppThemeColor(Label.TextColorProperty, Colors.Black, Colors.White);


            // This creates the label ".pelviria.com/.quaralix.com" in behind subdomain entry
            Label siteSkinLabel = new Label
            {
                Text = App.QuaralixMode ? ".quaralix.com" : ".pelviria.com",
                VerticalTextAlignment = TextAlignment.Center,
                FontAttributes = FontAttributes.Italic,
            };
            siteSkinLabel.SetAppThemeColor(Label.TextColorProperty, Colors.Black, Colors.White);

            // This stack layout holds the https, subdomain, and pelviria.com/quaralix.com
            var stackLayout = new HorizontalStackLayout()
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill
            };



            if (this.userAndPassComboUsed)
            {
                stackLayout.Children.Add(fullUrlEntry);
                fullUrlEntry.Text = settings.webserviceurl;
            }
            else
            {
                subdomainEntry.Text = preloadedSubdomain;
                stackLayout.Children.Add(httpsLabel);
                stackLayout.Children.Add(subdomainEntry);
                stackLayout.Children.Add(siteSkinLabel);
            }

            // This stack layout holds the label and full entry for subdomains
            formStack = new StackLayout()
            {
                Padding = new Thickness(10, 20, 5, 5),
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.Fill
            };
            formStack.Children.Add(WebServerLabel);
            formStack.Children.Add(stackLayout);
        }

        public async Task<bool> DisplayDialog()
        {
            // The dialog's body is removed and replaced by the form stack.
            var zenAlert = new ZenAlert("Server Change", "", mSave, mCancel, true, true);


            zenAlert.RemoveBody();
            var idForWebServerUrl = Guid.NewGuid();
            // The id that AddView returns is what GetElementById needs after the dialog closes, so
            // it overwrites the new Guid.
            idForWebServerUrl = zenAlert.AddView(formStack, 75, GridUnitType.Star);

            
            await zenAlert.DisplayZenAlert();

            if (zenAlert.Result)
            {
                // Child 1 of the form stack is the horizontal row; child 0 is the title label.
                var subStack = (HorizontalStackLayout)((StackLayout)zenAlert.GetElementById(idForWebServerUrl)).Children[1];
                var entryView = (Entry)subStack.Children[userAndPassComboUsed ? 0 : 1];

                // Empty or blank text, or an unchanged subdomain, skips saving. In full-URL mode
                // the text is saved even when unchanged.
                if (string.IsNullOrEmpty(entryView.Text) ||
                    string.IsNullOrWhiteSpace(entryView.Text) ||
                    (entryView.Text == preloadedSubdomain && !userAndPassComboUsed))
                {
                    savePressed = false; // No reason to do anything if user saves without changes
                    // skipChange is true, so an offline or failed check leaves the stored logo as
                    // it is.
                    return await CheckIfSSOSubDomainEnabled(true);
                }
                else
                {
                    SaveServerName(entryView.Text);
                    return await CheckIfSSOSubDomainEnabled();
                }
            }

            // Cancel takes the same no-change path.
            return await CheckIfSSOSubDomainEnabled(true);
        }

        /// <summary>
        /// With Conditional("DEBUG"), calls to this method are dropped from builds that do not
        /// define DEBUG.
        /// </summary>
        [Conditional("DEBUG")]
        private void UseLocalMachine(ref DeviceSettings settings)
        {
            string webServiceFolder = "pelviria";
            settings.webserviceurl = $"http://10.0.2.2/{webServiceFolder}"; // This will host the IIS local host    
        }

        private void SaveServerName(string entryValue)
        {
            if (!savePressed)
            {
                var webServiceUrl = userAndPassComboUsed
                    ? (entryValue.Contains("://") ? entryValue : "https://" + entryValue)
                    : "https://" + entryValue + "." + (App.QuaralixMode ? "quaralix" : "pelviria") + ".com";

                savePressed = true;
                settings = DeviceSettingsDataAccess.GetDeviceSettings();
                // Only the full-URL branch can produce this http address. A match is stored as the
                // https form.
                var pelviriaDefaultURL = "http://app.pelviria.com";
                var pelviriaSecureURL = "https://app.pelviria.com";
                if (App.QuaralixMode) {
                    pelviriaDefaultURL = "http://app.quaralix.com";
                    pelviriaSecureURL = "https://app.quaralix.com";
                }
                // A null settings object means nothing is stored or published, but savePressed
                // stays true.
                if (settings != null)
                {
                    if (webServiceUrl.Equals(pelviriaDefaultURL))
                    {
                        settings.webserviceurl = pelviriaSecureURL;
                    }
                    else
                    {
                        settings.webserviceurl = webServiceUrl;
                    }


                    DeviceSettingsDataAccess.UpdateSettings(settings);

                    // The legacy endpoint and the REST base URL are both derived from the saved
                    // URL, and the REST cache is flushed after the base changes.
                    App.WebServiceURL = settings.webserviceurl + "/services/pelviria.php";
                    RestManager.ServiceUrl = settings.webserviceurl;
                    RestManager.FlushCache();

                    App.Settings = settings;

                    var subdomain = settings.webserviceurl.Split('.')[0].Split('/')[2];

                    App.subDomain = subdomain;
                    App.SentryScopeConfiguration();
                    // CheckIfSSOSubDomainEnabled reads the callback set here and the subdomain set
                    // above.
                    App.SetSSOCallback(subdomain);
                }
            }
        }

        /// <summary> 
        /// Sets the logo shown in the menu and the SSO client for the current subdomain before anyone can log in.
        /// </summary>
        public async Task<bool> CheckIfSSOSubDomainEnabled(bool skipChange = false)
        {
            var connected = false;
            // Clearing the status first keeps a previous server's SSO data from being used when
            // the request below fails.
            App.status = null;
            // The shared "app" subdomain makes no status request. It gets the bundled default logo
            // and reports false.
            if (App.subDomain == "app")
            {
                App.Settings.siteskin = App.QuaralixMode ? "alloiconsmall.png" : "kabutowhite.png";
                DeviceSettingsDataAccess.UpdateSettings(App.Settings);
                return false;
            }

            try
            {
                // Any exception is swallowed, so status stays null and the check counts as not
                // connected.
                App.status = await RestManager.GetSSOStatusForSubdomain();
            }
            catch (Exception)
            {
            }
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                // Connected only when the device has internet and the server returned an SSO
                // domain.
                connected = (App.status?.Domain != null);
            }
            else
            {
                connected = false;
            }

            if (connected)
            {
                if (App.status != null && App.status.SiteSkin.AppLogo != null)
                {
                    // A logo whose name ends in "svg" in any case is swapped for the bundled PNG.
                    // Other logos are stored as a URL: the server base plus the logo path.
                    if (!App.status.SiteSkin.AppLogo.Substring(App.status.SiteSkin.AppLogo.Length - 3).Equals("SVG", StringComparison.OrdinalIgnoreCase))
                    {
                        App.Settings.siteskin = App.Settings.webserviceurl + App.status.SiteSkin.AppLogo;
                        DeviceSettingsDataAccess.UpdateSettings(App.Settings);
                    }
                    else
                    {
                        App.Settings.siteskin = App.QuaralixMode ? "alloiconsmall.png" : "kabutowhite.png";
                        DeviceSettingsDataAccess.UpdateSettings(App.Settings);
                    }
                }

                if (App.status != null && App.status.Domain != null)
                {
                    // The Auth0 client takes its domain and client id from the server status and
                    // uses the subdomain callback for both login and logout redirects.
                    App._auth0Client = new Auth0Client(new Auth0ClientOptions { 
                            Domain = App.status.Domain, 
                            ClientId = App.status.ClientId, 
                            RedirectUri = App.ssoCallback,
                            PostLogoutRedirectUri = App.ssoCallback,
                            Scope = "openid profile email",
                           });
                }
            }
            else
            {
                // When the caller made no change, an unreachable server leaves the stored logo
                // alone. Otherwise it falls back to the default logo.
                if (skipChange) return connected;

                App.Settings.siteskin = App.QuaralixMode ? "alloiconsmall.png" : "kabutowhite.png";
                DeviceSettingsDataAccess.UpdateSettings(App.Settings);
            }
            return connected;
        }

        /// <summary>
        /// Localized strings are copied into fields once, before the constructor builds the
        /// controls.
        /// </summary>
        void InitLexicon()
        {
            mPelviria = ZenStrings.Pelviria;
            mWebServerURL = ZenStrings.WebServerURL;
            mCancel = ZenStrings.Cancel;
            mSave = ZenStrings.Save;
            mYes = ZenStrings.Yes;
            mNo = ZenStrings.No;
        }
    }
}
