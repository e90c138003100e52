/*
 * Label for data list cells: background and text colors follow the app theme, and the text is
 * left-aligned and vertically centered while the label fills its cell's height.
 */
namespace Core.Elements
{
    public class DataListCellLabel : Label
    {
        public DataListCellLabel()
        {

            this.SetAppThemeColor(BackgroundColorProperty,
                AppColors.LabelBackground,
                AppColors.ListCellBackgroundEvenDark);

            HorizontalTextAlignment = TextAlignment.Start;
            VerticalTextAlignment = TextAlignment.Center;
            VerticalOptions = LayoutOptions.Fill;

            this.SetAppThemeColor(TextColorProperty, Colors.Black, Colors.White);
        }
    }
}
