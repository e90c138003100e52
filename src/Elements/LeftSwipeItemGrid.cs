/*
 * Colored grid for swipe items, where AddSwipeItem makes the label text white and then places it
 * through the spanning AddLabel.
 */
namespace Core.Elements;

internal class LeftSwipeItemGrid : ZenGrid
{
    #region Constructor
    public LeftSwipeItemGrid(Color backgroundColor) : base()
    {
        BackgroundColor = backgroundColor;
    }

    public void AddSwipeItem(GridLabel label, int row, int column, int rowSpan, int columnSpan)
    {
        label.SetTextColor(Colors.White);
        AddLabel(label, row, column, rowSpan, columnSpan);
    }
    #endregion
}
