namespace Core.Elements
{
    public class PickerInputLabel : Label
    {
        public PickerInputLabel(string text)
        {
            HorizontalTextAlignment = TextAlignment.End;
            VerticalTextAlignment = TextAlignment.Center;
            this.Text = text;

            this.SetAppThemeColor(BackgroundColorProperty,
                EvteDex.PickerInputLabelBackground,
                EvteDex.PickerInputLabelBackgroundDark);

            this.SetAppThemeColor(TextColorProperty,
                Colors.Black,
                EvteDex.LabelTextDark);

            HorizontalOptions = LayoutOptions.Start;
            VerticalOptions = LayoutOptions.Start;
        }
    }
}
