/*
 * One column of a number picker: an up-arrow image, a digit label and a down-arrow image stacked
 * vertically, each 75 wide. The arrows are public so the owner can attach tap handlers.
 */
namespace Core.Elements
{
    public class NumberPickerDigit : StackLayout
    {
        public Image UpArrow;
        public NumberPickerLabel Digit;
        public Image DownArrow;

        public NumberPickerDigit(string classid = "Arrow0")
        {
            // ClassIds are built from the identifier; e.g. "Arrow1" gives "Arrow1UpArrow" and
            // "Arrow1DownArrow".
            UpArrow = new Image() { Source = "orangeuparrow.png", WidthRequest = 75, ClassId = classid + "UpArrow" };

            Digit = new NumberPickerLabel();
            Digit.WidthRequest = 75;
            Digit.HeightRequest = 75;
            Digit.HorizontalTextAlignment = TextAlignment.Center;
            Digit.VerticalTextAlignment = TextAlignment.Center;

            DownArrow = new Image() { Source = "orangedownarrow.png", WidthRequest = 75, ClassId = classid + "DownArrow" };

            Orientation = StackOrientation.Vertical;
            HorizontalOptions = LayoutOptions.Center;

            Children.Add(UpArrow);
            Children.Add(Digit);
            Children.Add(DownArrow);
        }
    }
}
