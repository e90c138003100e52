namespace Core.Elements {
    public class PopupAllButton : EnhancedButton
    {
        public PopupAllButton(string text) : base()
        {
            this.Text = text;
            this.SetAppThemeColor(Button.BackgroundColorProperty, EvteDex.PopupAllBackground, EvteDex.PopupAllBackgroundDark);
            this.SetAppThemeColor(Button.TextColorProperty, EvteDex.PopupAllText, EvteDex.PopupAllTextDark);
            this.HorizontalOptions = LayoutOptions.Fill;
			this.VerticalOptions = LayoutOptions.End;
			this.Padding = new Thickness(10, 10, 10, 10);
            this.ClassId = text;
        }
    }
}
