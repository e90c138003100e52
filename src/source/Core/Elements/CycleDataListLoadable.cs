/*
 * Shows the cycle counts in a list with a three-column header, and keeps that list in step with
 * the offline store. LoadDataListAsync fetches counts from the server, falls back to the offline
 * store when offline, and saves them offline. It then filters, decorates and binds them to _Table,
 * and announces completion with a SetCycleCountContent message. _CycleCounts is the full list
 * shared by every method. The search methods swap _Table's source to a filtered copy and back, and
 * renumber ColorIndex each time. The two offline methods reconcile stored cycle counts against
 * _CycleCounts, so they act on whatever the last load left there.
 */
using Core.Data;
using Core.Lang;
using Core.Rest;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Core.Elements
{
    public class CycleDataListLoadable : DataListLoadable<CycleCount>
    {
        /// <summary>
        /// Full unfiltered list from the last load or merge; null until one of them runs.
        /// </summary>
        private List<CycleCount> _CycleCounts;
        private string _PreviousSearch;
        /// <summary>
        /// True while _Table shows a filtered list, so ClearSearch knows it has a list to restore.
        /// </summary>
        private bool _Modified;

        public CycleDataListLoadable() : base(ListViewCachingStrategy.RecycleElement, true)
        {
            // The 1:2:3 star ratio gives number, start date and location one sixth, one third and
            // half of the width.
            this._Header.ColumnDefinitions = new ColumnDefinitionCollection()
            {
                new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) },
                new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Star) },
                new ColumnDefinition() { Width = new GridLength(3, GridUnitType.Star) },
            };
            _Header.HeightRequest = 50;

            DataListCellLabel headerOne = new DataListCellLabel();
            headerOne.SetAppThemeColor(Label.TextColorProperty, AppColors.ListHeaderText, AppColors.ListHeaderTextDark);
            headerOne.SetAppThemeColor(BackgroundColorProperty, AppColors.ListHeaderBackground, AppColors.ListHeaderBackgroundDark);

            DataListCellLabel headerTwo = new DataListCellLabel();
            headerTwo.SetAppThemeColor(Label.TextColorProperty, AppColors.ListHeaderText, AppColors.ListHeaderTextDark);
            headerTwo.SetAppThemeColor(BackgroundColorProperty, AppColors.ListHeaderBackground, AppColors.ListHeaderBackgroundDark);

            DataListCellLabel headerThree = new DataListCellLabel();
            headerThree.SetAppThemeColor(Label.TextColorProperty, AppColors.ListHeaderText, AppColors.ListHeaderTextDark);
            headerThree.SetAppThemeColor(BackgroundColorProperty, AppColors.ListHeaderBackground, AppColors.ListHeaderBackgroundDark);

            headerOne.Text = Lexicon.GetField("CYCLECOUNT", "CCFNUMBER", true);
            headerTwo.Text = Lexicon.GetField("CYCLECOUNT", "CCFDATESTARTED");
            headerThree.Text = Lexicon.GetConcept("LOCATION", false);

            // Only the first header label is wrapped, so it can take a 10-unit left inset that a
            // bare label would not get.
            ContentView cvOne = new ContentView();
            cvOne.SetAppThemeColor(BackgroundColorProperty, AppColors.ListHeaderBackground, AppColors.ListHeaderBackgroundDark);
            cvOne.Content = headerOne;
            cvOne.Padding = new Thickness(10,0,0,0);
            _Header.Add(cvOne, 0, 0);
            _Header.Add(headerTwo, 1, 0);
            _Header.Add(headerThree, 2, 0);

            // CycleCountPage sends these messages on orientation changes; the start-date column is
            // shown in landscape.
            MessagingCenter.Subscribe<CycleCountPage>(this, "CycleListLandscape", (sender) =>
            {
                headerTwo.IsVisible = true;
                _Header.ColumnDefinitions[1].Width = new GridLength(2, GridUnitType.Star);
            });
            // A zero star width collapses the date column entirely, so number and location split
            // the width 1:3.
            MessagingCenter.Subscribe<CycleCountPage>(this, "CycleListPortrait", (sender) =>
            {
                headerTwo.IsVisible = false;
                _Header.ColumnDefinitions[1].Width = new GridLength(0, GridUnitType.Star);
                _Header.HeightRequest = 20;
            });


            _Table.ItemTemplate = new DataTemplate(typeof(CycleCountDataListCell));

            _Table.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.ListCellBackgroundEvenDark);
            this.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);

            // Row 0 is the 50-unit header; row 1 takes the default height for the table.
            RowDefinitions = new RowDefinitionCollection { new RowDefinition(), new RowDefinition() };
            RowDefinitions[0].Height = 50;

        }

        /// <summary>
        /// The whole body is queued onto the main thread, so the returned Task completes before
        /// loading ends; callers learn of completion through the SetCycleCountContent message.
        /// </summary>
        public async override Task LoadDataListAsync()
        {
            MainThread.BeginInvokeOnMainThread(async () => {
                this._Table.BeginRefresh();
                // Clearing the source and binding an empty list blanks the table while the fetch
                // runs.
                _Table.ItemsSource = null;
                _Table.ItemsSource = new List<CycleCount>();

                try
                {
                    if (this._CycleCounts != null)
                    {
                        this._CycleCounts.Clear();
                    }

                    _AsyncAction = RestManager.GetCycleCountsAsync(false,false);
                    try
                    {
                        this._CycleCounts = await _AsyncAction;
                    }
                    catch (OfflineException)
                    {
                        // With no connection, the offline store supplies the list instead of the
                        // server.
                        this._CycleCounts = OfflineManager.GetCycleCounts();
                    }
                    catch (Exception ex)
                    {
                        // Any other failure leaves an empty list, so the filters below still have
                        // a list to work on.
                        this._CycleCounts = new List<CycleCount>();
                        await Application.Current.MainPage.DisplayAlert(string.Empty, ex.Message, "OK");
                    }
                    try
                    {
                        // ConfigureAwait(false) lets the rest run off the main thread, which is
                        // why the later UI updates are queued back through
                        // BeginInvokeOnMainThread. A failed save is ignored so the fetched list is
                        // still shown.
                        await OfflineManager.SaveCycleCountsOffline().ConfigureAwait(false);
                    }
                    catch (Exception)
                    {
                    }

                    //don't show claimed cycle counts claimed by other users
                    if (!UserRoleManager.CheckManageCycleCountClaimRole())
                    {
                       // This keeps counts claimed by the current user and those with
                       // Claimer.UserId 0, which this code treats as unclaimed.
                       _CycleCounts.RemoveAll(cyclecount => { return cyclecount.Claimer.UserId != App.LoggedInUser.userid && cyclecount.Claimer.UserId != 0; });
                    }
                    //don't show cycle counts that are completed
                    _CycleCounts.RemoveAll(cyclecount => { return cyclecount.LocationCount <= cyclecount.CompletedLocationCount; });

                    // This joins each count's location names with ", ", e.g. A, B and C give "A,
                    // B, C". The list is read from the offline store, so it depends on the save
                    // above.
                    _CycleCounts.ForEach(cyclecount => {
                        cyclecount.LocationListString = "";
                        List<CycleCountLocation> locationList = OfflineManager.GetCycleCountLocationsById(cyclecount.CycleCountId, cyclecount.OfflineCycleCountId);
                        int count = 0;
                        foreach (var cyclecountLocation in locationList)
                        {
                            if (count == 0)
                            {
                                cyclecount.LocationListString += cyclecountLocation.Location.Name;
                            }
                            else
                            {
                                cyclecount.LocationListString = cyclecount.LocationListString + ", " + cyclecountLocation.Location.Name;

                            }

                            count++;
                        }
                    });


                    // ColorIndex is each item's position, 0 to n-1, assigned after filtering so
                    // positions have no gaps.
                    for (int i = 0; i < this._CycleCounts.Count(); i++)
                    {
                        _CycleCounts[i].ColorIndex = i;
                    }
                    MainThread.BeginInvokeOnMainThread(() => {
                        _Table.ItemsSource = this._CycleCounts;
                    });
                    
                }
                catch (Exception)
                {
                }

                MainThread.BeginInvokeOnMainThread(() => {
                    _Table.EndRefresh();
                });
                
                MessagingCenter.Send<CycleDataListLoadable>(this, "SetCycleCountContent");
            });
        }

        /// <summary>
        /// Deletes stored claimed cycle counts that have no match in _CycleCounts. With a null list
        /// nothing matches, so every stored one is deleted.
        /// </summary>
        public void RefreshWithOfflineCycleCounts()
        {
            if (_CycleCounts == null)
            {
                this._CycleCounts = new List<CycleCount>();
            }
            List<CycleCount> OfflineCycleCounts = CycleCountLocationCountDataAccess.GetOfflineCycleCounts(false);
            foreach (CycleCount cyclecount in OfflineCycleCounts)
            {
                bool exists = false;
                int count = 0;
                foreach (CycleCount inMemoryCycleCount in this._CycleCounts)
                {
                    // This matches by server id when the in-memory count has one. A count with
                    // CycleCountId 0 exists only offline and is matched by OfflineCycleCountId.
                    // For example, in-memory (0, 7) matches stored (0, 7) but not (0, 8).
                    if ((inMemoryCycleCount.CycleCountId != 0 && inMemoryCycleCount.CycleCountId == cyclecount.CycleCountId) ||
                        (inMemoryCycleCount.CycleCountId == 0 && inMemoryCycleCount.OfflineCycleCountId == cyclecount.OfflineCycleCountId))
                    {
                        exists = true;
                        
                    }
                    count++;
                }

                if(exists == false)
                {
                    CycleCountLocationCountDataAccess.DeleteClaimedCycleCountOfflineById(cyclecount.CycleCountId, cyclecount.OfflineCycleCountId);
                    
                }
            }
        }

        /// <summary>
        /// Merges stored cycle counts into _CycleCounts. A count with the same non-zero
        /// CycleCountId takes its claimer and Claimed flag from the store, and an unmatched one is
        /// appended. _Table is not rebound here.
        /// </summary>
        public void PopulateWithOfflineCycleCounts()
        {
            if (_CycleCounts == null)
            {
                this._CycleCounts = new List<CycleCount>();
            }
            List<CycleCount> OfflineCycleCounts = CycleCountLocationCountDataAccess.GetOfflineCycleCounts(false);
            foreach (CycleCount cyclecount in OfflineCycleCounts)
            {
                bool exists = false;
                int count = 0;
                foreach (CycleCount inMemoryCycleCount in this._CycleCounts)
                {
                    if (inMemoryCycleCount.CycleCountId != 0 && inMemoryCycleCount.CycleCountId == cyclecount.CycleCountId)
                    {
                        _CycleCounts[count].Claimer.UserId = cyclecount.Claimer.UserId;
                        _CycleCounts[count].Claimer.UserName = cyclecount.Claimer.UserName;
                        _CycleCounts[count].Claimed = cyclecount.Claimed;

                        exists = true;
                    }
                    count++;
                }

                if (exists == false)
                {
                    this._CycleCounts.Add(cyclecount);
                }
            }

        }

        public void SearchCycleCounts(string searchTerm)
        {
            // An empty term or a repeat of the last term does nothing, so an empty term does not
            // restore the full list; ClearSearch does that.
            if (searchTerm != "" && searchTerm != _PreviousSearch)
            {
                _PreviousSearch = searchTerm;
                if (this._CycleCounts != null)
                {
                    List<CycleCount> filteredCycleCounts = this._CycleCounts.FindAll(orders => {
                        // This is a substring match on the id's digits, so "12" matches ids 12,
                        // 112 and 1203.
                        return orders.CycleCountId.ToString().Contains(searchTerm);
                    });
                    // A filter that keeps every item is treated as no filter, and the full list is
                    // restored instead.
                    if (filteredCycleCounts.Count != _CycleCounts.Count)
                    {
                        for (int i = 0; i < filteredCycleCounts.Count; i++)
                        {
                            // ColorIndex is set on the shared objects, so the full list's
                            // numbering is stale until ClearSearch renumbers it.
                            filteredCycleCounts[i].ColorIndex = i;
                        }
                        _Table.ItemsSource = filteredCycleCounts;
                        this._Modified = true;
                    }
                    else
                    {
                        ClearSearch();
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing unless a filtered list is showing.
        /// </summary>
        public void ClearSearch()
        {
            if (this._Modified)
            {
                if (this._CycleCounts != null)
                {
                    for (int i = 0; i < this._CycleCounts.Count(); i++)
                    {
                        _CycleCounts[i].ColorIndex = i;
                    }
                }
                _Table.ItemsSource = _CycleCounts;
                _Modified = false;
                // Resetting the stored term lets the same search run again after clearing.
                _PreviousSearch = "";
            }
        }
    }
}
