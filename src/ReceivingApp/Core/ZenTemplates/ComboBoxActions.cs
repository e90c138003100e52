/*
 * Holds the event handlers and two layout flags used to configure a combo box. The handlers start
 * null and the flags start false, so no handler runs unless one is assigned.
 */
namespace Core.Views;
public class ComboBoxActions
{
    bool listAbove = false;
    bool disableDropDown = false;
    public EventHandler<TextChangedEventArgs> TextChanged {get; set;} = default;
    public EventHandler<FocusEventArgs> SearchLostFocus {get; set;} = default;
    public EventHandler<FocusEventArgs> SearchGainedFocus {get; set;} = default; 
    public EventHandler<SelectedItemChangedEventArgs> ItemSelected {get; set;} = default;
    public bool ListAboveSearch 
    {
        get {return listAbove;}
        set {listAbove = value;}
    }

    public bool DisabledDropDown 
    {
        get {return disableDropDown;}
        set {disableDropDown = value;}
    }


    public ComboBoxActions()
    {
    }
}
