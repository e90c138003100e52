/*
 * Padded grid with a page-colored background that can append a fixed 30-unit column at its right
 * edge, holding a centered label set in the GoogleIcons font.
 */
namespace Core.Elements;

internal class SwipeViewGrid : ZenGrid
{
    #region Constructor
    public SwipeViewGrid() : base()
    {
        this.SetAppThemeColor(BackgroundColorProperty, AppColors.PageBackground, AppColors.PageBackgroundDark);
        Padding = 5;
        HorizontalOptions = LayoutOptions.Fill;
        VerticalOptions = LayoutOptions.Fill;
    }

    #endregion

    #region Helper Methods
    public void AddRightArrow(double fontSize)
    {
        AddColumn(30, GridUnitType.Absolute);
        int row = 0;
        // The label goes in the newly added last column, index Count - 1, e.g. index 2 once a
        // third column is added.
        int column = ColumnDefinitions.Count - 1;
        int columnSpan = ColumnDefinitions.Count;
        int rowSpan = 1;
        GridLabel arrow = new GridLabel("\uE315");
        arrow.SetLayoutOptions(LayoutOptions.End, LayoutOptions.Center);
        arrow.SetFontFamily("GoogleIcons");
        arrow.SetFontSize(fontSize);
        arrow.SetTextAlignment(TextAlignment.Center, TextAlignment.Center);
        arrow.SetTextColor(AppColors.SaveButtonBackground);
        AddLabel(arrow, row, column, columnSpan, rowSpan);
    }

    #endregion
}
