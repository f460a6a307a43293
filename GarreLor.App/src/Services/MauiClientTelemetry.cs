using Microsoft.Extensions.Logging;
using GarreLor.App.Shared.Services;
using Sentry;

namespace GarreLor.App.Services;

// MAUI Sentry sink. Replays each breadcrumb onto the native SDK's
// `SentrySdk.AddBreadcrumb(message, category, ..., data, level)` so
// the breadcrumb attaches to the same trail the SDK already populates
// for HTTP traffic.
//
// Trimmer-safe — pure pass-through; no reflection.
// Native-SDK adapter for <see cref="IClientTelemetry"/> in the MAUI
// app. Each method is a thin pass-through to the static
// `SentrySdk.*` facade and never throws into the caller.
public sealed class MauiClientTelemetry : IClientTelemetry
{
    private readonly ILogger<MauiClientTelemetry> _logger;

    public MauiClientTelemetry(ILogger<MauiClientTelemetry> logger)
    {
        _logger = logger;
    }

    /// <inheritdoc />
    public Task AddBreadcrumbAsync(
        string category,
        string message,
        GarreLor.App.Shared.Services.TelemetryLevel level = TelemetryLevel.Info,
        IReadOnlyDictionary<string, object?>? data = null)
    {
        try
        {
            // Stays null for a null or empty dictionary, so Sentry receives no data map rather
            // than an empty one.
            Dictionary<string, string>? stringData = null;
            if (data is { Count: > 0 })
            {
                stringData = new Dictionary<string, string>(data.Count);
                foreach (var (key, value) in data)
                {
                    // Sentry breadcrumb data is string-only; null values become the literal
                    // "(null)" so the key is still recorded.
                    stringData[key] = value?.ToString() ?? "(null)";
                }
            }

            // Runs synchronously; the returned Task is always already completed, so awaiting
            // callers never yield here.
            SentrySdk.AddBreadcrumb(
                message: message,
                category: category,
                data: stringData,
                level: MapLevel(level));
        }
        catch (Exception ex)
        {
            // Swallow and log rather than crash the calling code path.
            _logger.LogDebug(ex, "MauiClientTelemetry: SentrySdk.AddBreadcrumb threw — breadcrumb dropped.");
        }

        return Task.CompletedTask;
    }

