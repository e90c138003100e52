/*
 * Date picker whose background follows the light or dark app theme.
 */
namespace Core.Elements;

public class InputDatePicker : DatePicker
{
    public InputDatePicker() : base()
    {
        this.SetAppThemeColor(BackgroundColorProperty, AppColors.EntryBackground, AppColors.EntryBackgroundDark);
    }
}
