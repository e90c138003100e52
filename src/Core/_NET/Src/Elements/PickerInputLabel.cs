/*
 * Caption label for pickers: the given text is right-aligned and vertically centered, with
 * picker-specific theme colors. Start layout options keep it at natural size at the top-left of
 * its slot instead of stretched.
 */
namespace Core.Elements
{
    public class PickerInputLabel : Label
    {
        public PickerInputLabel(string text)
        {
            HorizontalTextAlignment = TextAlignment.End;
            VerticalTextAlignment = TextAlignment.Center;
            this.Text = text;

            this.SetAppThemeColor(BackgroundColorProperty,
                AppColors.PickerInputLabelBackground,
                AppColors.PickerInputLabelBackgroundDark);

            this.SetAppThemeColor(TextColorProperty,
                Colors.Black,
                AppColors.LabelTextDark);

            HorizontalOptions = LayoutOptions.Start;
            VerticalOptions = LayoutOptions.Start;
        }
    }
}
