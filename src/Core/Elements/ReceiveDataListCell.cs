/*
 * Shows one receivable row as a three-column grid holding an id, an icon glyph and a supplier or
 * warehouse name. The labels are bound to AltId, MaterialIcon and SupplierOrWarehouse on the
 * binding context. All layout and binding happen in the constructor, so OnAppearing has no display
 * work to do.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Core.Classes;

namespace Core.Elements
{
    public class ReceiveDataListCell : ViewCell
    {
        public DataListCellLabel numberLabel, materialIcon, supplierLabel;
        public ContentView cv;
        public ReceiveDataListCell()
        {
            var grid = new DataListCellGrid();
            grid.SetAppThemeColor(VisualElement.BackgroundColorProperty, AppColors.ListCellBackgroundEven, AppColors.ListCellBackgroundEvenDark);
            // Star widths 1 : 0.5 : 1 split the row in a 2 : 1 : 2 ratio; a 250-unit row gives
            // columns of 100, 50 and 100.
            grid.ColumnDefinitions = new ColumnDefinitionCollection {
                new ColumnDefinition {Width = new GridLength(1,GridUnitType.Star)},
                new ColumnDefinition {Width = new GridLength(.5,GridUnitType.Star)},
                new ColumnDefinition {Width = new GridLength(1,GridUnitType.Star)},
            };


            numberLabel = new DataListCellLabel();
            materialIcon = new DataListCellLabel();
            supplierLabel = new DataListCellLabel();
           
            numberLabel.HorizontalOptions = LayoutOptions.StartAndExpand;
            materialIcon.HorizontalOptions = LayoutOptions.CenterAndExpand;
            supplierLabel.HorizontalOptions = LayoutOptions.StartAndExpand;


            numberLabel.SetAppThemeColor(Label.TextColorProperty, Colors.Black, Colors.White);
            numberLabel.SetAppThemeColor(Label.BackgroundColorProperty, AppColors.ListCellBackgroundEven, AppColors.ListCellBackgroundEvenDark);
            materialIcon.SetAppThemeColor(Label.TextColorProperty, Colors.Black, Colors.White);
            materialIcon.SetAppThemeColor(Label.BackgroundColorProperty, AppColors.ListCellBackgroundEven, AppColors.ListCellBackgroundEvenDark);
            supplierLabel.SetAppThemeColor(Label.TextColorProperty, Colors.Black, Colors.White);
            supplierLabel.SetAppThemeColor(Label.BackgroundColorProperty, AppColors.ListCellBackgroundEven, AppColors.ListCellBackgroundEvenDark);

            // The number label is wrapped in a ContentView so it gets a 10-unit left inset without
            // padding the other columns.
            cv = new ContentView();
            cv.Content = numberLabel;
            cv.Padding = new Thickness(10, 0, 0, 0);
            numberLabel.SetBinding(DataListCellLabel.TextProperty, "AltId");
            materialIcon.SetBinding(DataListCellLabel.TextProperty, "MaterialIcon");
            supplierLabel.SetBinding(DataListCellLabel.TextProperty, "SupplierOrWarehouse");

            // The bound MaterialIcon text is drawn in the GoogleIcons font, so it appears as that
            // font's glyph.
            materialIcon.FontFamily = "GoogleIcons";

            // Zero spacing lets the three columns' backgrounds meet with no visible gap.
            grid.ColumnSpacing = 0;
            grid.RowSpacing = 0;
            grid.Add(cv, 0, 0);
            grid.Add(materialIcon, 1, 0);
            grid.Add(supplierLabel, 2, 0);


            View = grid;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The cast throws InvalidCastException when the binding context is a non-null object
            // of another type.
            var action = (Receivable)BindingContext;
        }
    }
}
