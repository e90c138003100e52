// Stand-in for the small Microsoft.Maui.Controls namespaces the app imports: Controls.Hosting (UseMauiApp),
// Controls.Internals and Controls.Xaml (one type each; the app uses nothing else from them).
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
    /// <summary>Names registered in a XAML name scope (the app builds its UI in code, so none are).</summary>
    public interface INameScope
    {
        object FindByName(string name);
    }
}

namespace Microsoft.Maui.Controls.Xaml
{
    public interface IMarkupExtension
    {
        object ProvideValue(IServiceProvider serviceProvider);
    }
}
