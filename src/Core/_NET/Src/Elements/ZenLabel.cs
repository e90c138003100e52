/*
 * Label that only sets label background and text colors, each following the current light or dark
 * theme.
 */
namespace Core.Elements
{
    public class ZenLabel : Label
    {
        public ZenLabel()
        {

            this.SetAppThemeColor(BackgroundColorProperty,
                AppColors.LabelBackground,
                AppColors.LabelBackgroundDark);

            this.SetAppThemeColor(TextColorProperty,
                AppColors.LabelText,
                AppColors.LabelTextDark);
        }
    }
}
