// Stand-in for Microsoft.Maui.ApplicationModel.MainThread (Essentials): runs work on the phone's one UI thread.
using Microsoft.Maui.Hosting;

namespace Microsoft.Maui.ApplicationModel;

public static class MainThread
{
    public static bool IsMainThread => PhoneHost.IsUiThread;

    /// <summary>Runs the action at once when already on the UI thread, else queues it there.</summary>
    public static void BeginInvokeOnMainThread(Action action)
    {
        if (IsMainThread) action();
        else PhoneHost.Post(action);
    }

    public static Task InvokeOnMainThreadAsync(Action action) => PhoneHost.InvokeAsync(() => { action(); return true; });

    public static Task<T> InvokeOnMainThreadAsync<T>(Func<T> func) => PhoneHost.InvokeAsync(func);

    public static Task InvokeOnMainThreadAsync(Func<Task> funcTask) => PhoneHost.InvokeAsync(funcTask);
}

public enum AppTheme { Unspecified, Light, Dark }
