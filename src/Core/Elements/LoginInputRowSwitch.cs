/*
 * Builds a centered label-and-switch row with a fixed width, where the label's text color depends
 * on App.QuaralixMode. The columns default to an even 5:5 split of the 220-unit width request, and
 * IsToggled reports the switch state.
 */
namespace Core.Elements;

public class LoginInputRowSwitch : Grid
{
    Label _RowLabel;
    Switch _RowSwitch;

    public Label RowLabel { get => _RowLabel; }
    public Switch RowSwitch { get => _RowSwitch; }
    public bool IsToggled { get => _RowSwitch.IsToggled; }

    public LoginInputRowSwitch(string labelText) : this(labelText, 5, 5) { }
    public LoginInputRowSwitch(string labelText, int labelColWidth, int switchColWidth)
    {
        WidthRequest = 220;

        // The color is chosen before the label is created so it can be set in the initializer:
        // LoginSwitchText in QuaralixMode and ButtonText otherwise.
        Color color;
        if (App.QuaralixMode)
        {
            color = AppColors.LoginSwitchText;
        }
        else
        {
            color = AppColors.ButtonText;
        }


        _RowLabel = new Label
        {
            Text = labelText,
            TextColor = color
        };

        _RowLabel.HorizontalTextAlignment = TextAlignment.Center;
        _RowLabel.VerticalTextAlignment = TextAlignment.Center;

        _RowSwitch = new Switch
        {
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center
        };
        HorizontalOptions = LayoutOptions.Center;
        VerticalOptions = LayoutOptions.Center;
        RowDefinitions = new RowDefinitionCollection { new RowDefinition {Height = GridLength.Auto} };
        ColumnDefinitions = new ColumnDefinitionCollection { new ColumnDefinition { Width = new GridLength(labelColWidth, GridUnitType.Star)}, new ColumnDefinition { Width = new GridLength(switchColWidth, GridUnitType.Star) }  };
        // Only horizontal padding is applied, so the row's height comes from the taller of the
        // label and the switch.
        Padding = new Thickness(5, 0, 5, 0);

        Add(_RowLabel, 0, 0);
        Add(_RowSwitch, 1, 0);
    }
}
