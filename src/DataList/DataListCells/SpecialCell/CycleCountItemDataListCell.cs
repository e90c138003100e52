/*
 * Shows one cycle count as a three-column row of id, start date and location names, and fetches
 * those names itself each time the row appears. The date column's initial visibility comes from
 * CycleCountPage.ScreenMode when the cell is built and later follows the page's landscape and
 * portrait messages. OnAppearing colors the row, fills the date, starts the server request into
 * _AsyncAction and runs LoadItemDataListAsync on the thread pool. That method shows the names on
 * success, falls back to OfflineManager on an OfflineException, and leaves the column unchanged on
 * any other failure.
 */
using CommunityToolkit.Maui.Views;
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
    public class CycleCountItemDataListCell : ViewCell
    {
        /// <summary>
        /// Server request started by OnAppearing; each appearance replaces it with a new request.
        /// </summary>
        protected Task<List<CycleCountLocation>> _AsyncAction;
        private List<CycleCountLocation> _CycleCountLocations;

        public DataListCellLabel colOne;
        public DataListCellLabel colTwo;
        public DataListCellLabel colThree;
        public ContentView cv;

        public CycleCountItemDataListCell()
        {
            DataListCellGrid grid = new DataListCellGrid();
            grid.ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) },

            };

            colOne = new DataListCellLabel();
            colTwo = new DataListCellLabel();
            colThree = new DataListCellLabel();
            // Only the exact string "CycleListPortrait" hides the date column; null or any other
            // mode shows it at 2 star.
            if (CycleCountPage.ScreenMode != null && CycleCountPage.ScreenMode == "CycleListPortrait")
            {
                //Hide and set col one to take up entire width
                colTwo.IsVisible = false;
                grid.ColumnDefinitions[1].Width = new GridLength(0, GridUnitType.Star);
            }
            else
            {
                colTwo.IsVisible = true;
                grid.ColumnDefinitions[1].Width = new GridLength(2, GridUnitType.Star);
            }


            // cv pads colOne 10 on the left and -2 on the right inside the first column.
            cv = new ContentView();
            cv.Content = colOne;
            cv.Padding = new Thickness(10, 0, -2, 0);

            grid.ColumnSpacing = 0;
            grid.RowSpacing = 0;


            // colThree has no binding; its text comes only from LoadItemDataListAsync.
            colOne.SetBinding(Label.TextProperty, "CycleCountId");
            colTwo.SetBinding(Label.TextProperty, "DateStarted", stringFormat: "{0:MM/dd/yyyy}");

            // Views are placed once here (column, then row), since OnAppearing does not rebuild
            // the grid.
            grid.Add(cv, 0, 0);
            grid.Add(colTwo, 1, 0);
            grid.Add(colThree, 2, 0);

            View = grid;
            // As at construction, the page messages keep the date column in step; portrait
            // collapses it to 0 star so id and locations split the row 1:3.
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

            CycleCount cc = (CycleCount)BindingContext;

            MainThread.BeginInvokeOnMainThread(() =>
            {
                // Rows alternate by ColorIndex: 3 gives 3 % 2 == 1 and the odd background, 4 the
                // even one, and a null context gets the even color.
                Color color = (cc != null && cc.ColorIndex % 2 == 1)
                    ? AppColors.ListCellBackgroundOdd
                    : AppColors.ListCellBackgroundEven;
                if (App.Settings.enabledarkmode == 1)
                {
                    color = (cc != null && cc.ColorIndex % 2 == 1)
                    ? AppColors.ListCellBackgroundEvenDark

                    : AppColors.ListCellBackgroundEvenDark;
                }


                // These are plain assignments rather than theme bindings, so the colors stay fixed
                // until the row appears again.
                colOne.BackgroundColor = color;
                colTwo.BackgroundColor = color;
                colThree.BackgroundColor = color;


                cv.BackgroundColor = color;

                // Date text is set directly as well as bound, in the same month/day/year format.
                if (cc != null)
                    this.colTwo.Text = string.Format("{0:MM/dd/yyyy}", cc.DateStarted);
            });

            // Without a bound count there is no id to fetch, so no request starts.
            if (cc == null)
                return;
            // The request is stored before the worker is queued, so LoadItemDataListAsync finds a
            // task to await.
            _AsyncAction = RestManager.GetCycleCountLocationsByIdAsync(cc.CycleCountId);
            // Queued to the thread pool without awaiting it; the id is passed in so the offline
            // path does not depend on BindingContext.
            Task.Run(() => LoadItemDataListAsync(cc.CycleCountId));
        }

        public async Task LoadItemDataListAsync(int ccId)
        {
            try
            {
                _CycleCountLocations = await _AsyncAction;
                // Text is rebuilt from empty on the main thread: names "A" and "B" give "A, B".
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
            catch (OfflineException)
            {
                // Only OfflineException triggers the offline lookup by the same id; C# requires
                // this clause to come before the general Exception clause.
                _CycleCountLocations = OfflineManager.GetCycleCountLocationsById(ccId, 0);
                // The local copy makes the queued lambda render this list even if a later load
                // reassigns the field; string.Join gives the same "A, B" text as the success loop.
                List<CycleCountLocation> offlineLocations = _CycleCountLocations;
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    this.colThree.Text = string.Join(", ", offlineLocations.ConvertAll(location => location.Location.Name));
                });
            }
            catch (Exception)
            {

            }
        }
    }
}
