/*
 * Displays one CycleCountLocation as a single padded, full-width column showing the name of its
 * Location. Background colours follow the light or dark app theme.
 */
using System.Collections.Generic;

using Core.Rest;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Core.Elements
{
    public class CycleCountLocationListCell : ViewCell
    {
        public DataListCellLabel colOne;
        public ContentView cv;

        List<CycleCountLocation> _CycleCountLocations;
        public CycleCountLocationListCell()
        {
            DataListCellGrid grid = new DataListCellGrid
            {
                ColumnDefinitions = new ColumnDefinitionCollection(){
                    new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)}
                }
            };
            colOne = new DataListCellLabel();
            colOne.SetAppThemeColor(Label.TextColorProperty, Colors.Black, Colors.White);
            // The same theme background is applied to the label, its padding wrapper and the grid,
            // so the padding area matches the text area.
            colOne.SetAppThemeColor(ContentView.BackgroundColorProperty, AppColors.ListCellBackgroundEven, AppColors.ListCellBackgroundEvenDark);
            cv = new ContentView { Content = colOne };
            // Left padding 10 indents the name. The -2 right padding extends the content slightly
            // past the column edge.
            cv.Padding = new Thickness(10, 0, -2, 0);

            cv.SetAppThemeColor(ContentView.BackgroundColorProperty, AppColors.ListCellBackgroundEven, AppColors.ListCellBackgroundEvenDark);
            grid.ColumnSpacing = 0;
            grid.RowSpacing = 0;
            // This is a nested path, so the label stays empty while Location is null.
            colOne.SetBinding(Label.TextProperty, new Binding("Location.Name"));
            grid.Add(cv, 0, 0);
            grid.SetAppThemeColor(ContentView.BackgroundColorProperty, AppColors.ListCellBackgroundEven, AppColors.ListCellBackgroundEvenDark);


            this.View = grid;


        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The direct cast throws if the context is not a CycleCountLocation.
            CycleCountLocation ccl = (CycleCountLocation)this.BindingContext;
        
        }
    }
}
