namespace Core.Elements;

public class DataListCellEntry : Entry
{
    public DataListCellEntry() : base()
    {
        this.SetAppThemeColor(BackgroundColorProperty, EvteDex.EntryBackground, EvteDex.EntryBackgroundDark);
        VerticalOptions = LayoutOptions.Fill;
        this.SetAppThemeColor(TextColorProperty, EvteDex.InputPickerText, EvteDex.InputPickerTextDark);
    }
}
