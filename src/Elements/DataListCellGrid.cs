/*
 * Grid used as a data list cell: it fills both directions, has a theme-aware background and starts
 * with one row.
 */
namespace Core.Elements;

public class DataListCellGrid : Grid
{
    public DataListCellGrid() : base()
    {
        this.SetAppThemeColor(BackgroundColorProperty, AppColors.GridCellBackground, AppColors.GridCellBackgroundDark);
        HorizontalOptions = LayoutOptions.Fill;
        VerticalOptions = LayoutOptions.Fill;
        RowDefinitions.Add(new RowDefinition());
    }
}
