/*
 * Returns the light colour when App.Settings.enabledarkmode is 0 and the dark colour for any other
 * value.
 */
using Microsoft.Maui.Graphics;
using Color = Microsoft.Maui.Graphics.Color;

namespace Core.Classes
{
    public static class ThemeUtility
    {
        public static Color ColorConverter(Color lightModeColor, Color darkModeColor)
        {
            Color color = null;

            if (App.Settings.enabledarkmode == 0)
                color = lightModeColor;
            else
                color = darkModeColor;

            return color;
        }
    }
}
