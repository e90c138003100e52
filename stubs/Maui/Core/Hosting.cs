// Stand-in for Microsoft.Maui.Hosting: just enough of MauiApp / MauiAppBuilder for MauiProgram to name the app;
// PhoneHost.StartApp creates and starts it.
using Microsoft.Maui.Controls;

namespace Microsoft.Maui.Hosting;

public sealed class MauiAppBuilder
{
    internal Func<Application> ApplicationFactory { get; set; }

    public MauiApp Build() => new(ApplicationFactory);
}

public sealed class MauiApp
{
    readonly Func<Application> applicationFactory;

    internal MauiApp(Func<Application> applicationFactory) { this.applicationFactory = applicationFactory; }

    public static MauiAppBuilder CreateBuilder() => new();

    internal Application CreateApplication() =>
        (applicationFactory ?? throw new InvalidOperationException("UseMauiApp<TApp>() was not called."))();
}
