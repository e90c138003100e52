/*
 * A list cell that shows a bound icon beside a bound name label in a horizontal row, padded 20 on
 * the left and 5 above and below.
 */
namespace Core;

public class MenuItemCell : ViewCell
{
    public MenuItemCell()
    {
        var layout = new StackLayout
        {
            Padding = new Thickness(20, 5, 0, 5),
            Spacing = 5,
            Orientation = StackOrientation.Horizontal,
            HorizontalOptions = LayoutOptions.Start
        };

        var image = new Image();
        image.SetBinding(Image.SourceProperty, "Icon");
        var labelView = new Label { VerticalTextAlignment = TextAlignment.Center, TextColor=AppColors.MenuText };
        labelView.SetBinding(Label.TextProperty, "Name");

        layout.Children.Add(image);
        layout.Children.Add(labelView);
        View = layout;
    }

    protected override void OnBindingContextChanged()
    {
        // Gives the row the cell's binding context, so the Icon and Name bindings resolve against
        // the same item as the cell.
        View.BindingContext = BindingContext;

        base.OnBindingContextChanged();
    }
}
