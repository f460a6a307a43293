namespace GarreLor.App.Shared.Services;

/// <summary>Severity of a telemetry breadcrumb or message.</summary>
public enum TelemetryLevel
{
    Debug,
    Info,
    Warning,
    Error,
    Fatal,
}

/// <summary>
/// Client-side error and breadcrumb reporting, independent of the telemetry vendor.
/// </summary>
public interface IClientTelemetry
{
    Task AddBreadcrumbAsync(string category, string message, TelemetryLevel level = TelemetryLevel.Info, IReadOnlyDictionary<string, object?>? data = null);
    Task CaptureMessageAsync(TelemetryLevel level, string message, IReadOnlyDictionary<string, object?>? tags = null);
    Task CaptureExceptionAsync(Exception exception, IReadOnlyDictionary<string, object?>? tags = null);
    Task SetUserAsync(string? sub, string? email = null);
    Task ClearUserAsync();
    Task CaptureFeedbackAsync(UserFeedback feedback);
}
