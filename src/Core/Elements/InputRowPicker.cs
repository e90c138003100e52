/*
 * Places a label beside a Picker supplied by the caller in a one-row grid, restyling that picker
 * in place so the caller's reference sees the new layout and colors. The two-argument constructor
 * uses a 1:2 width split, which gives the picker two thirds of the row.
 */
namespace Core.Elements;

public class InputRowPicker : Grid
{
    Label _RowLabel;
    Picker _RowPicker;

    public Label RowLabel { get => _RowLabel; }
    public Picker RowPicker { get => _RowPicker; }
    public InputRowPicker(string labelText, Picker picker) : this(labelText, picker, 1, 2){ }
    public InputRowPicker(string labelText, Picker picker, int labelColWidth, int pickerColWidth)
    {
        _RowLabel = new InputLabel(labelText);
        _RowLabel.TextColor = AppColors.InputPickerText;
        _RowLabel.BackgroundColor = AppColors.InputPickerBackground;
        _RowLabel.HorizontalOptions = LayoutOptions.Start;

        // The caller's own picker instance is used, so its alignment and background are
        // overwritten here, replacing any values the caller set earlier.
        _RowPicker = picker;
        _RowPicker.HorizontalOptions = LayoutOptions.Start;
        _RowPicker.VerticalOptions = LayoutOptions.Center;
        _RowPicker.BackgroundColor = AppColors.InputPickerBackground;

        BackgroundColor = AppColors.InputPickerBackground;
        HorizontalOptions = LayoutOptions.Fill;
        VerticalOptions = LayoutOptions.Fill;
        RowDefinitions = new RowDefinitionCollection { new RowDefinition {Height = GridLength.Auto}  };
        ColumnDefinitions = new ColumnDefinitionCollection { new ColumnDefinition {Width = new GridLength(labelColWidth, GridUnitType.Star)}, new ColumnDefinition {Width = new GridLength(pickerColWidth, GridUnitType.Star)}  };
        Padding = new Thickness(5, 5, 5, 5);

        Add(_RowLabel, 0, 0);
        Add(_RowPicker, 1, 0);
    }
}
