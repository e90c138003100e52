/*
 * Caption label for dialog inputs: shows the given text right-aligned and vertically centered,
 * with a page-colored background in light theme and dialog-specific colors in dark theme.
 */
namespace Core.Elements
{
    public class DialogInputLabel : Label
    {
        public DialogInputLabel(string text)
        {
            HorizontalTextAlignment = TextAlignment.End;
            VerticalTextAlignment = TextAlignment.Center;
            this.Text = text;

            this.SetAppThemeColor(BackgroundColorProperty,
                AppColors.PageBackground,
                AppColors.DialogLabelBackgroundDark);

            this.SetAppThemeColor(TextColorProperty,
                Colors.Black,
                AppColors.LabelTextDark);
        }
    }
}
