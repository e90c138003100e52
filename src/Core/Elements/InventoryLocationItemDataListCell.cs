/*
 * Shows one InventoryItemLocation as a two-column row: the location, then the quantity. Text
 * colours are applied on the main thread each time the cell appears, using black in the light
 * theme and ListHeaderTextDark in the dark theme.
 */
using Core.Rest;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Graphics;

namespace Core.Elements
{
    public class InventoryLocationItemDataListCell : ViewCell
    {
        public DataListCellLabel colOne;
        public DataListCellLabel colTwo;
        public ContentView cv;
        public InventoryLocationItemDataListCell()
        {
            // Widths of 2* and 1* give the location two thirds of the row. With zero column
            // spacing, a 300-unit row splits into 200 and 100.
            DataListCellGrid grid = new DataListCellGrid
            {
                ColumnDefinitions = new ColumnDefinitionCollection(){
                    new ColumnDefinition {Width = new GridLength(2, GridUnitType.Star)},
                    new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)}
                }
            };
            colOne = new DataListCellLabel();
            colTwo = new DataListCellLabel();
            
            // Only the location label is wrapped for padding. The quantity sits directly in column
            // 1.
            cv = new ContentView { Content = colOne };
            cv.Padding = new Thickness(10, 0, -2, 0);


            grid.ColumnSpacing = 0;
            grid.RowSpacing = 0;
            colOne.SetBinding(Label.TextProperty, new Binding("Location"));
            colTwo.SetBinding(Label.TextProperty, new Binding("Quantity"));

            colOne.SetBinding(Label.ClassIdProperty, new Binding("Location"));
            // Both labels take their ClassId from Location, so they carry the same identifier.
            colTwo.SetBinding(Label.ClassIdProperty, new Binding("Location")); 
            grid.Add(cv, 0, 0);

            grid.Add(colTwo, 1, 0);

            this.View = grid;

        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The direct cast throws if the context is not an InventoryItemLocation.
            var ii = (InventoryItemLocation)this.BindingContext;
            // The theme colours are set through MainThread, so the UI properties are changed on
            // the UI thread.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                colOne.SetAppThemeColor(Label.TextColorProperty, Colors.Black, AppColors.ListHeaderTextDark);
                colTwo.SetAppThemeColor(Label.TextColorProperty, Colors.Black, AppColors.ListHeaderTextDark);
            });
        }
    }
}
