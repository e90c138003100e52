/*
 * Shows the locations of one cycle count in a themed list under a one-column header.
 * LoadDataListAsync fetches the locations from the server, drops those already recorded as counted
 * on the device, numbers the rest for row colouring, stores them locally if they are not stored
 * yet, and binds them on the main thread. When the fetch raises OfflineException, the list is
 * rebuilt from local storage instead. The refresh indicator is ended after either path.
 */
using Core.Data;
using Core.Lang;
using Core.Rest;
using Core.TelriLia;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Core.Elements
{
    public class CycleLocationListLoadable : DataListLoadable<CycleCountLocation>
    {
        public int CycleCountId { get; set; }
        public int OfflineCycleCountId {  get; set; }
        /// <summary>
        /// Holds the list currently bound to the table; each load replaces it, and both the online
        /// and offline paths write it.
        /// </summary>
        public List<CycleCountLocation> _CycleCountLocations;

        public CycleLocationListLoadable() : base(ListViewCachingStrategy.RecycleElement)
        {
            // A single star column, so the header label spans the full width.
            _Header.ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
            };

            DataListCellLabel label = new DataListCellLabel();
            label.SetAppThemeColor(Label.TextColorProperty, AppColors.ListHeaderText, AppColors.ListHeaderTextDark);
            label.SetAppThemeColor(VisualElement.BackgroundColorProperty, AppColors.ListHeaderBackground, AppColors.ListHeaderBackgroundDark);
            // The SelectLocation format string is filled with the lexicon's current word for
            // "LOCATION".
            label.Text = string.Format(ZenStrings.SelectLocation, Lexicon.GetConcept("LOCATION"));

            ContentView labelWrapper = new ContentView();
            labelWrapper.SetAppThemeColor(VisualElement.BackgroundColorProperty, AppColors.ListHeaderBackground, AppColors.ListHeaderBackgroundDark);
            labelWrapper.Content = label;
            // The 10-unit left padding indents the header text from the list edge.
            labelWrapper.Padding = new Thickness(10, 0, 0, 0);

            _Header.Add(labelWrapper, 0, 0);

            _Table.ItemTemplate = new DataTemplate(typeof(CycleCountLocationListCell));
            _Table.SetAppThemeColor(ListView.SeparatorColorProperty, AppColors.PageBackgroundDark, AppColors.ListSeperatorDark);
            this.SetAppThemeColor(VisualElement.BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);
        }

        public override async Task LoadDataListAsync()
        {
            // When both ids are zero or negative nothing is loaded, and the table keeps whatever
            // it already shows.
            if (CycleCountId > 0 || OfflineCycleCountId > 0)
            {
                // The request uses CycleCountId only; OfflineCycleCountId matters only on the
                // offline path. The task is kept in the base class's _AsyncAction field.
                _AsyncAction = RestManager.GetCycleCountLocationsByIdAsync(CycleCountId);
                try
                {
                    _CycleCountLocations = await _AsyncAction;

                    HashSet<int> completedLocations = CycleCountLocationCountDataAccess.GetCycleCountLocationsById(CycleCountId);
                    // Removes locations already counted on the device, for example fetched ids 4,
                    // 7 and 9 with completed set {7} leave 4 and 9.
                    _CycleCountLocations.RemoveAll(location => completedLocations.Contains(location.CycleCountLocationId));

                    // Colour indexes are assigned after the removal so they run 0..n-1 without
                    // gaps: in the example above, 4 gets 0 and 9 gets 1.
                    for(int i = 0; i < _CycleCountLocations.Count; i++)
                    {
                        _CycleCountLocations[i].ColorIndex = i;
                    }

                    //If we haven't downloaded these locrations already, download them and save them to the DB
                    //This is so operators can pull an offline cycle count while they're connected
                    if (!CycleCountLocationCountDataAccess.AreCycleCountLocationsSavedOffline(CycleCountId, 0))
                    {
                        // Only locations that survived the removal are saved.
                        foreach (CycleCountLocation loc in _CycleCountLocations)
                        {
                            CycleCountLocationCountDataAccess.SaveClaimedCycleCountLocation(loc);
                        }
                    }

                    // ItemsSource is set through the main thread because the await may resume on
                    // another thread.
                    MainThread.BeginInvokeOnMainThread(() => {
                        _Table.ItemsSource = _CycleCountLocations;
                    });
                }
                catch (OfflineException)
                {
                    // On OfflineException the list comes from local storage, and the rows are
                    // renumbered the same way as on the online path.
                    PopulateWithOfflineCycleCountLocations();

                    for (int i = 0; i < _CycleCountLocations.Count; i++)
                    {
                        _CycleCountLocations[i].ColorIndex = i;
                    }

                    MainThread.BeginInvokeOnMainThread(() => {
                        _Table.ItemsSource = _CycleCountLocations;
                    });
                }
                catch (Exception ex) 
                {
                }

                // EndRefresh runs after success, after the offline path, and after any other
                // exception.
                MainThread.BeginInvokeOnMainThread(() => {
                    _Table.EndRefresh();
                });
            }
        }

        /// <summary>
        /// Builds _CycleCountLocations from the local rows and skips duplicates. An already-added
        /// entry with a non-zero CycleCountLocationId is matched on that id; one with id 0 is
        /// matched on OfflineCycleCountLocationId. For example, two rows with id 5 keep only the
        /// first, and two rows with id 0 and offline id 3 keep only the first.
        /// </summary>
        public void PopulateWithOfflineCycleCountLocations()
        {
            _CycleCountLocations = new List<CycleCountLocation>();
            List<CycleCountLocation> locations = CycleCountLocationCountDataAccess.GetOfflineCycleCountLocations(CycleCountId, OfflineCycleCountId, false, false);
            foreach(CycleCountLocation location in locations)
            {
                bool bAlreadyAdded = false;

                foreach (CycleCountLocation loc in _CycleCountLocations)
                {
                    if (loc.CycleCountLocationId != 0 && loc.CycleCountLocationId == location.CycleCountLocationId)
                    {
                        bAlreadyAdded = true;
                        break;
                    }
                    else if (loc.CycleCountLocationId == 0 && loc.OfflineCycleCountLocationId == location.OfflineCycleCountLocationId)
                    {
                        bAlreadyAdded = true;
                        break;
                    }
                }

                if (!bAlreadyAdded)
                {
                    _CycleCountLocations.Add(location);
                }
            }
        }
    }
}
