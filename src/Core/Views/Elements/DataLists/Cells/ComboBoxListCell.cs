/*
 * Defines a list-row data item and a two-line cell that displays it. ComboBoxListData carries a
 * title, an id, seven detail strings and a description. Only its background color raises
 * PropertyChanged, so recoloring an item already on screen updates its cell, while changing its
 * other fields does not. ComboBoxListCell builds a grid with the title above the description and
 * binds both labels to the row item's text and background color.
 */
using System.ComponentModel;

namespace Core.Views.Elements.DataLists.Cells
{
    public class ComboBoxListData : INotifyPropertyChanged
    {
        private Color bgColor;

        public event PropertyChangedEventHandler PropertyChanged;

        public string RowText { get; set; }
        public int Id { get; set; }
        public string Detail1 { get; set; }
        public string Detail2 { get; set; }
        public string Detail3 { get; set; }
        public string Detail4 { get; set; }
        public string Detail5 { get; set; }
        public string Detail6 { get; set; }
        public string Detail7 { get; set; }
        public string Description { get; set; }
        public Color BackgroundColor
        {
            get { return this.bgColor; }

            set
            {
                // Skips the event when the color is unchanged, so assigning the same color again
                // causes no redraw.
                if (this.bgColor == value)
                {
                    return;
                }

                this.bgColor = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(BackgroundColor)));
            }
        }
    }

    internal class ComboBoxListCell : ViewCell
    {
        private Grid _Grid;
        private Label label;
        private Label desc;

        public ComboBoxListCell()
        {
            // The first row takes the remaining star height for the title. The second row sizes to
            // the description, which is limited to one line further down.
            _Grid = new Grid { RowDefinitions = { new RowDefinition(), new RowDefinition { Height = GridLength.Auto } } };

            label = new Label();
            desc = new Label();

            label.SetBinding(Label.TextProperty, nameof(ComboBoxListData.RowText));
            label.SetAppThemeColor(Label.TextColorProperty, Colors.Black, Colors.White);
            // Both labels bind the same color, so changing an item's BackgroundColor recolors the
            // whole row.
            label.SetBinding(Label.BackgroundColorProperty, nameof(ComboBoxListData.BackgroundColor));
            label.SetValue(Label.HorizontalTextAlignmentProperty, TextAlignment.Center);
            label.SetValue(Label.VerticalTextAlignmentProperty, TextAlignment.Center);
            label.SetValue(Label.FontSizeProperty, 16);

            desc.SetBinding(Label.TextProperty, nameof(ComboBoxListData.Description));
            desc.SetAppThemeColor(Label.TextColorProperty, Colors.Black, Colors.White);
            desc.SetBinding(Label.BackgroundColorProperty, nameof(ComboBoxListData.BackgroundColor));
            desc.SetValue(Label.HorizontalTextAlignmentProperty, TextAlignment.Center);
            desc.SetValue(Label.VerticalTextAlignmentProperty, TextAlignment.Center);
            desc.SetValue(Label.FontSizeProperty, 12);
            desc.MaxLines = 1;
            desc.LineBreakMode = LineBreakMode.TailTruncation;
            desc.Padding = new Thickness(5);

            _Grid.Add(label);
            _Grid.Add(desc, 0, 1);

            View = _Grid;
        }
    }
}
