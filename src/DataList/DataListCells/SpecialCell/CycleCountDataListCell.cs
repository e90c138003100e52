/*
 * Renders one cycle count as a three-column list row (id, start date, location names) and shows or
 * hides the date column in step with the page's landscape and portrait messages. OnAppearing
 * places the views into the grid, applies theme colors and records the bound count's id, which
 * LoadItemDataListAsync later reads. That method awaits the location task held in _AsyncAction,
 * removes locations whose ids appear in the completed set for that id, and writes the rest as a
 * comma list into the third column. If anything in that load fails, stored offline locations are
 * merged into the list and shown instead.
 */
using CommunityToolkit.Maui.Views;
using Core.Data;
using Core.Rest;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Core.Elements
{
    public class CycleCountDataListCell : ViewCell
    {
        /// <summary>
        /// Must be assigned before LoadItemDataListAsync runs; if awaiting it fails, the offline
        /// path is taken.
        /// </summary>
        protected Task<List<CycleCountLocation>> _AsyncAction;
        /// <summary>
        /// Locations shown in the third column: replaced by the server result on success, extended
        /// with offline entries on failure, and null until one of these happens.
        /// </summary>
        private List<CycleCountLocation> _CycleCountLocations;
        /// <summary>
        /// Set in OnAppearing and used both for the completed-location lookup and for the offline
        /// query.
        /// </summary>
        private int _CycleCountId;

        public DataListCellLabel colOne;
        public DataListCellLabel colTwo;
        public DataListCellLabel colThree;
        public ContentView cv;

        private Grid grid;

        public CycleCountDataListCell()
        {
            // Star widths 1:2:3 split the row, so a 600-wide row gives the columns 100, 200 and
            // 300.
            grid = new DataListCellGrid();
            grid.ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) },
            };

            colOne = new DataListCellLabel();
            colTwo = new DataListCellLabel();
            colThree = new DataListCellLabel();
            // A long location list is cut to one line ending in an ellipsis instead of wrapping.
            colThree.LineBreakMode = LineBreakMode.TailTruncation;
            colThree.MaxLines = 1;

            // cv pads colOne 10 on the left and -2 on the right inside the first column.
            cv = new ContentView();
            cv.Content = colOne;
            cv.Padding = new Thickness(10, 0, -2, 0);

            // Zero spacing lets the column backgrounds meet without gaps.
            grid.ColumnSpacing = 0;
            grid.RowSpacing = 0;


            // Bindings resolve against the row's BindingContext; the date shows as
            // month/day/four-digit year.
            colOne.SetBinding(Label.TextProperty, "CycleCountId");
            colTwo.SetBinding(Label.TextProperty, "DateStarted", stringFormat: "{0:MM/dd/yyyy}");
            // This binding supplies the initial text; LoadItemDataListAsync later overwrites Text
            // directly.
            colThree.SetBinding(Label.TextProperty, "LocationListString");


            grid.SetAppThemeColor(Grid.BackgroundColorProperty, AppColors.ListCellBackgroundEven, AppColors.ListCellBackgroundEvenDark);

            View = grid;

            // Landscape restores the date column at 2 star; portrait hides it and sets its width
            // to 0, so id and locations split the row 1:3. Each cell subscribes once, at
            // construction.
            MessagingCenter.Subscribe<CycleCountPage>(this, "CycleListLandscape", (sender) => {

                colTwo.IsVisible = true;
                grid.ColumnDefinitions[1].Width = new GridLength(2, GridUnitType.Star);

            });
            MessagingCenter.Subscribe<CycleCountPage>(this, "CycleListPortrait", (sender) => {

                colTwo.IsVisible = false;
                grid.ColumnDefinitions[1].Width = new GridLength(0, GridUnitType.Star);

            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The cast expects a CycleCount; any other non-null BindingContext throws
            // InvalidCastException here.
            var cc = (CycleCount)BindingContext;

            MainThread.BeginInvokeOnMainThread(() =>
            {
                Color color = (cc != null && cc.ColorIndex % 2 == 1)
                    ? AppColors.ListCellBackgroundOdd
                    : AppColors.ListCellBackgroundEven;

                if (App.Settings.enabledarkmode == 1)
                {
                    color = (cc != null && cc.ColorIndex % 2 == 1)
                        ? AppColors.ListCellBackgroundEvenDark
                        : AppColors.ListCellBackgroundEvenDark;
                }
                // Each view gets theme-tracking colors: even-row background with black text in
                // light theme, dark variants in dark theme, written inside the main-thread
                // callback because they are UI properties.
                colOne.SetAppThemeColor(ContentView.BackgroundColorProperty, AppColors.ListCellBackgroundEven, AppColors.ListCellBackgroundEvenDark);
                colOne.SetAppThemeColor(Label.TextColorProperty, Colors.Black, AppColors.ListHeaderTextDark);

                colTwo.SetAppThemeColor(Grid.BackgroundColorProperty, AppColors.ListCellBackgroundEven, AppColors.ListCellBackgroundEvenDark);
                colTwo.SetAppThemeColor(Label.TextColorProperty, Colors.Black, AppColors.ListHeaderTextDark);

                colThree.SetAppThemeColor(Grid.BackgroundColorProperty, AppColors.ListCellBackgroundEven, AppColors.ListCellBackgroundEvenDark);
                colThree.SetAppThemeColor(Label.TextColorProperty, Colors.Black, AppColors.ListHeaderTextDark);


                cv.SetAppThemeColor(Grid.BackgroundColorProperty, AppColors.ListCellBackgroundEven, AppColors.ListCellBackgroundEvenDark);
            });


            // Clearing first means a cell that appears again re-adds the same three views instead
            // of appending duplicates; Add takes the column, then the row.
            grid.Children.Clear();
            grid.Add(cv, 0, 0);
            grid.Add(colTwo, 1, 0);
            grid.Add(colThree, 2, 0);

            // Must be set before LoadItemDataListAsync runs, since both of its paths read this id.
            this._CycleCountId = cc.CycleCountId;
        }

        public async Task LoadItemDataListAsync()
        {
            try
            {
                _CycleCountLocations = await _AsyncAction;
                // Ids in this set are removed from the fetched list: ids 1, 2, 3 with {2} in the
                // set leave 1 and 3.
                HashSet<int> completedLocations = CycleCountLocationCountDataAccess.GetCycleCountLocationsById(_CycleCountId);
                _CycleCountLocations.RemoveAll(location => completedLocations.Contains(location.CycleCountLocationId));
                // Text is rebuilt on the main thread because the await may resume on another
                // thread; the separator is added only once Text is non-empty, so names A, B, C
                // become "A, B, C" and an empty list leaves the column empty.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    this.colThree.Text = "";

                    foreach (CycleCountLocation location in _CycleCountLocations)
                    {
                        if (this.colThree.Text != "")
                        {
                            this.colThree.Text += ", ";
                        }
                        this.colThree.Text += location.Location.Name;
                    }
                });
            }
            catch (Exception)
            {
                // Any failure in the await, the lookup or the removal lands here; if the await
                // itself failed, _CycleCountLocations still holds its previous value or null, and
                // the merge below handles both.
                PopulateWithOfflineCycleCountLocations();

                // Same rendering as the success path, now over the merged list.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    this.colThree.Text = "";

                    foreach (CycleCountLocation location in _CycleCountLocations)
                    {
                        if (this.colThree.Text != "")
                        {
                            this.colThree.Text += ", ";
                        }
                        this.colThree.Text += location.Location.Name;
                    }
                });
            }
        }
        /// <summary>
        /// Appends offline locations not already in the list, matching by CycleCountLocationId; a
        /// null list is first replaced by an empty one.
        /// </summary>
        public void PopulateWithOfflineCycleCountLocations()
        {
            if (this._CycleCountLocations == null)
            {
                this._CycleCountLocations = new List<CycleCountLocation>();
            }
            List<CycleCountLocation> offlineCycleCountLocations = CycleCountLocationCountDataAccess.GetOfflineCycleCountLocations(this._CycleCountId, 0, false, false);
            foreach (CycleCountLocation offlineCycleCountLocation in offlineCycleCountLocations)
            {
                bool addToList = true;
                foreach (CycleCountLocation item in this._CycleCountLocations) //check against current list!
                {
                    // Id 0 never counts as a match, so entries with id 0 are always added: current
                    // [5, 0] with offline [5, 0, 7] gives [5, 0, 0, 7]. Additions are checked too,
                    // so an offline list of [7, 7] adds 7 once.
                    if (item.CycleCountLocationId != 0 && item.CycleCountLocationId == offlineCycleCountLocation.CycleCountLocationId)
                    {
                        addToList = false; //already on list
                        break;
                    }
                }
                if (addToList == true)
                {
                    this._CycleCountLocations.Add(offlineCycleCountLocation);
                }
            }
        }
    }
}
