namespace Core.Elements {
    public class SerialScanButton: EnhancedButton
    {
        public SerialScanButton(string text) : base()
        {
            this.Text = text;
            this.BackgroundColor = EvteDex.PopupSaveBackground;
			this.TextColor = EvteDex.PopupSaveText;
			this.Padding = new Thickness(10, 10, 10, 10);
        }
    }
}
