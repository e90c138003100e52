namespace Core.Elements
{
    public class ZenLabel : Label
    {
        public ZenLabel()
        {

            this.SetAppThemeColor(BackgroundColorProperty,
                EvteDex.LabelBackground,
                EvteDex.LabelBackgroundDark);

            this.SetAppThemeColor(TextColorProperty,
                EvteDex.LabelText,
                EvteDex.LabelTextDark);
        }
    }
}
