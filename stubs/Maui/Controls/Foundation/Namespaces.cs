// Stand-in for the small Microsoft.Maui.Controls namespaces the app imports: Controls.Hosting (UseMauiApp),
// Controls.Internals and Controls.Xaml (the app imports them and uses nothing from them).
namespace Microsoft.Maui.Controls.Hosting
{
    using Microsoft.Maui.Hosting;

    public static class AppHostBuilderExtensions
    {
        /// <summary>Names the app's Application class; PhoneHost.StartApp creates it.</summary>
        public static MauiAppBuilder UseMauiApp<TApp>(this MauiAppBuilder builder) where TApp : Application, new()
        {
            builder.ApplicationFactory = () => new TApp();
            return builder;
        }
    }
}

namespace Microsoft.Maui.Controls.Internals
{
    internal static class NamespaceMarker { }
}

namespace Microsoft.Maui.Controls.Xaml
{
    internal static class NamespaceMarker { }
}
