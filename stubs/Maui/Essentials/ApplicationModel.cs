// Stand-in for Microsoft.Maui.Essentials (Microsoft.Maui.ApplicationModel): the app's version and the phone's
// permissions. The phone grants every permission.
using System.Reflection;

namespace Microsoft.Maui.ApplicationModel;

public static class AppInfo
{
    public static string VersionString => (Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(1, 0, 0)).ToString(3);
}

public enum PermissionStatus { Unknown, Granted }

public static class Permissions
{
    public abstract class BasePermission { }

    public sealed class Camera : BasePermission { }

    public static Task<PermissionStatus> CheckStatusAsync<T>() where T : BasePermission, new() => Task.FromResult(PermissionStatus.Granted);

    public static Task<PermissionStatus> RequestAsync<T>() where T : BasePermission, new() => Task.FromResult(PermissionStatus.Granted);
}
