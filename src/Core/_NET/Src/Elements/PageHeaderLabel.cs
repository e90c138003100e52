namespace Core.Elements
{
    public class PageHeaderLabel : Label
    {
        public PageHeaderLabel(string text)
        {
            HorizontalTextAlignment = TextAlignment.End;
            VerticalTextAlignment = TextAlignment.Center;
            this.Text = text;

            this.SetAppThemeColor(BackgroundColorProperty,
                EvteDex.PageBackground,
                EvteDex.ListCellBackgroundEvenDark);

            this.SetAppThemeColor(TextColorProperty,
                EvteDex.LabelText,
                EvteDex.LabelTextDark);

            ClassId = text;
        }
    }
}
