namespace Core.Elements;

public class InputGrid : Grid
{
    public InputGrid(List<View> elements, List<int> widths)
    {
        //initiate the properties of the Grid layout
        HorizontalOptions = LayoutOptions.Fill;
        VerticalOptions = LayoutOptions.Fill;
        Padding = new Thickness(5, 5, 5, 5);

        //set the height to 50 for each cell/element
        var rowheightlist = new RowDefinitionCollection{
            new RowDefinition {Height = new GridLength(50)}
        };

        RowDefinitions = rowheightlist;

        //set the width of the columns based on the corresponding int value
        void addwidth(int w)
        {
            // Star units make widths relative shares: widths 1 and 3 get a quarter and three
            // quarters of the space.
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(w, GridUnitType.Star) });
        }

        widths.ForEach(w => addwidth(w));

        /* add the Views to the Layout, add one View per column so that 
         * each coordinating element starts in a unique column */
        int count = 0;
        // Post-increment puts element i in column i, all in the single row 0.
        elements.ForEach(e => Add(e, count++, 0));
    }
}
