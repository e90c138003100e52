/*
 * Lists the cycle counts of the logged-in user's warehouse and lets the user claim one, or take
 * one over from another user when their role allows it. After a claim it opens a modal popup with
 * that count's locations, a search bar and a cancel button, and a chosen location leads to
 * CycleCountDetailPage. The page is driven by messages: "SetCycleCountContent" from the count list
 * rebuilds the layout, "CycleDataListReload" closes the dialog and reloads, and
 * "updateLocationList" from the detail page reloads the locations. The flags itemClicked,
 * locationClicked and addCycleCountOpened ignore repeated taps until OnAppearing or the cancel
 * button resets them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui;
using Microsoft.Maui.Controls.Xaml;
using Core.Data;
using Core.Rest;
using Core.TelriLia;
using Core.Lang;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Controls;
using Core.Elements;
using ZXing.Net.Maui;
using ZXing.Net.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Platform;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using ZebraRfidReader;
using System.Timers;
using Core.Classes;
using CommunityToolkit.Mvvm.Messaging;
using Core.Views;
using Core.Views.Elements;
using Core.Helpers;
using Sentry;
using XLabs.Forms.Extensions;

namespace Core
{
    public class CycleCountPage : ContentPage
    {
        /// <summary>
        /// Static, so each new page replaces the list the message handlers and OnAppearing work on.
        /// It is created in the constructor after setupAddCycleView and before any handler that
        /// uses it is attached.
        /// </summary>
        public static CycleDataListLoadable CycleCountList;
        private string mTitle;
        private string mCancel;
        private string mOk;
        private string mYes;
        private string mNo;

        private string mCycleClaimConfirmMessage;
        private string mAlreadyClaimed;
        private string mAlreadyClaimedMessage;
        private string mError;
        private string mConnectionError;
        private string mLocationNotFound;
        private string mSearchLocation;
        private string mFailedToScan;
        private string mPermissionDenied;
        private string mCameraOptional;
        private string mAddNewCycleCount;
        private string mNoCycleCountsInProgress;
        /// <summary>
        /// Rebuilt each time the content grid is rebuilt. CloseLocationDialog dismisses whichever
        /// instance is current.
        /// </summary>
        private XLabs.Forms.Controls.PopupLayout Popup;
        /// <summary>
        /// One instance reused by every location popup. It is placed into a new grid each time
        /// ShowLocationDialog builds a popup, so its click handler is attached only once.
        /// </summary>
        private DialogButton CancelBtn;
        protected Task<List<CycleCountLocation>> _AsyncAction;
        /// <summary>
        /// Shared by every claimed count. CycleCountId and OfflineCycleCountId are set before each
        /// LoadDataListAsync so the popup shows the locations of the tapped count.
        /// </summary>
        public CycleLocationListLoadable locationList;
        /// <summary>
        /// Set when a count row is tapped. Later taps do nothing until OnAppearing or the cancel
        /// button clears it.
        /// </summary>
        private bool itemClicked = false;
        /// <summary>
        /// Stops CreateNewCycleCountPage from being pushed twice. OnAppearing clears it after
        /// reloading the list.
        /// </summary>
        private bool addCycleCountOpened = false;
        public static string ScreenMode = "CycleListPortrait";
        /// <summary>
        /// Set while a location selection is being handled, so a second selection made in the
        /// meantime is only deselected.
        /// </summary>
        private bool locationClicked = false;
        /// <summary>
        /// The modal that holds the location list. Choosing a location, the cancel button or an
        /// exact search match closes it.
        /// </summary>
        private PopupElement popupPage;
        private PermissionStatus camAccess;
        public bool cameraScanned = false;
        public static EntryKeyboardToggle locationSearchBar = null;
        public CycleLocationListLoadable adjustedLocations = null;
        List<InvLocation> CycleCountLocations;
        List<CycleCountLocation> searchBarCycleCountLocationsList;
        List<CycleCountLocation> filteredCCLocationList;
        InvLocation DefaultLocation;
        ZenSearchBar cycleCountLocationSearchBar = null;
        public Grid searchStack = null;
        public Grid content = null;
        bool _Modified = false;
        int invLocationId = 0;
        string _PreviousSearch;
        EnhancedButton addCycleCountBtn;
        Label noCycleCounts;

        /// <summary>
        /// The last ItemsSource of CycleCountList, still null before the first load.
        /// setupAddCycleView picks its layout from it.
        /// </summary>
        List<CycleCount> ccList;
        /// <summary>
        /// Rebuilt by setupAddCycleView on every content refresh, so the button and label always
        /// match the current ccList.
        /// </summary>
        Grid addCycleCountGrid;


        /// <summary>
        /// Run-time permission to use the Camera to scan.
        /// </summary>
        /// <returns></returns>
        public async Task<PermissionStatus> CameraPermissionAtRuntime()
        {
            // Checks the status first so that a permission already granted never prompts the user.
            var status = await Permissions.CheckStatusAsync<Permissions.Camera>();

            if (status != PermissionStatus.Granted)
            {
                // Asks only when not granted. The result, granted or not, is returned as the user
                // chose.
                status = await Permissions.RequestAsync<Permissions.Camera>();
            }
            return status;
        }


        /// <summary>
        /// Code-behind for the Cycle Count List page. Shows all pending Cycle Counts and allows you to claim cycle counts. 
        /// </summary>
        public CycleCountPage()
        {
            // Tapping outside an entry hides the keyboard, which matters for the location search
            // bar.
            HideSoftInputOnTapped = true;
            SettingsToolBarMenu setsMenu = new SettingsToolBarMenu();
            setsMenu.AddSettingsToolBar(this);
            IPhoneManager.SetSafeZoneArea(this);
            // Must run before Title and setupAddCycleView, because both read the localized strings
            // it fills. Otherwise the title and the button text would be null.
            InitLexicon();
            Title = mTitle;
            this.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);
            
            // ccList is still null here, so the grid gets one 50-unit row holding just the add
            // button.
            setupAddCycleView();

            CycleCountList = new CycleDataListLoadable();

            // One search bar shared by all location popups. Text changes and loss of focus both go
            // into SearchCycleCountLocations, and the unfocused case is what triggers exact-match
            // navigation.
            cycleCountLocationSearchBar = new ZenSearchBar(ZenStrings.Search, true);
            cycleCountLocationSearchBar.Entry.TextChanged += (sender, arg) => SearchCycleCountLocations(sender, arg);
            cycleCountLocationSearchBar.Entry.Unfocused += (sender, arg) => { SearchBar_Unfocused(sender, arg); };


            // Tapping a cycle count starts the claim or open flow in ShowLocationDialog.
            CycleCountList.Table.ItemTapped += ShowLocationDialog;
            // A reload request closes any open location dialog first, so the popup never shows
            // stale locations, and then reloads the count list.
            WeakReferenceMessenger.Default.Register<MessageHelper<SimpleMessage>>(this, (r1, m1) =>
            {
                if (m1.Value.Message == "CycleDataListReload")
                {
                    CloseLocationDialog();
                    CycleCountList.LoadDataList();
                }
                   
            }
            );

            // A null source means any CycleDataListLoadable sender triggers this. The handler
            // rebuilds the whole page layout from the freshly loaded items.
            MessagingCenter.Subscribe<CycleDataListLoadable>(this, "SetCycleCountContent", (sender) =>
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    // Requires ItemsSource to be a List<CycleCount> or null. ccList must be set
                    // before setupAddCycleView, which reads it to choose between the button-only
                    // and the empty-state layout.
                    ccList = (List<CycleCount>)CycleCountList.Table.ItemsSource;
                    //reset add cycle count grid - in case count was deleted remotely and data reloaded
                    setupAddCycleView();

                    // Hidden when there are no counts or no list yet. A null ccList compares as
                    // false, so the list stays hidden.
                    CycleCountList.IsVisible = ccList?.Count > 0 ? true : false;

                    if (CycleCountList.IsVisible)
                    {
                        // With counts shown, the button sits at the bottom under the list.
                        addCycleCountGrid.VerticalOptions = LayoutOptions.End;
                    }
                    else
                    {
                        // With no counts, the empty-state label and the button are centred in
                        // their row.
                        addCycleCountGrid.VerticalOptions = LayoutOptions.Center;
                    }

                    Popup = new XLabs.Forms.Controls.PopupLayout(true);

                    // Two rows: the count list fills the remaining height and the add-count grid
                    // gets a fixed 50 units.
                    content = new Grid
                    {
                        RowDefinitions = new RowDefinitionCollection
                    {
                        new RowDefinition {Height = new GridLength(1, GridUnitType.Star) },
                        new RowDefinition {Height = new GridLength(50, GridUnitType.Absolute) }
                    },
                        Padding = 20
                    };

                    content.Add(CycleCountList, 0, 0);
                    content.Add(addCycleCountGrid, 0, 1);

                    // The same grid is assigned to the popup layout and to the page.
                    Popup.Content = content;
                    Content = content;

                });
            }, null);

            // Builds the first layout straight away, so the page has content before any load
            // finishes. The message handler above replaces it later.
            Popup = new XLabs.Forms.Controls.PopupLayout(true);

            content = new Grid
            {
                RowDefinitions = new RowDefinitionCollection
                    {
                        new RowDefinition {Height = new GridLength(1, GridUnitType.Star) },
                        new RowDefinition {Height = new GridLength(50, GridUnitType.Absolute) }
                    },
                Padding = 20,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill
            };

            content.Add(CycleCountList, 0, 0);
            content.Add(addCycleCountGrid, 0, 1);

            Popup.Content = content;
            Content = content;

            // Created once. Its table is re-parented into each new popup grid.
            locationList = new CycleLocationListLoadable();
            locationList.Table.ItemSelected += async (object sender2, SelectedItemChangedEventArgs e2) =>
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    // Setting SelectedItem to null raises ItemSelected again with no item. This
                    // check skips those re-entries.
                    if (locationList.Table.SelectedItem != null)
                    {
                        if (locationClicked == false)
                        {
                            locationClicked = true;
                            // Pushes a detail page only when none is already on the navigation
                            // stack. This stops duplicate pages from quick repeated selections.
                            if (Navigation.NavigationStack.OfType<CycleCountDetailPage>().ToList().Count <= 0)
                            {
                                CycleCountLocation location = (CycleCountLocation)e2.SelectedItem;
                                // Clears the selection before closing the popup, so the same
                                // location can be chosen again later.
                                locationList.Table.SelectedItem = null;
                                popupPage.ClosePopupElement();
                                // Reset before awaiting the push, so the list accepts a selection
                                // again once the user comes back.
                                locationClicked = false;
                                await Navigation.PushAsync(new CycleCountDetailPage(location));

                            }
                            else
                            {
                                // A detail page is already open. The selection is dropped and the
                                // guard reset without navigating.
                                locationClicked = false;
                                locationList.Table.SelectedItem = null;
                            }

                        }
                        else
                        {
                            locationList.Table.SelectedItem = null;
                        }

                    }

                });
            };
            // The detail page asks for a refresh. ItemsSource is cleared first so the table does
            // not keep showing the old rows while the reload runs.
            MessagingCenter.Subscribe<CycleCountDetailPage>(this, "updateLocationList", (sender) =>
            {
                locationList.Table.ItemsSource = null;
                locationList.LoadDataList();
            },
            null);

            // Shared cancel button for every location popup.
            CancelBtn = new DialogButton(mCancel);
            CancelBtn.BackgroundColor = AppColors.ZenCharcoalGray;
            CancelBtn.TextColor = AppColors.ButtonText;
            CancelBtn.VerticalOptions = LayoutOptions.End;
            // Clears both tap guards so the user can choose another count. It then clears and
            // dismisses the list dialog and closes the modal popup.
            CancelBtn.Clicked += async (object sender, EventArgs e) =>
            {
                locationClicked = false;
                itemClicked = false;
                CloseLocationDialog();
                popupPage.ClosePopupElement();

            };

            // The first data load waits until the page is loaded rather than running in the
            // constructor.
            Loaded += (object sender, EventArgs e) =>
            {
                CycleCountList.LoadDataList();
            };

        }

        /// <summary>
        /// Builds the add-count area from ccList. Null or non-empty gives one 50-unit row with the
        /// button. An empty list gives three rows: the "no cycle counts" label in the first and the
        /// button in the third.
        /// </summary>
        private void setupAddCycleView()
        {
            // For example, ccList null gives null != 0, so one row. A list of 3 items also gives
            // one row. An empty list gives 0 != 0, which is false, so three rows.
            addCycleCountGrid = new Grid
            {
                RowDefinitions = ccList?.Count != 0
                                    ? new RowDefinitionCollection
                                    {
                                        new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) }
                                    }

                                    : new RowDefinitionCollection
                                    {
                                        new RowDefinition(),
                                        new RowDefinition(),
                                        new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) }
                                    }

            };

            // A new button is made on each rebuild, so the click handler is attached only to the
            // current instance and is not duplicated.
            addCycleCountBtn = new EnhancedButton();
            addCycleCountBtn.Text = mAddNewCycleCount;
            addCycleCountBtn.BackgroundColor = AppColors.SaveButtonBackground;
            addCycleCountBtn.TextColor = Colors.White;
            addCycleCountBtn.Clicked += AddCycleCountBtn_Clicked;


            noCycleCounts = new Label()
            {
                Text = mNoCycleCountsInProgress,
                HorizontalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.Bold,
                FontSize = 20
            };
            noCycleCounts.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);
            noCycleCounts.SetAppThemeColor(Label.TextColorProperty, AppColors.LabelText, AppColors.LabelTextDark);

            // The same cases as the row choice: null or at least one count shows only the button,
            // and an empty list adds the label above it.
            if (ccList == null || ccList.Count > 0)
            {
                addCycleCountGrid.Add(addCycleCountBtn, 0, 0);
            }
            else
            {
                //Give indication if no open cycle counts
                addCycleCountGrid.Add(noCycleCounts, 0, 0);
                addCycleCountGrid.Add(addCycleCountBtn, 0, 2);
            }
        }

        /// <summary>
        /// Sends you to the create new CycleCountPage
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AddCycleCountBtn_Clicked(object sender, EventArgs e)
        {
            // Ignores repeated clicks until OnAppearing clears the flag after the create page
            // closes.
            if (addCycleCountOpened == false)
            {
                addCycleCountOpened = true;

                // Every location of the user's warehouse is offered to the create page.
                List<InvLocation> locations = LocationDataAccess.GetLocationsForWarehouse(App.LoggedInUser.whid);

                foreach (InvLocation location in locations)
                {
                    // Marks a location as AlreadyInCycleCount when an offline cycle-count location
                    // has the same location id (l.Location.Id equal to location.ilid). The query
                    // is run again for each location.
                    if (CycleCountLocationCountDataAccess.GetOfflineCycleCountLocations(0, 0, true).Find(l =>
                    {
                        return l.Location.Id == location.ilid;
                    }) != null)
                    {
                        location.AlreadyInCycleCount = true;
                    }

                }

                // The modal push goes through the main thread. addCycleCountOpened stays true
                // until OnAppearing runs after the modal closes.
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    await Navigation.PushModalAsync(new CreateNewCycleCountPage(locations));
                });

            }
        }

        /// <summary>
        /// Fills every display string. Lexicon concept words are put into the ZenStrings format
        /// templates, some of them lower-cased to fit mid-sentence.
        /// </summary>
        private void InitLexicon()
        {
            mTitle = string.Format(ZenStrings.AvailableCycleCounts, Lexicon.GetConcept("CYCLECOUNT", false));
            mCancel = ZenStrings.Cancel;
            mOk = ZenStrings.Ok;
            mYes = ZenStrings.Yes;
            mNo = ZenStrings.No;
            mCycleClaimConfirmMessage = string.Format(ZenStrings.CycleClaimConfirmMessage, Lexicon.GetConcept("CYCLECOUNT").ToLower());

            mAlreadyClaimed = ZenStrings.AlreadyClaimed;
            mAlreadyClaimedMessage = string.Format(ZenStrings.AlreadyClaimedMessage, Lexicon.GetConcept("CYCLECOUNT").ToLower());
            mError = ZenStrings.Error;
            mConnectionError = ZenStrings.ConnectionError;
            mLocationNotFound = ZenStrings.LocationNotFound;
            mSearchLocation = string.Format(ZenStrings.SearchCycleCountLocation, Lexicon.GetConcept("CYCLECOUNT").ToLower(), Lexicon.GetConcept("LOCATION", false).ToLower());
            mFailedToScan = ZenStrings.FailedToScan;
            mCameraOptional = ZenStrings.CameraOptional;
            mPermissionDenied = ZenStrings.PermissionDenied;
            mAddNewCycleCount = string.Format(ZenStrings.AddNewCycleCount, Lexicon.GetConcept("CYCLECOUNT"));
            mNoCycleCountsInProgress = string.Format(ZenStrings.NoCycleCountsInProgress, Lexicon.GetConcept("CYCLECOUNT", false));
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
        }

        /// <summary>
        /// Runs each time the page shows again, such as after a detail page or the create modal. It
        /// clears the tap guards so rows respond again.
        /// </summary>
        protected override void OnAppearing()
        {
            locationClicked = false;
            itemClicked = false;
            _Modified = false;
            // The list reloads only after returning from the create page, so a new count appears.
            // Any reload exception is swallowed and the flag is still reset.
            if (addCycleCountOpened == true)
            {
                try
                {
                    CycleCountList.ReloadDataList();
                }
                catch (Exception)
                {

                    
                }
                addCycleCountOpened = false;
                
            }
            
        }

        /// <summary>
        /// Handles a tap on a cycle count in three ways. If it is claimed by the current user, its
        /// locations are loaded and the popup is shown. If it is unclaimed or has claimer id 0, the
        /// user is asked to claim it. If another user holds it, a user with the claim-management
        /// role is offered a takeover.
        /// </summary>
        private async void ShowLocationDialog(object sender, EventArgs e)
        {
            // Clears the shared search bar. The change raises TextChanged, so the location table
            // goes back to the full list before the new popup opens.
            cycleCountLocationSearchBar.Entry.Text = "";

            // Only the first tap is handled. Later taps only clear the location selection until
            // the guard is reset.
            if (itemClicked == false)
            {
                itemClicked = true;
                CycleCount tempcc = null;
                if(CycleCountList.Table!= null)
                {
                    if (CycleCountList.Table.SelectedItem != null)
                    {
                        tempcc = (CycleCount)CycleCountList.Table.SelectedItem;
                    }
                }
                

                if (tempcc != null)
                {

                    // The claim is the current user's only when Claimed is set and the claimer id
                    // equals the logged-in user id.
                    if (tempcc.Claimed == true && tempcc.Claimer.UserId == App.LoggedInUser.userid)
                    {
                        //if claimed show dialog

                        locationList.CycleCountId = tempcc.CycleCountId;
                        // Both ids are set before loading, so the location list loads the
                        // locations of this count, online or offline.
                        locationList.OfflineCycleCountId = tempcc.OfflineCycleCountId;
                        try
                        {
                            // Any exception from the load or from the loop below is caught, and
                            // the popup is still built and shown.
                            await locationList.LoadDataListAsync();

                            if (locationList != null)
                            {

                                foreach (CycleCountLocation cleloc in locationList._CycleCountLocations)
                                {
                                    searchBarCycleCountLocationsList.Add(cleloc); // for searchbar
                                    CycleCountLocations = LocationDataAccess.GetLocationsForWarehouse(App.LoggedInUser.whid);
                                    try
                                    {
                                        // If fetching the default location throws, the inner catch
                                        // reads the first warehouse location instead.
                                        DefaultLocation = LocationDataAccess.GetDefaultLocation(App.LoggedInUser.whid);
                                        int DefaultLocationId = DefaultLocation.ilid;
                                    }
                                    catch (Exception ex)
                                    {

                                        int DefaultLocationId = CycleCountLocations[0].ilid;
                                    }

                                }
                            }

                        }
                        catch (Exception except)
                        {

                        }


                        // The popup is built on the main thread: a 50-unit search bar, the
                        // location list filling the middle row, and a 50-unit cancel button. The
                        // same shared search bar, list and button are moved into this new grid.
                        MainThread.BeginInvokeOnMainThread(async () =>
                        {
                            Grid content1 = new Grid()
                            {
                                HorizontalOptions = LayoutOptions.Fill,
                                VerticalOptions = LayoutOptions.Fill,
                                RowDefinitions = new RowDefinitionCollection
                        {
                            new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) },
                            new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                            new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) }
                        },
                                RowSpacing = 10
                            };
                            var searchStack = new VerticalStackLayout();
                            content1.Add(cycleCountLocationSearchBar, 0, 0);
                            content1.Add(locationList, 0, 1);
                            CancelBtn.HorizontalOptions = LayoutOptions.Fill;
                            CancelBtn.TextColor = AppColors.ButtonText;
                            content1.Add(CancelBtn, 0, 2);
                            content1.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);

                            popupPage = new PopupElement(content1);
                            popupPage.SetBackgroundFade = false;
                            await Navigation.PushModalAsync(popupPage);
                        });



                    }
                    else
                    {
                        //if not ask to claim

                        if (tempcc.Claimed == false || tempcc.Claimer.UserId == 0)
                        {

                            // An empty title with yes and no buttons. Result is true only when the
                            // user confirms.
                            ZenAlert answer = new ZenAlert("", mCycleClaimConfirmMessage, mYes, mNo);
                            await answer.DisplayZenAlert();


                            if (answer.Result == true)
                            {
                                // Saved requests are processed before the claim call is made.
                                RestRecoveryManager.ProcessSavedRequests();

                                UserMini userResponse = null;
                                try
                                {
                                    // The server claim. Only after it succeeds is the offline copy
                                    // updated to the same claimer.
                                    userResponse = await RestManager.ClaimCycleCountAsync(tempcc.CycleCountId, App.LoggedInUser.userid);


                                    OfflineManager.UpdateCycleCountClaim(tempcc.CycleCountId, App.LoggedInUser.userid, tempcc.OfflineCycleCountId);

                                }
                                catch (OfflineException oex)
                                {
                                    // When offline, the claim is recorded locally only, and that
                                    // local result is used as the response.
                                    userResponse = OfflineManager.UpdateCycleCountClaim(tempcc.CycleCountId, App.LoggedInUser.userid, tempcc.OfflineCycleCountId);
                                }
                                catch (Exception ex)
                                {
                                    // Any other failure is reported and leaves userResponse null,
                                    // which leads to the connection-error alert below.
                                    App.ReportException(ex);
                                }

                                // The claim counts as won only when the returned claimer is the
                                // current user. A null response means the call failed. Another
                                // user in the response means someone else claimed it first, which
                                // gives the already-claimed alert.
                                if (userResponse != null && userResponse.UserId == App.LoggedInUser.userid)
                                {
                                    tempcc.Claimer = userResponse;
                                    // Updates the tapped item in place, so a later tap on the same
                                    // row opens the popup directly.
                                    tempcc.Claimed = true;

                                    locationList.CycleCountId = tempcc.CycleCountId;
                                    locationList.OfflineCycleCountId = tempcc.OfflineCycleCountId;
                                    try
                                    {
                                        await locationList.LoadDataListAsync();

                                        foreach (CycleCountLocation cleloc in locationList._CycleCountLocations)
                                        {
                                            searchBarCycleCountLocationsList.Add(cleloc); // for searchbar
                                            CycleCountLocations = LocationDataAccess.GetLocationsForWarehouse(App.LoggedInUser.whid);
                                            try
                                            {
                                                DefaultLocation = LocationDataAccess.GetDefaultLocation(App.LoggedInUser.whid);

                                                int y = DefaultLocation.ilid;
                                            }
                                            catch (Exception ex)
                                            {

                                                int z = CycleCountLocations[0].ilid;
                                            }

                                        }
                                    }
                                    catch (Exception except)
                                    {

                                    }







                                    //make sure to save this to offline for online users that get claimed.
                                    if (!CycleCountLocationCountDataAccess.IsCycleCountSavedOffline(tempcc.CycleCountId, tempcc.OfflineCycleCountId))
                                    {
                                        // Stores the claimed count offline when it is not stored
                                        // yet, so it stays available without a connection.
                                        CycleCountLocationCountDataAccess.SaveClaimedCycleCountOffline(tempcc);
                                    }


                                    MainThread.BeginInvokeOnMainThread(async () =>
                                    {

                                        Grid content1 = new Grid()
                                        {
                                            HorizontalOptions = LayoutOptions.Fill,
                                            VerticalOptions = LayoutOptions.Fill,
                                            RowDefinitions = new RowDefinitionCollection
                                {
                                    new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) },
                                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                                    new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) }
                                },
                                            RowSpacing = 10
                                        };
                                        var searchStack = new VerticalStackLayout();
                                        content1.Add(cycleCountLocationSearchBar, 0, 0);
                                        content1.Add(locationList, 0, 1);
                                        CancelBtn.HorizontalOptions = LayoutOptions.Fill;
                                        content1.Add(CancelBtn, 0, 2);

                                        popupPage = new PopupElement(content1);
                                        popupPage.SetBackgroundFade = false;
                                        // The load is queued to the main thread from a pool
                                        // thread. The await ends once it is queued, not when the
                                        // load finishes, and the popup is pushed right after.
                                        await Task.Run(() =>
                                        {
                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                locationList.LoadDataList();
                                            });
                                        });
                                        await Navigation.PushModalAsync(popupPage);

                                    });
                                }
                                else if (userResponse == null)
                                {
                                    //unsuccessful claim
                                    await new ZenAlert(mError, mConnectionError, mOk, "").DisplayZenAlert();

                                }
                                else
                                {
                                    await new ZenAlert(mAlreadyClaimed, mAlreadyClaimedMessage, mOk, "").DisplayZenAlert();
                                }

                            }
                            //This selects the default item. So you have to reclick it.
                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                // Runs whether or not the user confirmed, so no location stays
                                // selected in the shared list.
                                locationList.Table.SelectedItem = null;
                            });
                        }
                        else
                        {
                            //ask to takeover cycle count

                            if (UserRoleManager.CheckManageCycleCountClaimRole())
                            {
                                // Names the current claimer so the user knows whose claim will be
                                // removed.
                                string question = string.Format("This {0} is already claimed by {1}. Do you want to remove their claim and claim it for yourself?", Lexicon.GetConcept("CYCLECOUNT", true).ToLower(), tempcc.Claimer.UserName);

                                // "Claim" is the confirm button. Result is true only when it is
                                // chosen.
                                ZenAlert answer = new ZenAlert(mAlreadyClaimed, question, "Claim", mCancel);
                                await answer.DisplayZenAlert();


                                if (answer.Result == true)
                                {


                                    // Here the saved requests are processed on a pool thread and
                                    // awaited before the unclaim starts.
                                    await Task.Run(RestRecoveryManager.ProcessSavedRequests);

                                    //claim cycle count
                                    Task<UserMini> unclaimAction = RestManager.UnClaimCycleCountAsync(tempcc.CycleCountId);
                                    // Wrapped in a Func so the claim request starts only after the
                                    // unclaim above has completed. The unclaim task starts as soon
                                    // as it is created.
                                    Func<Task<UserMini>> claimAction = () => RestManager.ClaimCycleCountAsync(tempcc.CycleCountId, App.LoggedInUser.userid); // after the unclaim

                                    UserMini userResponse = null;
                                    try
                                    {
                                        // An unclaim failure throws here and skips the claim
                                        // entirely, falling into the catch blocks.
                                        await unclaimAction;
                                        userResponse = await claimAction();

                                        OfflineManager.UpdateCycleCountClaim(tempcc.CycleCountId, App.LoggedInUser.userid, tempcc.OfflineCycleCountId);
                                    }
                                    catch (OfflineException oex)
                                    {
                                        // When offline, the takeover is recorded only in the local
                                        // store, and its result stands in for the server response.
                                        userResponse = OfflineManager.UpdateCycleCountClaim(tempcc.CycleCountId, App.LoggedInUser.userid, tempcc.OfflineCycleCountId);
                                    }
                                    catch (Exception ex)
                                    {
                                        await App.ReportException(ex);
                                    }

                                    // Same check as the plain claim. If it fails, this path ends
                                    // without opening the popup.
                                    if (userResponse != null && userResponse.UserId == App.LoggedInUser.userid)
                                    {
                                        tempcc.Claimer = userResponse;
                                        tempcc.Claimed = true;

                                        locationList.CycleCountId = tempcc.CycleCountId;
                                        locationList.OfflineCycleCountId = tempcc.OfflineCycleCountId;
                                        try
                                        {
                                            await locationList.LoadDataListAsync();
                                            foreach (CycleCountLocation cleloc in locationList._CycleCountLocations)
                                            {
                                                searchBarCycleCountLocationsList.Add(cleloc);
                                                CycleCountLocations = LocationDataAccess.GetLocationsForWarehouse(App.LoggedInUser.whid);

                                                try
                                                {
                                                    DefaultLocation = LocationDataAccess.GetDefaultLocation(App.LoggedInUser.whid);
                                                    int y = DefaultLocation.ilid;
                                                }
                                                catch (Exception ex)
                                                {
                                                    int z = CycleCountLocations[0].ilid;
                                                }
                                            }
                                        }
                                        catch (Exception except)
                                        {
                                        }

                                        //make sure to save this to offline for online users that get claimed.
                                        if (!CycleCountLocationCountDataAccess.IsCycleCountSavedOffline(tempcc.CycleCountId, tempcc.OfflineCycleCountId))
                                        {
                                            CycleCountLocationCountDataAccess.SaveClaimedCycleCountOffline(tempcc);
                                        }

                                        MainThread.BeginInvokeOnMainThread(async () =>
                                        {
                                            Grid content1 = new Grid()
                                            {
                                                HorizontalOptions = LayoutOptions.Fill,
                                                VerticalOptions = LayoutOptions.Fill,
                                                RowDefinitions = new RowDefinitionCollection
                                                {
                                                    new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) },
                                                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                                                    new RowDefinition { Height = new GridLength(50, GridUnitType.Absolute) }
                                                },
                                                RowSpacing = 10
                                            };
                                            var searchStack = new VerticalStackLayout();
                                            content1.Add(cycleCountLocationSearchBar, 0, 0);
                                            content1.Add(locationList, 0, 1);
                                            CancelBtn.HorizontalOptions = LayoutOptions.Fill;
                                            content1.Add(CancelBtn, 0, 2);

                                            popupPage = new PopupElement(content1);
                                            popupPage.SetBackgroundFade = false;


                                            // Already on the main thread, so the location reload
                                            // is awaited before the modal is pushed.
                                            await MainThread.InvokeOnMainThreadAsync(locationList.LoadDataList);

                                            await Navigation.PushModalAsync(popupPage);
                                        });
                                    }
                                }
                            }
                            else
                            {
                                // Users without the claim-management role only see the
                                // already-claimed alert.
                                await new ZenAlert(mAlreadyClaimed, mAlreadyClaimedMessage, mOk, "").DisplayZenAlert();
                            }
                        }
                    }
                }
            }
            else
            {
                locationList.Table.SelectedItem = null;
            }
        }

        /// <summary>
        /// function to search for cycle count locations using search bar and allow user to enter in LOC+ for a specific location to be automatically displayed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private async void SearchCycleCountLocations(object sender, EventArgs args)
        {
            // Called by TextChanged and by SearchBar_Unfocused. Empty text shows every location.
            // Text starting with "LOC+" matches location ids. Other text matches location names
            // without regard to case. While the field has focus the table is only filtered, and
            // once it loses focus an exact match opens that location's detail page.
            ZenSearchEntry bar = (ZenSearchEntry)sender;

            //when text is empty, show entire cycle count list
            if (String.IsNullOrWhiteSpace(bar.Text) || bar.Text == string.Empty)
            {
                // Empty or whitespace text restores the full location list of the current count.
                locationList.Table.ItemsSource = locationList._CycleCountLocations;
            }
            //add check for qr code prefix1
            else if (bar.Text.StartsWith("LOC+") && !bar.IsFocused)
            {
                // Strips the four-character prefix, so "LOC+123" gives "123".
                string searchString = bar.Text.Substring(4, bar.Text.Length - 4);

                try
                {
                    // Matches ids that contain the digits. With ids 12, 123 and 5123, the search
                    // "123" keeps 123 and 5123.
                    List<CycleCountLocation> filteredCCLocationList = locationList._CycleCountLocations.FindAll(loc => loc.Location.Id.ToString().Contains(searchString));

                    if (filteredCCLocationList != null)
                    {
                        try
                        {
                            // Only an exact id match opens a location directly. In that example,
                            // "123" matches id 123 and opens its detail page.
                            CycleCountLocation matchCCLocation = locationList._CycleCountLocations.Find(loc => loc.Location.Id.ToString().Equals(searchString));
                            if (matchCCLocation != null)
                            {
                                // The popup is closed before the push, so the detail page is not
                                // left under the modal.
                                popupPage.ClosePopupElement();
                                await Navigation.PushAsync(new CycleCountDetailPage(matchCCLocation));
                            }
                            else
                            {
                                // With no exact match, the partial matches are shown, possibly
                                // none.
                                locationList.Table.ItemsSource = filteredCCLocationList;
                            }
                        }
                        catch (Exception ex)
                        {
                            _Modified = false;
                            ShowLocationNotFoundAlert(bar);
                        }
                    }
                    else
                    {
                        ShowLocationNotFoundAlert(bar);
                    }
                }
                catch (Exception e)
                {
                    // Errors from an unfocused lookup clear the bar, restore the full list and
                    // alert the user. While the user is still typing nothing happens.
                    if (!bar.IsFocused)
                    {
                        _Modified = false;
                        cycleCountLocationSearchBar.Entry.Text = string.Empty;
                        locationList.Table.ItemsSource = locationList._CycleCountLocations;
                        ShowLocationNotFoundAlert(bar);
                    }
                }
            }
            else if (bar.Text.StartsWith("LOC+") && bar.IsFocused)
            {
                // While the user is typing, the id part is used only to filter.
                string searchString = bar.Text.Substring(4, bar.Text.Length - 4);
                if (searchString.Length > 0)
                {
                    List<CycleCountLocation> filteredCCLocationList = locationList._CycleCountLocations.FindAll(loc => loc.Location.Id.ToString().Contains(searchString));
                    locationList.Table.ItemsSource = filteredCCLocationList;
                }
                else
                {
                    // "LOC+" on its own shows an empty table until digits follow.
                    locationList.Table.ItemsSource = null;
                }


            }

            else if (bar.IsFocused)
            {
                // Focused name search compares lower-cased text, so "a1" matches "Aisle A1-02".
                List<CycleCountLocation> filteredCCLocationList = locationList._CycleCountLocations.FindAll(loc => loc.Location.Name.ToLower().Contains(bar.Text.ToLower()));
                locationList.Table.ItemsSource = filteredCCLocationList;
            }
            else
            {
                //otherwise when user selects a search bar item(text is not empty)
                List<CycleCountLocation> filteredCCLocationList = locationList._CycleCountLocations.FindAll(loc => loc.Location.Name.ToLower().Contains(bar.Text.ToLower()));

                if (filteredCCLocationList != null)
                {
                    // When focus leaves the field, a name equal to the text, ignoring case, opens
                    // that location's detail page.
                    CycleCountLocation matchCCLocation = locationList._CycleCountLocations.Find(loc => loc.Location.Name.ToLower().Equals(bar.Text.ToLower()));
                    if (matchCCLocation != null)
                    {
                        popupPage.ClosePopupElement();
                        await Navigation.PushAsync(new CycleCountDetailPage(matchCCLocation));
                    }
                    else
                    {
                        // No exact name match: the partial name matches are shown instead.
                        locationList.Table.ItemsSource = filteredCCLocationList;
                    }
                }
                else
                {
                    ShowLocationNotFoundAlert(bar);

                }

            }

        }

        /// <summary>
        /// Repeats the search when the field loses focus, so the navigation branches for an exact
        /// id or name can run.
        /// </summary>
        public void SearchBar_Unfocused(object sender, EventArgs args)
        {
            _Modified = false;
            ZenSearchEntry bar = (ZenSearchEntry)sender;

            SearchCycleCountLocations(bar, args);
        }

        /// <summary>
        /// Gives feedback for a failed location lookup, then resets the search.
        /// </summary>
        private async void ShowLocationNotFoundAlert(ZenSearchEntry bar)
        {
            try
            {
                // Any exception from Vibrate is ignored, so the alert is still shown.
                Vibration.Vibrate();
            }
            catch (Exception ex)
            {

            }

            ZenAlert answer = new ZenAlert("", mLocationNotFound, mOk, "");
            await answer.DisplayZenAlert();

            // Clearing the text raises TextChanged, which also restores the full list. The list is
            // then set again directly.
            bar.Text = string.Empty;
            locationList.Table.ItemsSource = locationList._CycleCountLocations;
        }

        /// <summary>
        /// Marshals onto the main thread because it can be called from message handlers. It clears
        /// the location selection, empties the location table and dismisses the popup layout.
        /// </summary>
        private void CloseLocationDialog()
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                locationList.ClearValue(ListView.SelectedItemProperty);
                locationList.Table.ItemsSource = null;
                Popup.DismissPopup();

            });
        }

    }
}
