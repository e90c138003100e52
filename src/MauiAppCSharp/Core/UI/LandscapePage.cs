/*
 * A content page that sends a landscape-lock message when it is built and each time it appears,
 * and an unlock-rotation message when it disappears.
 */
namespace Core;

public class LandscapePage : ContentPage
{
    public LandscapePage()
    {
        MessagingCenter.Send(this, "LockLandscapeMode");
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        MessagingCenter.Send(this, "LockLandscapeMode");
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        MessagingCenter.Send(this, "UnlockRotation");
    }
}
