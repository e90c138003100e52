/*
 * Entry with a theme-aware background, black or white text, and a ClassId that defaults to
 * "InputEntry".
 */
namespace Core.Elements;

public class InputEntry : Entry
{
    public InputEntry(string classid = "InputEntry")
    {
        this.SetAppThemeColor(BackgroundColorProperty, AppColors.EntryBackground, AppColors.EntryBackgroundDark);
        this.SetAppThemeColor(TextColorProperty, Colors.Black, Colors.White);
        ClassId = classid;
    }
}
