namespace Core.Elements
{
    public class InputLabel : Label
    {
        public InputLabel(string text)
        {
            HorizontalTextAlignment = TextAlignment.End;
            VerticalTextAlignment = TextAlignment.Center;
            this.Text = text;

            this.SetAppThemeColor(BackgroundColorProperty,
                EvteDex.LabelBackground,
                EvteDex.LabelBackgroundDark);

            this.SetAppThemeColor(TextColorProperty,
                Colors.Black,
                EvteDex.LabelTextDark);
        }
    }
}
