/*
 * Numeric count entry that checks every edit in TextChanged: it clears blank or comma-led text,
 * trims decimals, reverts unparsable text and clamps the amount to Max. Clamping sets
 * ShowAlertForAmountPicked. Setting Text inside the handler raises TextChanged again, so each
 * correction is checked on the next call. Completed turns blank text into "0", and finishing or
 * leaving the entry hides the soft keyboard.
 */
using Core.Classes;

namespace Core.Elements;
public class PickerEntry : Entry
{
    #region Variables
    /// <summary>
    /// Last amount that parsed, restored after a failed parse; it is null until the first
    /// successful parse.
    /// </summary>
    private string previousSearch;

    /// <summary>
    /// Starts at 0, so any positive amount is clamped to 0 until Max is set.
    /// </summary>
    private int pickerMax;

    private bool showConfirmation;

    private bool includeDecimal;
    #endregion

    #region Properties
    public bool ShowAlertForAmountPicked
    {
        get { return showConfirmation; }
        set
        {
            if (value == showConfirmation)
            {
                return;
            }
            showConfirmation = value;
        }
    }
    public int Max
    {
        get
        {
            return pickerMax;
        }
        set
        {
            // Negative values are ignored and the previous maximum is kept.
            if (value >= 0)
            {
                pickerMax = value;
            }
        }
    }
    #endregion

    #region Constructors
    public PickerEntry(bool includeDecimal = false) : base()
    {
        this.includeDecimal = includeDecimal;
        Keyboard = Keyboard.Numeric;
        Placeholder = "Count";
        this.SetAppThemeColor(TextColorProperty, Colors.Black, Colors.White);
        FontAttributes = FontAttributes.Bold;
        FontSize = 45;
        HorizontalTextAlignment = TextAlignment.Center;
        HorizontalOptions = LayoutOptions.Fill;
        VerticalOptions = LayoutOptions.Fill;
        this.SetAppThemeColor(BackgroundColorProperty, Colors.WhiteSmoke, AppColors.InputPickerBackgroundDark);
        // The lambda reads Max on each change, so setting Max after construction takes effect.
        TextChanged += (sender, args) => PickerEntry_TextChanged(sender, args, Max);
        Completed += PickerEntry_Completed;
        Unfocused += PickerEntry_Unfocused;
    }
    #endregion

    #region EventHandlers
    private async void PickerEntry_Unfocused(object sender, FocusEventArgs e)
    {
        await this.HideSoftInputAsync(new CancellationToken());
    }

    private async void PickerEntry_Completed(object sender, EventArgs e)
    {
        PickerEntry entry = (PickerEntry)sender;
        if (string.IsNullOrEmpty(entry.Text) || string.IsNullOrWhiteSpace(entry.Text))
        {
            entry.Text = "0";
        }
        await this.HideSoftInputAsync(new CancellationToken());
    }

    private void PickerEntry_TextChanged(object sender, TextChangedEventArgs e, int max_qty)
    {
        bool exceptionCaught = false;
        PickerEntry entry = (PickerEntry)sender;
        string currentText = entry.Text;

        if (string.IsNullOrWhiteSpace(entry.Text) || entry.Text.StartsWith(","))
        {
            entry.Text = string.Empty;
            return;
        }

        double amount = 0;

        if (entry.Text.Contains("."))
        {
            string[] parts = entry.Text.Split(".");
            // With decimals allowed the fraction is cut to two digits, e.g. "3.456" becomes
            // "3.45"; otherwise it is dropped, e.g. "3.4" becomes "3".
            string value = includeDecimal ? (parts[1].Length > 2 ? parts[0] + "." + parts[1].Substring(0, 2) : entry.Text) : parts[0];
            if (value != entry.Text)
            {
                entry.Text = value;
                return;
            }
        }

        try
        {
            amount = Convert.ToDouble(entry.Text);
        }
        catch (Exception)
        {
            //iOS has issues with the Label Text Autocorrect not honoring this event, thus this is a safe harbor bypass
            //The user most likely attempted to input a dot ".", it should be in the previousSearch, and set back to that
            exceptionCaught = true;
            entry.Text = previousSearch;
        }

        if (!exceptionCaught)
        {
            previousSearch = amount.ToString();

            // E.g. with Max 10, typing "15" sets the text to "10".
            if (amount > max_qty)
            {
                entry.Text = Convert.ToString(max_qty);
                showConfirmation = true;
            }
        }
    }
    #endregion
}
