/*
 * Shadowed frame that wraps the given content at the requested width and height, with border and
 * background colors taken from ThemeUtility light and dark pairs.
 */
using Core.Classes;

namespace Core.Elements;

public class DialogFrame : Frame
{
    #region Constructor
    public DialogFrame(View content, double width, double height)
    {
        Content = content;
        HasShadow = true;
        BorderColor = ThemeUtility.ColorConverter(AppColors.DialogFrameBorder, AppColors.DialogFrameBorderDark);
        BackgroundColor = ThemeUtility.ColorConverter(AppColors.DialogFrameBackground, AppColors.DialogFrameBackgroundDark);
        WidthRequest = width;
        HeightRequest = height;
    }
    #endregion
}
