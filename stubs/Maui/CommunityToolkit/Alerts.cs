// Stand-in for CommunityToolkit.Maui (CommunityToolkit.Maui.Alerts): a snackbar is handed to the phone
// (PhoneHost.Notify), which prints it.
using Microsoft.Maui.Hosting;

namespace CommunityToolkit.Maui.Alerts;

public class Snackbar
{
    public string Text { get; set; }
    public Action Action { get; set; }
    public string ActionButtonText { get; set; }
    public TimeSpan Duration { get; set; } = TimeSpan.FromSeconds(3);

    public Task Show(CancellationToken token = default)
    {
        PhoneHost.Notify("snackbar", Text + (string.IsNullOrEmpty(ActionButtonText) ? "" : $" [{ActionButtonText}]"));
        return Task.CompletedTask;
    }
}
