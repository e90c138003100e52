/*
 * Lays out a label and an entry side by side in one auto-height grid row, with column widths given
 * as star ratios. The shorter constructors fall back to a 4:6 split and unmasked input, and Value
 * passes straight through to the entry's text.
 */
using CommunityToolkit.Maui.Views;
using ZXing.Net.Maui;
using ZXing.Net.Maui.Controls;

namespace Core.Elements;

public class InputRow : Grid
{
    Label _RowLabel;
    BorderlessEntry _RowEntry;

    public Label RowLabel { get => _RowLabel; }
    public BorderlessEntry RowEntry { get => _RowEntry; }

    public string Value { get { return _RowEntry.Text; } set { _RowEntry.Text = value; } }

    public InputRow(string label) : this(label, 4, 6, false) { }
    public InputRow(string label, bool isPassword) : this(label, 4, 6, isPassword) { }
    public InputRow(string label, int labelColWidth, int entryColWidth) : this(label, labelColWidth, entryColWidth, false) { }
    public InputRow(string labelText, int labelColWidth, int entryColWidth, bool isPassword)
    {
        _RowLabel = new InputLabel(labelText);
        _RowEntry = new BorderlessInputEntry
        {
            IsPassword = isPassword
        };

        // The background follows the app theme and switches between the light and dark input-row
        // colors when the theme changes.
        this.SetAppThemeColor(BackgroundColorProperty, AppColors.InputRowBackground, AppColors.InputRowBackgroundDark);
        HorizontalOptions = LayoutOptions.Fill;
        VerticalOptions = LayoutOptions.Fill;
        RowDefinitions = new RowDefinitionCollection { new RowDefinition {Height = GridLength.Auto}  };
        // With the defaults of 4 and 6, the label gets 40% and the entry 60% of the width left
        // after padding.
        ColumnDefinitions = new ColumnDefinitionCollection { new ColumnDefinition {Width = new GridLength(labelColWidth, GridUnitType.Star)}, new ColumnDefinition {Width = new GridLength(entryColWidth, GridUnitType.Star)}  };

        Padding = new Thickness(5, 5, 5, 5);

        Add(_RowLabel, 0, 0);
        Add(_RowEntry, 1, 0);
    }
}
