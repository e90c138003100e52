/*
 * Button reusing the popup save background and text colors, with EnhancedButton's size defaults
 * and padding 10.
 */
namespace Core.Elements {
    public class SerialScanButton: EnhancedButton
    {
        public SerialScanButton(string text) : base()
        {
            this.Text = text;
            this.BackgroundColor = AppColors.PopupSaveBackground;
			this.TextColor = AppColors.PopupSaveText;
			this.Padding = new Thickness(10, 10, 10, 10);
        }
    }
}
