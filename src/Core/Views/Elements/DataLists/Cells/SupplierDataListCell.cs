/*
 * Supplies the row data and cell view for a supplier list: each row shows the supplier name
 * centred in a label whose background follows the row's BackgroundColor.
 */
using Core.Elements;
using System.ComponentModel;

namespace Core.Views.Elements.DataLists.Cells
{
    /// <summary>
    /// Only BackgroundColor raises PropertyChanged, so a bound cell updates on later changes to
    /// that property alone; the other properties are read when the binding first applies.
    /// </summary>
    public class SupplierListData : INotifyPropertyChanged
    {
        Color bgColor;

        public event PropertyChangedEventHandler PropertyChanged;

        public int ClientId { get; set; }

        public string SupplierName { get; set; }
        public int SupplierID { get; set; }

        public Color TextColor { get; set; }

        public Color BackgroundColor
        {
            get { return bgColor; }
            set
            {
                // Assigning the same colour again returns early, so no change event is raised.
                if (bgColor == value) { return; }
                bgColor = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(BackgroundColor)));
            }
        }
    }

    class SupplierDataListCell : ViewCell
    {
        Grid _Grid;
        Label supplierLabel;

        public SupplierDataListCell()
        {
            _Grid = new Grid();

            supplierLabel = new Label();

            supplierLabel.SetBinding(Label.TextProperty, "SupplierName");
            supplierLabel.SetAppThemeColor(Label.TextColorProperty, Colors.Black, Colors.White);
            // The themed background is set first, and the BackgroundColor binding on the next line
            // then targets the same property.
            supplierLabel.SetAppThemeColor(Label.BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);
            supplierLabel.SetBinding(Label.BackgroundColorProperty, "BackgroundColor");
            supplierLabel.SetValue(Label.HorizontalTextAlignmentProperty, TextAlignment.Center);
            supplierLabel.SetValue(Label.VerticalTextAlignmentProperty, TextAlignment.Center);
            supplierLabel.SetValue(Label.FontSizeProperty, 16);

            _Grid.Children.Add(supplierLabel);

            View = _Grid;
        }
    }
}
