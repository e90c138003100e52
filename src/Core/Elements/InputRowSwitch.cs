/*
 * Pairs a label with a new Switch in a one-row grid whose columns default to a 4:6 star split.
 * IsToggled exposes the switch state as read-only, and RowSwitch gives access for handling toggle
 * events.
 */
namespace Core.Elements;

public class InputRowSwitch : Grid
{
    Label _RowLabel;
    Switch _RowSwitch;

    public Label RowLabel { get => _RowLabel; }
    public Switch RowSwitch { get => _RowSwitch; }
    public bool IsToggled { get => _RowSwitch.IsToggled; }

    public InputRowSwitch(string labelText) : this(labelText, 4, 6) { }
    public InputRowSwitch(string labelText, int labelColWidth, int switchColWidth)
    {
        _RowLabel = new InputLabel(labelText);
        // Start alignment keeps the switch at its natural size at the left of its column instead
        // of stretching it across.
        _RowSwitch = new Switch
        {
            HorizontalOptions = LayoutOptions.Start,
            VerticalOptions = LayoutOptions.Center
        };

        BackgroundColor = AppColors.SwitchBackground;
        HorizontalOptions = LayoutOptions.Fill;
        VerticalOptions = LayoutOptions.Fill;
        RowDefinitions = new RowDefinitionCollection { new RowDefinition {Height = GridLength.Auto}  };
        ColumnDefinitions = new ColumnDefinitionCollection { new ColumnDefinition {Width = new GridLength(labelColWidth, GridUnitType.Star)}, new ColumnDefinition {Width = new GridLength(switchColWidth, GridUnitType.Star)}  };
        Padding = new Thickness(5, 5, 5, 5);

        Add(_RowLabel, 0, 0);
        Add(_RowSwitch, 1, 0);
    }
}
