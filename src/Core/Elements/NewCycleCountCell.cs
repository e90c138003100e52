/*
 * Shows one inventory location as a two-row card: an icon, the location name, its last-completed
 * date and a +/- button that marks the location for a cycle count. Each time the binding context
 * changes, the card is restyled from that location's two flags. A location already in a cycle
 * count is dimmed and loses its button. Tapping the button flips the location's AddedToCycleCount
 * flag and animates the button colour, using the location kept in the loc field. The converter
 * class turns the last-completed DateTime into the card's date text.
 */
using Core.Classes;
using Core.Data;
using Core.Rest;

namespace Core.Elements;

public class NewCycleCountCell : ContentView
{
    Grid cellGrid;
    EnhancedButton addOrRemoveBtn;
    /// <summary>
    /// Set from each non-null binding context and read later by the click handler, which writes the
    /// selection flag back onto it.
    /// </summary>
    InvLocation loc;

    Image locationImage; 
    Label cellLabel, dateLabel;
    
    public NewCycleCountCell() 
    {
        // Three columns: a fixed 50-unit icon column, a star column that takes the remaining width
        // for text, and a fixed 75-unit button column. Two fixed rows of 30 and 25 units.
        cellGrid = new Grid
        {
            RowDefinitions = new RowDefinitionCollection
            {
				new RowDefinition { Height = new GridLength(30, GridUnitType.Absolute) },
				new RowDefinition { Height = new GridLength(25, GridUnitType.Absolute) },
			},
            ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition { Width = new GridLength(50, GridUnitType.Absolute) },
                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                new ColumnDefinition {Width = new GridLength(75, GridUnitType.Absolute)}
            },
            Padding = new Thickness(8, 12)
        };

		cellLabel = new Label
		{
			FontSize = 16,
			FontAttributes = FontAttributes.Bold,
			VerticalTextAlignment = TextAlignment.Center,
			HorizontalTextAlignment = TextAlignment.Start,
			LineBreakMode = LineBreakMode.TailTruncation,
			MaxLines = 1
		};
		cellLabel.SetAppThemeColor(Label.TextColorProperty, AppColors.LabelText, AppColors.LabelTextDark);
		cellLabel.SetBinding(Label.TextProperty, "ilname");

		dateLabel = new Label
		{
			FontSize = 14,
			VerticalTextAlignment = TextAlignment.Center,
			HorizontalTextAlignment = TextAlignment.Start,
			LineBreakMode = LineBreakMode.TailTruncation,
			MaxLines = 1
		};
        dateLabel.SetAppThemeColor(Label.TextColorProperty, AppColors.LabelText, AppColors.LabelTextDark);
		dateLabel.SetBinding(Label.TextProperty, "LastCompletedDate", converter: new DateTimeToStringConverter());

		locationImage = new Image
		{
            Source = "locationicon.png",
			WidthRequest = 32,
			HeightRequest = 32,
			VerticalOptions = LayoutOptions.Center,
			HorizontalOptions = LayoutOptions.Center
        };

		addOrRemoveBtn = new EnhancedButton()
		{
			FontAttributes = FontAttributes.Bold,
			TextColor = AppColors.ButtonText,
			WidthRequest = 60,
			HeightRequest = 40,
			CornerRadius = 8,
			VerticalOptions = LayoutOptions.Center,
			HorizontalOptions = LayoutOptions.Center
		};
		addOrRemoveBtn.Clicked += AddOrRemoveBtn_Clicked;

		// Grid.Add takes (view, column, row), but AddWithSpan below takes (view, row, column,
		// rowSpan, columnSpan), so the argument order differs between these calls.
		cellGrid.Add(locationImage, 0, 0);
		cellGrid.Add(cellLabel, 1, 0);
		// The date sits in row 1, column 0, and spans two columns, so it runs under both the icon
		// and the name.
		cellGrid.AddWithSpan(dateLabel, 1, 0, 1, 2);
		// The button sits in row 0, column 2, and spans both rows, so it is centred vertically on
		// the whole card.
		cellGrid.AddWithSpan(addOrRemoveBtn, 0, 2, 2, 1);
		cellGrid.SetAppThemeColor(BackgroundColorProperty, AppColors.GridCellBackground, AppColors.GridCellBackgroundDark);

        Content = cellGrid;
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();

        // This is a hard cast, so a context of any other type throws. A null context returns early
        // and leaves the card looking as it did for the previous location.
        loc = (InvLocation)BindingContext;
        if (loc == null)
        {
            return;
        }

        // Both branches set all three properties, so rebinding never keeps the previous location's
        // enabled state, visibility or opacity.
        if (loc.AlreadyInCycleCount)
        {
            addOrRemoveBtn.IsEnabled = false;
            addOrRemoveBtn.IsVisible = false;
            cellGrid.Opacity = 0.7;

		}
		else
		{
			addOrRemoveBtn.IsEnabled = true;
			addOrRemoveBtn.IsVisible = true;
			cellGrid.Opacity = 1;
		}

		// Not yet added gives "+" on the save colour, and added gives "-" on the cancel colour.
		// The click handler follows the same mapping.
		addOrRemoveBtn.BackgroundColor = loc.AddedToCycleCount == false ? AppColors.SaveButtonBackground : AppColors.CancelButtonBackground;
		addOrRemoveBtn.Text = loc.AddedToCycleCount == false ? "+" : "-";
    }

    private async void AddOrRemoveBtn_Clicked(object sender, EventArgs e)
    {
        // The branch is chosen from the button text, not from loc, so the text must stay in step
        // with AddedToCycleCount.
        if (addOrRemoveBtn.Text == "+")
        {
			// The text changes before the await, so a second tap during the colour animation takes
			// the other branch.
			addOrRemoveBtn.Text = "-";
            await ZenAnimation.ChangeButtonBackgroundColorTo(addOrRemoveBtn, AppColors.CancelButtonBackground);
			// The flag is written only after the animation completes.
			loc.AddedToCycleCount = true;
		}
        else
        {
			addOrRemoveBtn.Text = "+";
            await ZenAnimation.ChangeButtonBackgroundColorTo(addOrRemoveBtn, AppColors.SaveButtonBackground);
            loc.AddedToCycleCount = false;
		}
    }
}

public class DateTimeToStringConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        // Any value that is not a DateTime, including null, falls through and is shown as "Never".
        if (value is DateTime dateTime)
        {
            // Check for minDateTime value or default(DateTime) (which is DateTime.MinValue)
            if (dateTime == DateTime.MinValue || dateTime == default(DateTime))
            {
                return "Last Completed: Never";  // Return "Never" for minDateTime value
            }

            // Uses a fixed year-month-day pattern with 24-hour time, formatted through
            // DateTime.ToString rather than through the culture argument.
            return $"Last Completed: {dateTime.ToString("yyyy-MM-dd HH:mm:ss")}";
        }
        // Return "Never" for unsupported types
        return "Last Completed: Never";
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}
