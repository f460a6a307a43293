/*
 * Forwards IAP diagnostics to the Sentry SDK. Breadcrumbs are added directly, and each captured
 * record becomes a message whose tags and fingerprint are set in the scope callback. Afterwards
 * the same tag keys are removed from the current scope. In both level mappings, any value other
 * than Info or Warning becomes Error.
 */
using GarreLor.App.Shared.Services.Iap;
using Sentry;

namespace GarreLor.App.Services;

/// <summary>
/// MAUI implementation of the shared IAP diagnostics sink. Callers supply already-bounded
/// tags, fingerprints, and breadcrumb fields; this adapter only maps the shared severity
/// enum to Sentry's native severity/level types.
/// </summary>
public sealed class SentryIapDiagnosticsSink : IIapDiagnosticsSink
{
    public void AddBreadcrumb(
        string message,
        string category,
        IapDiagnosticLevel level,
        IReadOnlyDictionary<string, string> data)
    {
        // The caller's read-only data is copied into a new Dictionary before it is handed to the
        // SDK.
        SentrySdk.AddBreadcrumb(message, category, data: new Dictionary<string, string>(data), level: ToBreadcrumbLevel(level));
    }

    public void Capture(IapDiagnosticRecord record)
    {
        SentrySdk.CaptureMessage(record.Message, scope =>
        {
            // Every captured record is grouped under the iap.purchase transaction name.
            scope.TransactionName = "iap.purchase";
            scope.SetFingerprint(record.Fingerprint);
            foreach (var (key, value) in record.Tags)
            {
                scope.SetTag(key, value);
            }
        }, ToSentryLevel(record.Level));

        // Runs after the capture and unsets the record's tag keys in the current scope, so any
        // value under those keys is gone afterwards, whoever set it.
        SentrySdk.ConfigureScope(scope =>
        {
            foreach (var key in record.Tags.Keys)
            {
                scope.UnsetTag(key);
            }
        });
    }

    /// <summary>
    /// Waits up to the given timeout for queued events to be sent.
    /// </summary>
    public Task FlushAsync(TimeSpan timeout)
        => SentrySdk.FlushAsync(timeout);

    /// <summary>
    /// For example, Warning maps to Warning, while any value other than Info or Warning maps to
    /// Error.
    /// </summary>
    private static SentryLevel ToSentryLevel(IapDiagnosticLevel level) => level switch
    {
        IapDiagnosticLevel.Info => SentryLevel.Info,
        IapDiagnosticLevel.Warning => SentryLevel.Warning,
        _ => SentryLevel.Error,
    };

    private static BreadcrumbLevel ToBreadcrumbLevel(IapDiagnosticLevel level) => level switch
    {
        IapDiagnosticLevel.Info => BreadcrumbLevel.Info,
        IapDiagnosticLevel.Warning => BreadcrumbLevel.Warning,
        _ => BreadcrumbLevel.Error,
    };
}
