/*
 * Builds a centered, single-cell grid holding one search entry whose placeholder is the label
 * text, so the label shows inside the field instead of beside it. The shorter constructors forward
 * to the full one with a 4:6 width split and no password masking, and Value reads and writes the
 * entry's text directly.
 */
using ZXing.Net.Maui;
using ZXing.Net.Maui.Controls;

namespace Core.Elements;

public class BackgroundImageInputRow : Grid
{
    ZenSearchEntry _RowEntry;
    public ZenSearchEntry RowEntry { get => _RowEntry; }

    public string Value { get { return _RowEntry.Text; } set { _RowEntry.Text = value; } }
    public BackgroundImageInputRow(string label, string source) : this(label, 4, 6, false, source) { }
    public BackgroundImageInputRow(string label, bool isPassword, string source) : this(label, 4, 6, isPassword, source) { }
    public BackgroundImageInputRow(string label, int labelColWidth, int entryColWidth, string source) : this(label, labelColWidth, entryColWidth, false, source) { }
    public BackgroundImageInputRow(string labelText, int labelColWidth, int entryColWidth, bool isPassword, string source)
    {
        // ClassId is set to the label text, which gives the entry an identifier tied to this row's
        // label.
        _RowEntry = new ZenSearchEntry(ClearButtonVisibility.WhileEditing, ReturnType.Done)
        {
            BackgroundColor = AppColors.BackgroundImageInputBackground,
            ClassId = labelText
        };
        _RowEntry.IsPassword = isPassword;
        _RowEntry.WidthRequest = 185;
        _RowEntry.TextColor = AppColors.BackgroundImageInputText;
        _RowEntry.PlaceholderColor = AppColors.BackgroundImageInputPlaceholder;

        //one off change
        if (App.QuaralixMode)
        {
            _RowEntry.HorizontalTextAlignment = TextAlignment.Center;
        }

        HorizontalOptions = LayoutOptions.Center;
        VerticalOptions = LayoutOptions.Center;
        RowDefinitions = new RowDefinitionCollection { new RowDefinition { Height = GridLength.Auto } };
        ColumnDefinitions = new ColumnDefinitionCollection { new ColumnDefinition { Width = new GridLength(entryColWidth, GridUnitType.Star) } };
        _RowEntry.Placeholder = labelText;

        //one off change
        if (App.QuaralixMode)
        {
            // In QuaralixMode the left padding drops to zero, matching the centered text set
            // earlier; otherwise a 20-unit left inset is kept.
            Padding = new Thickness(0, 0, 5, 0);
        }
        else
        {
            Padding = new Thickness(20, 0, 5, 0);
        }

        Add(_RowEntry, 0, 0);
    }
}
