// Stand-in for Microsoft.Maui.Essentials (Microsoft.Maui.Storage): the app's data folder is the phone's data folder.
using Microsoft.Maui.Hosting;

namespace Microsoft.Maui.Storage;

public static class FileSystem
{
    public static string AppDataDirectory => PhoneHost.AppDataDirectory;
}
