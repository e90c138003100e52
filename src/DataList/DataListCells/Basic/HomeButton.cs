/*
 * Bare MAUI Button carrying only its caption, without EnhancedButton's rounding, padding or
 * height.
 */
namespace Core.Elements {
    public class HomeButton : Button
    {
        public HomeButton(string text)
        {
            this.Text = text;
        }
    }
}
