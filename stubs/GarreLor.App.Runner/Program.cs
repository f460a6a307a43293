// The host's part: a stand-in for the MAUI platform, which does not run here. It does what the platform would and no
// more: installs plain Essentials (see Essentials.cs), builds the app with MauiProgram.CreateMauiApp(), resolves the
// App, creates its window (App.CreateWindow) with MainPage, and serves MainPage's BlazorWebView (the
// Microsoft.AspNetCore.Components.WebView.Maui stand-in) on 127.0.0.1, where a browser shows the app.
//
//   dotnet run --project stubs/GarreLor.App.Runner [-- --urls http://127.0.0.1:5200] [--app-data <folder>]
//
// --urls: where the app is served (default http://127.0.0.1:5200; port 0 picks a free one).
// --app-data: the folder of Preferences, SecureStorage, AppDataDirectory and CacheDirectory
//   (default: <local application data>/GarreLor.App.Runner).
// The app's API is the API stand-in named in its appsettings.json (start it first: stubs/GarreLor.Api.Stub).
// The app package, and the BlazorWebView's content root, is this program's output folder, which holds
// GarreLor.App's bundled files (appsettings.json, featureflags.json, wwwroot/index.html).
using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace GarreLor.App.Runner;

public static class Program
{
    private const string DefaultUrl = "http://127.0.0.1:5200";

    public static async Task Main(string[] args)
    {
        var options = new ConfigurationBuilder().AddCommandLine(args).Build();
        var appData = options["app-data"] is { Length: > 0 } folder
            ? Path.GetFullPath(folder)
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GarreLor.App.Runner");

        await using var running = await StartAsync(appData, options["urls"] is { Length: > 0 } urls ? urls : DefaultUrl);
        Console.WriteLine($"GarreLor runs at {running.Server.Address} : open it in a browser (Ctrl+C stops it).");
        await running.Server.App.WaitForShutdownAsync();
    }

    /// <summary>Starts the app as the MAUI platform would, and serves its window's BlazorWebView on <paramref name="url"/>.</summary>
    public static async Task<RunningApp> StartAsync(string appData, string url, CancellationToken cancellationToken = default)
    {
        var package = AppContext.BaseDirectory;
        Essentials.Install(appData, package);

        var mauiApp = MauiProgram.CreateMauiApp();
        var platform = new PlatformApplication(mauiApp.Services);
        IPlatformApplication.Current = platform;
        var application = mauiApp.Services.GetRequiredService<IApplication>();
        platform.Application = application;

        // Each window gets its own service scope, as on the platforms.
        var windowScope = mauiApp.Services.CreateScope();
        var window = application.CreateWindow(new ActivationState(new MauiContext(windowScope.ServiceProvider)));
        window.Created();
        window.Activated();

        var page = (window as Window)?.Page
            ?? throw new InvalidOperationException("The app's window has no page.");
        var view = BlazorWebView.FindIn(page)
            ?? throw new InvalidOperationException($"The window's page {page.GetType().Name} holds no BlazorWebView.");
        var server = await view.StartAsync(mauiApp.Services, url, package, cancellationToken);
        return new RunningApp(mauiApp, window, windowScope, server);
    }

    private sealed class PlatformApplication(IServiceProvider services) : IPlatformApplication
    {
        public IServiceProvider Services { get; } = services;

        public IApplication Application { get; set; } = null!;
    }
}

/// <summary>The started app: its MauiApp, window and BlazorWebView server. Disposing closes the window as the
/// platform would and stops the server.</summary>
public sealed class RunningApp(MauiApp mauiApp, IWindow window, IServiceScope windowScope, BlazorWebViewServer server)
    : IAsyncDisposable
{
    public MauiApp MauiApp { get; } = mauiApp;

    public IWindow Window { get; } = window;

    public BlazorWebViewServer Server { get; } = server;

    public async ValueTask DisposeAsync()
    {
        await Server.DisposeAsync();
        Window.Deactivated();
        Window.Stopped();
        Window.Destroying();
        windowScope.Dispose();
        await MauiApp.DisposeAsync();
    }
}
