/*
 * Dialog save button with fixed save background and dark label text; ClassId stays unset.
 */
namespace Core.Elements {
    public class SaveDialogButton : EnhancedButton
    {
        public SaveDialogButton(string text) : base()
        {
            this.Text = text;
			this.BackgroundColor = AppColors.SaveButtonBackground;
			this.TextColor = AppColors.PickerLabelTextDark;
            this.Padding = new Thickness(10, 10, 10, 10);
        }
    }
}
