/*
 * Caption label for form inputs: the given text is right-aligned and vertically centered, with
 * label background and text colors switching between light and dark theme values.
 */
namespace Core.Elements
{
    public class InputLabel : Label
    {
        public InputLabel(string text)
        {
            HorizontalTextAlignment = TextAlignment.End;
            VerticalTextAlignment = TextAlignment.Center;
            this.Text = text;

            this.SetAppThemeColor(BackgroundColorProperty,
                AppColors.LabelBackground,
                AppColors.LabelBackgroundDark);

            this.SetAppThemeColor(TextColorProperty,
                Colors.Black,
                AppColors.LabelTextDark);
        }
    }
}
