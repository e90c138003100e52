/*
 * Popup save button with fixed save colors, horizontally filling and bottom-aligned; unlike the
 * cancel variants it leaves ClassId unset.
 */
namespace Core.Elements {
    public class PopupSaveButton : EnhancedButton
    {
        public PopupSaveButton(string text) : base()
        {
            this.Text = text;
            this.BackgroundColor = AppColors.PopupSaveBackground;
			this.TextColor = AppColors.PickerLabelTextDark;
			this.HorizontalOptions = LayoutOptions.Fill;
			this.VerticalOptions = LayoutOptions.End;
			this.Padding = new Thickness(10, 10, 10, 10);
        }
    }
}
