/*
 * Label that only sets grid-cell background and label text colors, each switching between light
 * and dark theme values.
 */
namespace Core.Elements
{
    public class ZenGridLabel : Label
    {
        public ZenGridLabel()
        {

            this.SetAppThemeColor(BackgroundColorProperty,
                AppColors.GridCellBackground,
                AppColors.GridCellBackgroundDark);

            this.SetAppThemeColor(TextColorProperty,
                AppColors.LabelText,
                AppColors.LabelTextDark);
        }
    }
}
