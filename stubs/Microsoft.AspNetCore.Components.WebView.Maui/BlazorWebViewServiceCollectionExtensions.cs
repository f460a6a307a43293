// Stand-in for Microsoft.AspNetCore.Components.WebView.Maui's AddMauiBlazorWebView. It keeps the app's service
// collection, so that the BlazorWebView stand-in can serve its components with the services the app registered.
using Microsoft.AspNetCore.Components.WebView.Maui;

namespace Microsoft.Extensions.DependencyInjection;

public static class BlazorWebViewServiceCollectionExtensions
{
    public static IServiceCollection AddMauiBlazorWebView(this IServiceCollection services)
    {
        if (!services.Any(d => d.ServiceType == typeof(BlazorWebViewAppServices)))
            services.AddSingleton(new BlazorWebViewAppServices(services));
        return services;
    }
}
