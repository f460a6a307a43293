// Stand-in for Sentry.Maui's UseSentry extension on MauiAppBuilder (the Sentry.Maui package is not served here).
// It builds the options from the caller's callback and hands them on to the served Sentry package (SentrySdk.Init).
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Hosting;
using Sentry.Maui;

namespace Sentry;

public static class SentryMauiAppBuilderExtensions
{
    public static MauiAppBuilder UseSentry(this MauiAppBuilder builder, Action<SentryMauiOptions> configureOptions)
    {
        var options = new SentryMauiOptions();
        configureOptions(options);
        SentrySdk.Init(options);
        builder.Services.AddSingleton(options);
        builder.Services.AddSingleton<SentryOptions>(options);
        return builder;
    }
}
