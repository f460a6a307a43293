// Part of the Microsoft.AspNetCore.Components.WebView.Maui stand-in: the web host that shows a BlazorWebView in a
// browser. It serves on 127.0.0.1: the host page for every page address, the host page's folder and the Razor class
// libraries' static assets (_content/...), and Blazor's interactive server circuits for the root components, whose
// services are the ones the MAUI app registered (see BlazorWebViewAppServices).
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Microsoft.AspNetCore.Components.WebView.Maui;

public sealed class BlazorWebViewServer : IAsyncDisposable
{
    private BlazorWebViewServer(WebApplication app, Uri address)
    {
        App = app;
        Address = address;
    }

    public WebApplication App { get; }

    /// <summary>The address a browser opens to show the view.</summary>
    public Uri Address { get; }

    internal static async Task<BlazorWebViewServer> StartAsync(
        BlazorWebView view,
        IServiceProvider appServices,
        string url,
        string? contentRoot,
        CancellationToken cancellationToken)
    {
        var appRegistrations = appServices.GetService(typeof(BlazorWebViewAppServices)) as BlazorWebViewAppServices
            ?? throw new InvalidOperationException("The app's services lack AddMauiBlazorWebView().");
        var root = Path.GetFullPath(contentRoot ?? AppContext.BaseDirectory);
        var hostPagePath = Path.GetFullPath(Path.Combine(root, view.HostPage ?? "wwwroot/index.html"));
        if (!File.Exists(hostPagePath))
            throw new FileNotFoundException("The BlazorWebView's host page does not exist.", hostPagePath);
        var document = HostPageDocument.Load(hostPagePath, view.RootComponents);

        var builder = WebApplication.CreateBuilder(new WebApplicationOptions
        {
            ContentRootPath = root,
            WebRootPath = Path.GetDirectoryName(hostPagePath),
        });
        builder.WebHost.UseUrls(url);
        // The Razor class libraries' _content/ assets, from the entry app's static web assets manifest.
        builder.WebHost.UseStaticWebAssets();
        // Resolved as the MAUI app's container resolves: on demand, without build-time validation.
        builder.Host.UseDefaultServiceProvider(options =>
        {
            options.ValidateOnBuild = false;
            options.ValidateScopes = false;
        });
        if (appServices.GetService(typeof(IConfiguration)) is IConfiguration appConfiguration)
            builder.Configuration.AddConfiguration(appConfiguration);
        builder.Services.AddRazorComponents().AddInteractiveServerComponents();
        builder.Services.AddSingleton(document);
        appRegistrations.AddTo(builder.Services, appServices);

        var app = builder.Build();
        app.UseStaticFiles();
        var endpointsManifest = Path.Combine(AppContext.BaseDirectory, app.Environment.ApplicationName + ".staticwebassets.endpoints.json");
        if (File.Exists(endpointsManifest))
            app.MapStaticAssets();
        app.UseAntiforgery();
        app.MapRazorComponents<BlazorWebViewHostPage>().AddInteractiveServerRenderMode();
        app.MapFallback(() => new RazorComponentResult<BlazorWebViewHostPage>());

        await app.StartAsync(cancellationToken).ConfigureAwait(false);
        return new BlazorWebViewServer(app, new Uri(app.Urls.First()));
    }

    public async ValueTask DisposeAsync()
    {
        await App.StopAsync().ConfigureAwait(false);
        await App.DisposeAsync().ConfigureAwait(false);
    }

    public override string ToString() => "BlazorWebView at " + Address;
}
