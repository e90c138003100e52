namespace Core.Elements
{
    public class DialogInputLabel : Label
    {
        public DialogInputLabel(string text)
        {
            HorizontalTextAlignment = TextAlignment.End;
            VerticalTextAlignment = TextAlignment.Center;
            this.Text = text;

            this.SetAppThemeColor(BackgroundColorProperty,
                EvteDex.PageBackground,
                EvteDex.DialogLabelBackgroundDark);

            this.SetAppThemeColor(TextColorProperty,
                Colors.Black,
                EvteDex.LabelTextDark);
        }
    }
}
