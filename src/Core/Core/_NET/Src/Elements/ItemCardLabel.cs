/*
 * Label styled for grid cells, with theme-dependent background and text colors (light value first,
 * dark second) and left-aligned, vertically centered text. It also carries a settable Override
 * flag.
 */
namespace Core.Elements
{
    public class ItemCardLabel : Label
    {
        bool overrideAdd = false;

        public bool Override
        {
            get { return overrideAdd; }
            set { overrideAdd = value; }
        }

        public ItemCardLabel()
        {

            this.SetAppThemeColor(BackgroundColorProperty,
                AppColors.GridCellBackground,
                AppColors.GridCellBackgroundDark);

            HorizontalTextAlignment = TextAlignment.Start;
            VerticalTextAlignment = TextAlignment.Center;

            this.SetAppThemeColor(TextColorProperty, Colors.Black, Colors.White);
        }
    }
}
