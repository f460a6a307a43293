// Stand-in for Microsoft.AspNetCore.Components.WebView.Maui's BlazorWebView, the MAUI view that hosts Razor components.
// No native web view exists here: StartAsync serves the view's host page and root components over HTTP on 127.0.0.1
// (ASP.NET Core interactive server rendering, with the services the MAUI app registered), and a browser shows them.
using Microsoft.AspNetCore.Components.WebView;
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace Microsoft.AspNetCore.Components.WebView.Maui;

public class BlazorWebView : View
{
    /// <summary>The host page, relative to the app's content root, e.g. "wwwroot/index.html".</summary>
    public string? HostPage { get; set; }

    public RootComponentsCollection RootComponents { get; } = new();

    /// <summary>Raised once StartAsync serves the view; the args' WebView is the running server.</summary>
    public event EventHandler<BlazorWebViewInitializedEventArgs>? BlazorWebViewInitialized;

    /// <summary>The running server, once StartAsync has started it.</summary>
    public BlazorWebViewServer? Server { get; private set; }

    /// <summary>
    /// Serves this view on <paramref name="url"/> (e.g. "http://127.0.0.1:5200"; port 0 picks a free one) and raises
    /// BlazorWebViewInitialized. <paramref name="appServices"/> is the MAUI app's container (MauiApp.Services), in
    /// which AddMauiBlazorWebView was called; <paramref name="contentRoot"/> is the folder HostPage is relative to
    /// (default: the app's base directory).
    /// </summary>
    public async Task<BlazorWebViewServer> StartAsync(
        IServiceProvider appServices,
        string url,
        string? contentRoot = null,
        CancellationToken cancellationToken = default)
    {
        if (Server is not null)
            throw new InvalidOperationException("This BlazorWebView is already being served at " + Server.Address + ".");
        Server = await BlazorWebViewServer.StartAsync(this, appServices, url, contentRoot, cancellationToken).ConfigureAwait(false);
        BlazorWebViewInitialized?.Invoke(this, new BlazorWebViewInitializedEventArgs(Server));
        return Server;
    }

    /// <summary>The first BlazorWebView in the visual tree under <paramref name="root"/> (e.g. a window's page).</summary>
    public static BlazorWebView? FindIn(IVisualTreeElement root)
    {
        if (root is BlazorWebView view)
            return view;
        foreach (var child in root.GetVisualChildren())
        {
            if (FindIn(child) is { } found)
                return found;
        }

        return null;
    }
}
