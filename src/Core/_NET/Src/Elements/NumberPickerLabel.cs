/*
 * Digit display for a number picker: fixed background, theme-dependent text color and size-35
 * centred text. It starts at "0" so the owning picker can parse it immediately.
 */
namespace Core.Elements
{
    public class NumberPickerLabel : Label
    {
        public NumberPickerLabel()
        {
            BackgroundColor = AppColors.PickerLabelBackground;
            this.SetAppThemeColor(TextColorProperty, Colors.Black, AppColors.LabelTextDark);
            Text = "0";
            WidthRequest = 40;
            FontSize = 35;
            HorizontalOptions = LayoutOptions.Center;
            HorizontalTextAlignment = TextAlignment.Center;
        }
    }
}
