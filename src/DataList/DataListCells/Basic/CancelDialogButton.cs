/*
 * Dialog cancel button on EnhancedButton's base, with fixed charcoal colors and ClassId set to the
 * caption plus "1", e.g. "Cancel1".
 */
namespace Core.Elements {
    public class CancelDialogButton : EnhancedButton
    {
        public CancelDialogButton(string text) : base()
        {
            this.Text = text;
			this.BackgroundColor = AppColors.ZenCharcoalGray;
			this.TextColor = AppColors.PickerLabelTextDark;
            this.Padding = new Thickness(10, 10, 10, 10);
            this.ClassId = text + "1";
        }
    }
}
