/*
 * Header label showing the given text right-aligned and vertically centered, with theme-dependent
 * colors. Its ClassId is set to the same text so the label can be found by it.
 */
namespace Core.Elements
{
    public class PageHeaderLabel : Label
    {
        public PageHeaderLabel(string text)
        {
            HorizontalTextAlignment = TextAlignment.End;
            VerticalTextAlignment = TextAlignment.Center;
            this.Text = text;

            this.SetAppThemeColor(BackgroundColorProperty,
                AppColors.PageBackground,
                AppColors.ListCellBackgroundEvenDark);

            this.SetAppThemeColor(TextColorProperty,
                AppColors.LabelText,
                AppColors.LabelTextDark);

            ClassId = text;
        }
    }
}
