namespace Core.Elements
{
    public class ZenGridLabel : Label
    {
        public ZenGridLabel()
        {

            this.SetAppThemeColor(BackgroundColorProperty,
                EvteDex.GridCellBackground,
                EvteDex.GridCellBackgroundDark);

            this.SetAppThemeColor(TextColorProperty,
                EvteDex.LabelText,
                EvteDex.LabelTextDark);
        }
    }
}
