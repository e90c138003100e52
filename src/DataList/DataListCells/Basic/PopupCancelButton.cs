/*
 * Popup cancel button: fixed cancel background with white text, stretched horizontally,
 * bottom-aligned, ClassId caption plus "2", e.g. "Cancel2".
 */
namespace Core.Elements {
    public class PopupCancelButton : EnhancedButton
    {
        public PopupCancelButton(string text) : base()
        {
            this.Text = text;
			this.BackgroundColor = AppColors.CancelButtonBackground;
			this.TextColor = Colors.White;
			this.HorizontalOptions = LayoutOptions.Fill;
			this.VerticalOptions = LayoutOptions.End;
			this.Padding = new Thickness(10, 10, 10, 10);
            this.ClassId = text + "2";
        }
    }
}
