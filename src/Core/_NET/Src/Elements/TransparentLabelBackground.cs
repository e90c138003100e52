/*
 * Label with a transparent background in both themes and theme-dependent text color. Its text is
 * left-aligned and vertically centered, and the label fills its slot's height.
 */
namespace Core.Elements
{
    public class TransparentLabelBackground : Label
    {
        public TransparentLabelBackground()
        {
            BackgroundColor = Colors.Transparent;
            HorizontalTextAlignment = TextAlignment.Start;
            VerticalTextAlignment = TextAlignment.Center;
            VerticalOptions = LayoutOptions.Fill;

            this.SetAppThemeColor(TextColorProperty, Colors.Black, Colors.White);
        }
    }
}
