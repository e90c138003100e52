namespace Core.Elements;

/// <summary>
/// The Zen Grid is a wrapper object from MAUI's Grid, used for simplifying the use of Rows and Columns
/// </summary>
public class ZenGrid : Grid
{
    #region Constructor
    /// <summary>
    /// Constructor for the Zen Grid Object. Simplifies the use of Rows and Columns 
    /// </summary>
    public ZenGrid(bool includeFirstRowAndColumn = true) : base()
    {
        HorizontalOptions = LayoutOptions.Fill;
        VerticalOptions = LayoutOptions.Fill;
        this.SetAppThemeColor(BackgroundColorProperty, AppColors.GridCellBackground, AppColors.GridCellBackgroundDark);
    }
    #endregion

    #region Methods

    /// <summary>
    /// Adds a generic Column to the grid using the default value
    /// </summary>
    public void AddColumn()
    {
        // A default ColumnDefinition has star width, so it shares the leftover space with the
        // other star columns.
        ColumnDefinitions.Add(new ColumnDefinition());
    }

    /// <summary>
    /// Adds a Column with the given width and unit enum
    /// </summary>
    /// <param name="width">Assigns the width of the column</param>
    /// <param name="gridUnitType">Assigns the width value to the desire enum type for the column's width</param>
    public void AddColumn(double width, GridUnitType gridUnitType = GridUnitType.Absolute)
    {
        ColumnDefinitions.Add(new ColumnDefinition()
        {
            Width = new GridLength(width, gridUnitType)
        });
    }

    /// <summary>
    /// Adds a generic Row to the grid using the default value
    /// </summary>
    public void AddRow()
    {
        RowDefinitions.Add(new RowDefinition());
    }

    /// <summary>
    /// Adds a Row with the given height and unit enum
    /// </summary>
    /// <param name="height">Assigns the height of the Row</param>
    /// <param name="gridUnitType">Assigns the height value to the desire enum type for the column's height</param>
    public void AddRow(double height, GridUnitType gridUnitType = GridUnitType.Absolute)
    {
        RowDefinitions.Add(new RowDefinition()
        {
            Height = new GridLength(height, gridUnitType)
        });
    }

    /// <summary>
    /// Adds a Grid Label to the Zen Grid. The column and Row orientation can be assigned in the Zen Label
    /// </summary>
    /// <param name="label">A Zen label that serves as a pre-formated wrapper for a MAUI Grid Label</param>
    public void AddLabel(GridLabel label)
    {
        // With no position given, the label goes at row 0, column 0 unless its own Grid attached
        // properties say otherwise.
        Add(label);
    }

    /// <summary>
    /// Column comes before row here, unlike the five-argument overload, which takes row first.
    /// </summary>
    public void AddLabel(GridLabel label, int column, int row)
    {
        this.Add(label, column, row);
    }

    public void AddLabel(GridLabel label, int row, int column, int rowSpan, int columnSpan)
    {
        // Spans below 1 are raised to 1, so a span of 0 or -2 covers one cell.
        rowSpan = rowSpan < 1 ? 1 : rowSpan;
        columnSpan = columnSpan < 1 ? 1 : columnSpan;
        this.AddWithSpan(label, row, column, rowSpan, columnSpan);
    }

    #endregion
}
