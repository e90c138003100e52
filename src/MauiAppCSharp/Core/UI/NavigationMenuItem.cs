/*
 * Holds the data for one navigation menu entry: a display name, the page type to open, an icon
 * string and an optional border color, with ToString returning the name.
 */
using Microsoft.Maui.Controls.Shapes;

namespace Core;

public class NavigationMenuItem
{
    public NavigationMenuItem(string name, Type pageType, string image, Color borderColor = null!)
    {
        Name = name;
        PageType = pageType;
        Icon = image;
        BorderColor = borderColor;
    }

    public string Name { get; private set; }
    public Type PageType { get; private set; }
    public string Icon { get; private set; }
    public Color BorderColor { get; private set; }

    /// <summary>
    /// Builds a new RoundRectangle with all four corner radii set to 100 on every read.
    /// </summary>
    public RoundRectangle BorderShape =>
        BorderColor == AppColors.SaveButtonBackground
            ? new RoundRectangle
            {
                CornerRadius = new CornerRadius(100, 100, 100, 100)
            }
            : new RoundRectangle
            {
                CornerRadius = new CornerRadius(100, 100, 100, 100)
            };

    public override string ToString()
    {
        return Name;
    }
}
