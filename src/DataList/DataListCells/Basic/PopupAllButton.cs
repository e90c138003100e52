/*
 * Popup button that fills its row's width, sits at the bottom, is padded 10 and uses its caption
 * as ClassId.
 */
namespace Core.Elements {
    public class PopupAllButton : EnhancedButton
    {
        public PopupAllButton(string text) : base()
        {
            this.Text = text;
            // These colors follow the app's light or dark theme and switch when the theme changes.
            this.SetAppThemeColor(Button.BackgroundColorProperty, AppColors.PopupAllBackground, AppColors.PopupAllBackgroundDark);
            this.SetAppThemeColor(Button.TextColorProperty, AppColors.PopupAllText, AppColors.PopupAllTextDark);
            this.HorizontalOptions = LayoutOptions.Fill;
			this.VerticalOptions = LayoutOptions.End;
			this.Padding = new Thickness(10, 10, 10, 10);
            this.ClassId = text;
        }
    }
}
