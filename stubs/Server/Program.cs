// Stand-in for the app's web service (the app's "server" setting points here): an ASP.NET Core minimal API that
// answers every call of src/Core/Code/Rest/RestManager.cs from a SQLite store seeded from seed.json at each start.
//   dotnet run --project stubs/Server [--urls http://127.0.0.1:5080] [--data <folder>]
// Tests start it in-process: ServerApp.StartAsync("http://127.0.0.1:0", freshFolder); app.Urls holds the port,
// app.Services.GetRequiredService<Store>() the data.
namespace Server;

public static class ServerApp
{
    public static async Task<WebApplication> StartAsync(string url, string dataDir)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls(url);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.Services.AddSingleton(_ => new Store(dataDir));
        var app = builder.Build();
        var store = app.Services.GetRequiredService<Store>();
        app.Use(async (context, next) =>
        {
            Interlocked.Increment(ref store.InFlight);
            try { await next(); }
            finally { store.LastRequest = DateTime.UtcNow; Interlocked.Decrement(ref store.InFlight); }
        });
        SessionEndpoints.Map(app);
        OrderEndpoints.Map(app);
        TransferEndpoints.Map(app);
        CountEndpoints.Map(app);
        InventoryEndpoints.Map(app);
        await app.StartAsync();
        return app;
    }

    public static async Task Main(string[] args)
    {
        string Arg(string name) => args.SkipWhile(a => a != name).Skip(1).FirstOrDefault();
        var url = Arg("--urls") ?? "http://127.0.0.1:5080";
        var data = Arg("--data") ?? Path.Combine(Path.GetTempPath(), "warehouse-server");
        var app = await StartAsync(url, data);
        Console.WriteLine($"Warehouse server stand-in on {string.Join(", ", app.Urls)} (data: {data}). Users: admin/admin123, picker/picker123.");
        await app.WaitForShutdownAsync();
    }
}
