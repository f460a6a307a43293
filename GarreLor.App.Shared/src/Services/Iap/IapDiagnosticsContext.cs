using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace GarreLor.App.Shared.Services.Iap;

/// <summary>
/// Typed diagnostic fields for one IAP interaction. Use the provider native
/// request ID as the primary join key when available; fall back to a local
/// interaction GUID only when diagnostics cannot be emitted outside a provider
/// request.
/// </summary>
public sealed record IapDiagnosticContext(
    string? Provider = null,
    string? ProductId = null,
    string? RequestId = null,
    string? Kind = null,
    string? RequestStatus = null,
    string? SkusAvailable = null,
    string? SkusUnavailable = null,
    long? ElapsedMs = null,
    bool? InForeground = null,
    int? ForegroundTransitions = null,
    string? LastStoreCallback = null,
    int? PendingRequests = null);

/// <summary>
/// Provider/platform-neutral IAP diagnostic entry.
/// </summary>
public sealed record IapDiagnosticRecord(
    string Step,
    string Reason,
    string Message,
    IapDiagnosticLevel Level,
    IReadOnlyDictionary<string, string> Tags,
    IReadOnlyList<string> Fingerprint)
{
    /// <summary>
    /// Constant for the IAP purchase transaction.
    /// </summary>
    public const string Transaction = "iap.purchase";
}

/// <summary>
/// IAP-specific diagnostics facade. This is separate from
/// <see cref="GarreLor.App.Shared.Services.Diagnostics.IAppDiagnostics"/>
/// because IAP breadcrumbs and error reports need a stable category,
/// provider-safe tags, dashboard fingerprints, and a bounded flush policy
/// while the game may navigate away.
/// </summary>
public interface IIapDiagnostics
{
    void Trail(
        string step,
        string message,
        IapDiagnosticContext? context = null);

    Task CaptureAsync(
        string step,
        string reason,
        string message,
        IapDiagnosticLevel level = IapDiagnosticLevel.Error,
        IapDiagnosticContext? context = null);
}

