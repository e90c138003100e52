// Stand-in for Microsoft.Maui.Essentials (Microsoft.Maui.Networking): the phone's network state. Internet until the
// host calls SetNetworkAccess; each change raises ConnectivityChanged on the UI thread.
using Microsoft.Maui.Hosting;

namespace Microsoft.Maui.Networking;

public enum NetworkAccess { Unknown, None, Internet }

public class ConnectivityChangedEventArgs : EventArgs
{
    public ConnectivityChangedEventArgs(NetworkAccess access) { NetworkAccess = access; }

    public NetworkAccess NetworkAccess { get; }
}

public static class Connectivity
{
    static volatile NetworkAccess access = NetworkAccess.Internet;

    public static NetworkAccess NetworkAccess => access;

    public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

    /// <summary>Host method: the phone goes online or offline.</summary>
    public static void SetNetworkAccess(NetworkAccess value)
    {
        if (access == value)
            return;
        access = value;
        PhoneHost.Post(() => ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs(value)));
    }
}
