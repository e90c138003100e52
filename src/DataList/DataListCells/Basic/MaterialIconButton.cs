/*
 * Transparent, unpadded icon button: the icon string is drawn as a glyph in the "GoogleIcons" font
 * family, colored by iconColor, with corner radius 5.
 */
namespace Core.Elements {
    public class MaterialIconButton : Button
    {
        public MaterialIconButton(string icon, Color iconColor) : base()
        {
            this.CornerRadius = 5;
            this.Padding = new Thickness(0, 0, 0, 0);
            this.BackgroundColor = Colors.Transparent;
            this.TextColor = iconColor;
            this.FontFamily = "GoogleIcons";
            this.Text = icon;
        }

        /// <summary>
        /// Sized variant: size sets the font size and both height and width requests, so a size of
        /// 24 yields a 24 by 24 square around the glyph.
        /// </summary>
        public MaterialIconButton(string icon, Color iconColor, double size) : base()
        {
            this.CornerRadius = 5;
            this.Padding = new Thickness(0, 0, 0, 0);
            this.BackgroundColor = Colors.Transparent;
            this.TextColor = iconColor;
            this.FontSize = size;
            this.FontFamily = "GoogleIcons";
            this.HeightRequest = size;
            this.WidthRequest = size;
            this.Text = icon;
        }
    }
}
