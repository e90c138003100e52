namespace Core.Elements
{
    public class NumberPickerLabel : Label
    {
        public NumberPickerLabel()
        {
            BackgroundColor = EvteDex.PickerLabelBackground;
            this.SetAppThemeColor(TextColorProperty, Colors.Black, EvteDex.LabelTextDark);
            Text = "0";
            WidthRequest = 40;
            FontSize = 35;
            HorizontalOptions = LayoutOptions.Center;
            HorizontalTextAlignment = TextAlignment.Center;
        }
    }
}
