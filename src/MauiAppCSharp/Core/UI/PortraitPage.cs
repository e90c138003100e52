/*
 * A green content page that sends a portrait-lock message when it is built and on every
 * appearance, then an unlock-rotation message when it disappears.
 */
namespace Core;

public class PortraitPage : ContentPage
{
    public PortraitPage()
    {
        MessagingCenter.Send(this, "LockPortraitMode");
        BackgroundColor = Colors.Green;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        MessagingCenter.Send(this, "LockPortraitMode");
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        MessagingCenter.Send(this, "UnlockRotation");
    }
}
