using Core.Classes;

namespace Core.Elements;

public class DialogFrame : Frame
{
    #region Constructor
    public DialogFrame(View content, double width, double height)
    {
        Content = content;
        HasShadow = true;
        BorderColor = ThemeUtility.ColorConverter(EvteDex.DialogFrameBorder, EvteDex.DialogFrameBorderDark);
        BackgroundColor = ThemeUtility.ColorConverter(EvteDex.DialogFrameBackground, EvteDex.DialogFrameBackgroundDark);
        WidthRequest = width;
        HeightRequest = height;
    }
    #endregion
}