    /// <inheritdoc />
    public Task CaptureMessageAsync(
        GarreLor.App.Shared.Services.TelemetryLevel level,
        string message,
        IReadOnlyDictionary<string, object?>? tags = null)
    {
        try
        {
            SentrySdk.CaptureMessage(message, scope =>
            {
                // Null or empty tags leave the scope untouched; null tag values are sent as
                // "(null)".
                if (tags is { Count: > 0 })
                {
                    foreach (var (key, value) in tags)
                    {
                        scope.SetTag(key, value?.ToString() ?? "(null)");
                    }
                }
            }, MapSeverity(level));
        }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, "MauiClientTelemetry: SentrySdk.CaptureMessage threw — message dropped.");
        }

        return Task.CompletedTask;
    }

    /// <inheritdoc />
    public Task CaptureExceptionAsync(
        Exception exception,
        IReadOnlyDictionary<string, object?>? tags = null)
    {
        try
        {
            // The scope callback applies tags only to this captured event, not to later events.
            SentrySdk.CaptureException(exception, scope =>
            {
                if (tags is { Count: > 0 })
                {
                    foreach (var (key, value) in tags)
                    {
                        scope.SetTag(key, value?.ToString() ?? "(null)");
                    }
                }
            });
        }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, "MauiClientTelemetry: SentrySdk.CaptureException threw — exception dropped.");
        }

        return Task.CompletedTask;
    }

    /// <inheritdoc />
    public Task SetUserAsync(string sub, string? email = null)
    {
        try
        {
            // Replaces the whole user object, so an omitted email clears any email set by a
            // previous call.
            SentrySdk.ConfigureScope(scope =>
            {
                scope.User = new SentryUser
                {
                    Id = sub,
                    Email = email,
                };
            });
        }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, "MauiClientTelemetry: SentrySdk.ConfigureScope SetUser threw.");
        }

        return Task.CompletedTask;
    }

    /// <inheritdoc />
    public Task ClearUserAsync()
    {
        try
        {
            SentrySdk.ConfigureScope(scope =>
            {
                // An empty SentryUser, not null, so later events carry no id or email.
                scope.User = new SentryUser();
            });
        }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, "MauiClientTelemetry: SentrySdk.ConfigureScope ClearUser threw.");
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Maps the platform-neutral <see cref="GarreLor.App.Shared.Services.TelemetryLevel"/>
    /// onto Sentry's <see cref="BreadcrumbLevel"/>. Fatal collapses to Error;
    /// the other four map 1:1.
    /// </summary>
    private static BreadcrumbLevel MapLevel(TelemetryLevel level) => level switch
    {
        TelemetryLevel.Debug => BreadcrumbLevel.Debug,
        TelemetryLevel.Info => BreadcrumbLevel.Info,
        TelemetryLevel.Warning => BreadcrumbLevel.Warning,
        TelemetryLevel.Error => BreadcrumbLevel.Error,
        TelemetryLevel.Fatal => BreadcrumbLevel.Error,
        _ => BreadcrumbLevel.Info,
    };

    /// <summary>
    /// Maps the platform-neutral <see cref="TelemetryLevel"/> onto
    /// Sentry's <see cref="SentryLevel"/> for events, 1:1.
    /// </summary>
    private static SentryLevel MapSeverity(TelemetryLevel level) => level switch
    {
        TelemetryLevel.Debug => SentryLevel.Debug,
        TelemetryLevel.Info => SentryLevel.Info,
        TelemetryLevel.Warning => SentryLevel.Warning,
        TelemetryLevel.Error => SentryLevel.Error,
        TelemetryLevel.Fatal => SentryLevel.Fatal,
        _ => SentryLevel.Info,
    };

    /// <summary>
    /// Forwards a user-feedback envelope to Sentry. Builds a
    /// <see cref="SentryFeedback"/> and captures it inside a pushed scope
    /// so per-feedback tags don't leak into the host's outer scope. The
    /// platform-neutral <see cref="UserFeedback.AssociatedEventId"/> is parsed
    /// via <see cref="SentryId.Parse(string)"/>; an unparseable value is
    /// dropped — the feedback still lands without an association.
    /// </summary>
    public Task CaptureFeedbackAsync(UserFeedback feedback)
    {
        // Feedback with no visible text is dropped silently, without logging.
        if (feedback is null || string.IsNullOrWhiteSpace(feedback.Message))
        {
            return Task.CompletedTask;
        }

        try
        {
            // The two nulls fill constructor slots this app does not supply; only message, email,
            // name and the event association are set.
            var envelope = new SentryFeedback(
                feedback.Message,
                feedback.Email,
                feedback.Name,
                null,
                null,
                TryParseSentryId(feedback.AssociatedEventId));

            using (SentrySdk.PushScope())
            {
                // Each tag is applied with its own ConfigureScope call; all land on the pushed
                // scope and are discarded when it is disposed.
                if (feedback.Tags is { Count: > 0 } tags)
                {
                    foreach (var (key, value) in tags)
                    {
                        // Tags are scope-side, not on the SentryFeedback
                        // struct. ConfigureScope inside the pushed scope
                        // keeps them out of the host's outer scope.
                        SentrySdk.ConfigureScope(scope => scope.SetTag(key, value));
                    }
                }

                SentrySdk.CaptureFeedback(envelope);
            }
        }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, "MauiClientTelemetry: SentrySdk.CaptureFeedback threw — feedback envelope dropped.");
        }

        return Task.CompletedTask;
    }

    private static SentryId? TryParseSentryId(string? value)
    {
        if (string.IsNullOrWhiteSpace(value)) { return null; }
        // Any parse failure yields null so a malformed id never blocks the feedback itself.
        try { return SentryId.Parse(value); }
        catch { return null; }
    }
}
