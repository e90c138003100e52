/*
 * Entry for data list cells, with light and dark theme background and text colors, filling its
 * cell vertically.
 */
namespace Core.Elements;

public class DataListCellEntry : Entry
{
    public DataListCellEntry() : base()
    {
        this.SetAppThemeColor(BackgroundColorProperty, AppColors.EntryBackground, AppColors.EntryBackgroundDark);
        VerticalOptions = LayoutOptions.Fill;
        this.SetAppThemeColor(TextColorProperty, AppColors.InputPickerText, AppColors.InputPickerTextDark);
    }
}
