/*
 * Label with theme-dependent colors, centred in its container, with setters for layout, alignment,
 * colors, line breaking and fonts. Its three constructors apply the same theme colors and
 * centring. They then leave the text empty, set fixed text, or bind the text to a path with an
 * optional format.
 */
namespace Core.Elements
{
    public class GridLabel : Label
    {
        public GridLabel()
        {
            this.SetAppThemeColor(BackgroundColorProperty,
                AppColors.PageBackground,
                AppColors.PageBackgroundDark);

            this.SetAppThemeColor(TextColorProperty,
                Colors.Black,
                Colors.White);

            SetLayoutOptions(LayoutOptions.Center, LayoutOptions.Center);
        }

        public GridLabel(string text)
        {
            this.SetAppThemeColor(BackgroundColorProperty,
                AppColors.PageBackground,
                AppColors.PageBackgroundDark);

            this.SetAppThemeColor(TextColorProperty,
                Colors.Black,
                Colors.White);

            SetLayoutOptions(LayoutOptions.Center, LayoutOptions.Center);

            this.Text = text;
        }

        /// <summary>
        /// A call with one positional string resolves to the text constructor. To bind, pass the
        /// second argument (even null) or use the named textBindingPath argument.
        /// </summary>
        public GridLabel(string textBindingPath, string? bindingFormat = null)
        {
            this.SetAppThemeColor(BackgroundColorProperty,
                AppColors.PageBackground,
                AppColors.PageBackgroundDark);

            this.SetAppThemeColor(TextColorProperty,
                Colors.Black,
                Colors.White);

            SetLayoutOptions(LayoutOptions.Center, LayoutOptions.Center);

            // A null or empty path leaves the label unbound and blank.
            if (!string.IsNullOrEmpty(textBindingPath))
            {
                this.SetBinding(Label.TextProperty, textBindingPath, stringFormat: bindingFormat);
            }
        }

        /// <summary>
        /// Centre/centre is the default every constructor applies; call this to change it.
        /// </summary>
        public void SetLayoutOptions(LayoutOptions horizontalOptions, LayoutOptions verticalOptions)
        {
            this.HorizontalOptions = horizontalOptions;
            this.VerticalOptions = verticalOptions;
        }

        public void SetTextAlignment(TextAlignment horizontalTextAlignment, TextAlignment verticalTextAlignment)
        {
            this.HorizontalTextAlignment = horizontalTextAlignment;
            this.VerticalTextAlignment = verticalTextAlignment;
        }

        public void SetBackgroundColor(Color backgroundColor)
        {
            // RemoveBinding clears the app-theme binding set in the constructor, so the fixed
            // color is not replaced when the theme changes.
            this.RemoveBinding(BackgroundColorProperty);
            this.BackgroundColor = backgroundColor;
        }

        public void SetTextColor(Color textColor)
        {
            this.RemoveBinding(TextColorProperty);
            this.TextColor = textColor;
        }

        public void SetLineBreakMode(LineBreakMode mode)
        {
            this.LineBreakMode = mode;
        }

        /// <summary>
        /// MaxLines caps the number of rendered lines; the one-argument overload leaves MaxLines
        /// unchanged.
        /// </summary>
        public void SetLineBreakMode(LineBreakMode mode, int maxLines)
        {
            this.LineBreakMode = mode;
            this.MaxLines = maxLines;
        }

        public void SetFontFamily(string fontFamily) { this.FontFamily = fontFamily; }
        public void SetFontSize(double fontSize) { this.FontSize = fontSize; }
        public void SetFontAttributes(FontAttributes fontAttributes) { this.FontAttributes = fontAttributes; }
    }
}