/// <summary>
/// The sink receives breadcrumbs and records from both Trail and CaptureAsync, always under the
/// "iap" category.
/// </summary>
public sealed class IapDiagnostics(
    IIapDiagnosticsSink sink,
    string? distributionChannel,
    string? appVersion) : IIapDiagnostics
{
    public static readonly TimeSpan FlushTimeout = TimeSpan.FromSeconds(2);
    public const string BreadcrumbCategory = "iap";
    private const int MaxTagValueLength = 200;
    private const string TruncationMarker = "…[truncated]";

    private readonly IIapDiagnosticsSink _sink = sink;
    /// <summary>
    /// Channel and version are normalized once at construction, so every tag set carries a
    /// non-empty value for them.
    /// </summary>
    private readonly string _distributionChannel = Normalize(distributionChannel);
    private readonly string _appVersion = Normalize(appVersion);

    /// <summary>
    /// A Trail breadcrumb is always Info level and never carries a reason tag.
    /// </summary>
    public void Trail(
        string step,
        string message,
        IapDiagnosticContext? context = null)
    {
        var tags = BuildTags(step, null, context);
        _sink.AddBreadcrumb(message, BreadcrumbCategory, IapDiagnosticLevel.Info, tags);
    }

    public async Task CaptureAsync(
        string step,
        string reason,
        string message,
        IapDiagnosticLevel level = IapDiagnosticLevel.Error,
        IapDiagnosticContext? context = null)
    {
        // The same tags go on both the breadcrumb and the record, so the report and its trail line
        // up.
        var tags = BuildTags(step, reason, context);
        _sink.AddBreadcrumb(message, BreadcrumbCategory, level, tags);
        _sink.Capture(new IapDiagnosticRecord(
            step,
            reason,
            message,
            level,
            tags,
            Fingerprint(step, reason, context?.Provider)));
        // Capture ends with a flush bounded by FlushTimeout, so a report sent just before
        // navigation gets a short chance to leave the device without stalling the caller for long.
        await _sink.FlushAsync(FlushTimeout).ConfigureAwait(false);
    }

    private IReadOnlyDictionary<string, string> BuildTags(
        string step,
        string? reason,
        IapDiagnosticContext? context)
    {
        // Ordinal keys keep tag names exact; step, channel and version are always present, and
        // every other tag is added only when its context value has content.
        var tags = new Dictionary<string, string>(StringComparer.Ordinal)
        {
            ["iap.step"] = Normalize(step),
            ["iap.channel"] = _distributionChannel,
            ["app.version"] = _appVersion,
        };
        if (!string.IsNullOrWhiteSpace(reason))
            tags["iap.reason"] = reason!;
        if (!string.IsNullOrWhiteSpace(context?.Provider))
            tags["iap.provider"] = context!.Provider!;
        if (!string.IsNullOrWhiteSpace(context?.ProductId))
            tags["iap.sku"] = context!.ProductId!;
        if (!string.IsNullOrWhiteSpace(context?.RequestId))
            tags["iap.request_id"] = context!.RequestId!;
        if (!string.IsNullOrWhiteSpace(context?.Kind))
            tags["iap.kind"] = context!.Kind!;
        if (!string.IsNullOrWhiteSpace(context?.RequestStatus))
            tags["iap.request_status"] = context!.RequestStatus!;
        // The SKU lists are the only tags that get truncated, because they are joined lists whose
        // length grows with the catalogue.
        if (!string.IsNullOrWhiteSpace(context?.SkusAvailable))
            tags["iap.skus_available"] = TruncateTagValue(context!.SkusAvailable!);
        if (!string.IsNullOrWhiteSpace(context?.SkusUnavailable))
            tags["iap.skus_unavailable"] = TruncateTagValue(context!.SkusUnavailable!);
        // Numbers use the invariant culture, so the same value never shows up under different
        // separators depending on device locale.
        if (context?.ElapsedMs is { } elapsedMs)
            tags["iap.elapsed_ms"] = elapsedMs.ToString(CultureInfo.InvariantCulture);
        if (context?.InForeground is { } inForeground)
            tags["iap.in_foreground"] = inForeground ? "true" : "false";
        if (context?.ForegroundTransitions is { } foregroundTransitions)
            tags["iap.foreground_transitions"] = foregroundTransitions.ToString(CultureInfo.InvariantCulture);
        if (!string.IsNullOrWhiteSpace(context?.LastStoreCallback))
            tags["iap.last_store_callback"] = context!.LastStoreCallback!;
        if (context?.PendingRequests is { } pendingRequests)
            tags["iap.pending_requests"] = pendingRequests.ToString(CultureInfo.InvariantCulture);
        return tags;
    }

    private static string TruncateTagValue(string value)
    {
        if (value.Length <= MaxTagValueLength)
            return value;
        // The marker counts toward the limit, so a truncated value is exactly MaxTagValueLength
        // characters: 188 characters of the original plus the 12-character marker, 200 in total.
        var slice = MaxTagValueLength - TruncationMarker.Length;
        return string.Concat(value.AsSpan(0, slice), TruncationMarker);
    }

    /// <summary>
    /// Grouping depends only on category, provider, step and reason, never on the SKU, request ID
    /// or timing, so repeats of one failure land in the same group across products and requests.
    /// </summary>
    private static IReadOnlyList<string> Fingerprint(
        string step,
        string? reason,
        string? provider) =>
        [
            BreadcrumbCategory,
            string.IsNullOrEmpty(provider) ? "unknown" : provider!,
            step,
            reason!,
        ];

    /// <summary>
    /// Null, empty and whitespace-only input all become "unknown".
    /// </summary>
    private static string Normalize(string? value) =>
        string.IsNullOrWhiteSpace(value) ? "unknown" : value!;
}

/// <summary>
/// No-op implementation for older previews and tests that only cover purchase
/// flow outcomes. Production app shells should inject a real diagnostics
/// implementation.
/// </summary>
public sealed class NullIapDiagnostics : IIapDiagnostics
{
    /// <summary>
    /// Stateless, so one shared instance serves every caller.
    /// </summary>
    public static readonly NullIapDiagnostics Instance = new();

    public void Trail(
        string step,
        string message,
        IapDiagnosticContext? context = null)
    {
    }

    public Task CaptureAsync(
        string step,
        string reason,
        string message,
        IapDiagnosticLevel level = IapDiagnosticLevel.Error,
        IapDiagnosticContext? context = null) =>
        Task.CompletedTask;
}

/// <summary>
/// Lifecycle signal used by IAP diagnostics to explain timeout races when
/// the app backgrounds while a native purchase sheet is pending.
/// </summary>
public interface IAppForegroundState
{
    bool IsInForeground { get; }

    /// <summary>
    /// Cumulative count of foreground transitions since process start. The
    /// activation event resets the native IAP watchdog but does not change
    /// <see cref="IsInForeground"/>, so foreground-only charge attempts need
    /// an edge detector to notice deactivate/reactivate cycles.
    /// </summary>
    long TransitionCount => 0;
}

/// <summary>
/// Test and fallback default: callers that do not own an app lifecycle are
/// treated as foreground so IAP behavior remains unchanged.
/// </summary>
public sealed class AlwaysForegroundState : IAppForegroundState
{
    public static readonly AlwaysForegroundState Instance = new();

    /// <summary>
    /// Always true, so callers using this default never observe a backgrounded app.
    /// </summary>
    public bool IsInForeground => true;
}
