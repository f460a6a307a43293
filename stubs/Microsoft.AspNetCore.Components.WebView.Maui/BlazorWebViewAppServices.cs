// Part of the Microsoft.AspNetCore.Components.WebView.Maui stand-in: carries the MAUI app's service registrations into
// the web host that serves the BlazorWebView. The web host keeps its own hosting services (configuration, logging,
// Blazor's own); every other registration of the app joins it: the app's singletons are forwarded to the app's
// container (one instance for the app and its components), scoped and transient ones are registered as they are, so
// each browser circuit gets its own scope, as each BlazorWebView would.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Microsoft.AspNetCore.Components.WebView.Maui;

public sealed class BlazorWebViewAppServices(IServiceCollection services)
{
    public IServiceCollection Services { get; } = services;

    internal void AddTo(IServiceCollection web, IServiceProvider appServices)
    {
        var hostOwned = web.Select(d => d.ServiceType).ToHashSet();
        var forwardedCount = new Dictionary<(Type, object?), int>();
        foreach (var descriptor in Services.ToList())
        {
            var type = descriptor.ServiceType;
            if (type == typeof(BlazorWebViewAppServices) || (hostOwned.Contains(type) && !IsOptionsSetup(type)))
                continue;

            if (descriptor.Lifetime != ServiceLifetime.Singleton || type.IsGenericTypeDefinition)
            {
                web.Add(descriptor);
                continue;
            }

            var key = descriptor.ServiceKey;
            forwardedCount.TryGetValue((type, key), out var index);
            forwardedCount[(type, key)] = index + 1;
            web.Add(descriptor.IsKeyedService
                ? ServiceDescriptor.KeyedSingleton(type, key, (_, _) =>
                    appServices.GetKeyedServices(type, key).ElementAt(index)!)
                : ServiceDescriptor.Singleton(type, _ => appServices.GetServices(type).ElementAt(index)!));
        }
    }

    private static bool IsOptionsSetup(Type type) =>
        type.IsGenericType && type.GetGenericTypeDefinition() is var definition
        && (definition == typeof(IConfigureOptions<>) || definition == typeof(IPostConfigureOptions<>)
            || definition == typeof(IValidateOptions<>) || definition == typeof(IOptionsChangeTokenSource<>));
}
