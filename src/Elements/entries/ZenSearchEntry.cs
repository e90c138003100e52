/*
 * Entry with a plain keyboard that hides the soft keyboard when completed or unfocused, and drops
 * focus when a "removeFocus" SimpleMessage is sent.
 */
using CommunityToolkit.Mvvm.Messaging;
using Core.Helpers;

namespace Core.Elements;
public class ZenSearchEntry : Entry
{
    #region Constructor
    public ZenSearchEntry(ClearButtonVisibility clearButtonVisibility = ClearButtonVisibility.WhileEditing, ReturnType returnType = ReturnType.Done) : base()
    {
        this.SetAppThemeColor(BackgroundColorProperty, AppColors.EntryBackground, AppColors.EntryBackgroundDark);
        Keyboard = Keyboard.Plain; ;
        ReturnType = returnType;
        ClearButtonVisibility = clearButtonVisibility;
        Completed += ZenSearchEntry_Completed;
        Unfocused += ZenSearchEntry_Unfocused;

        // WeakReferenceMessenger holds the recipient weakly, so this registration alone does not
        // keep the entry alive; any other message text is ignored.
        WeakReferenceMessenger.Default.Register<SimpleMessage>(this, (r1, m1) =>
        {
            if (m1.Message == "removeFocus")
            {
                this.Unfocus();
            }
        });

    }

    #endregion

    #region Event Handlers
    private async void ZenSearchEntry_Unfocused(object sender, FocusEventArgs e)
    {
        await this.HideSoftInputAsync(new CancellationToken());
    }

    private async void ZenSearchEntry_Completed(object sender, EventArgs e)
    {
        await this.HideSoftInputAsync(new CancellationToken());
    }
    #endregion
}
