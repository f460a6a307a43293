/*
 * Implements the client telemetry contract by completing every call at once with
 * Task.CompletedTask, so callers that await breadcrumbs, messages, exceptions, user changes or
 * feedback go on without any event being recorded.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GarreLor.App.Shared.Services;

/// <summary>No-op <see cref="IClientTelemetry"/>: drops every event. Used by unit tests and as a safe default seam.</summary>
public sealed class NoOpClientTelemetry : IClientTelemetry
{
    public Task AddBreadcrumbAsync(string category, string message, TelemetryLevel level = TelemetryLevel.Info, IReadOnlyDictionary<string, object>? data = null)
        => Task.CompletedTask;

    public Task CaptureMessageAsync(TelemetryLevel level, string message, IReadOnlyDictionary<string, object>? tags = null)
        => Task.CompletedTask;

    public Task CaptureExceptionAsync(System.Exception exception, IReadOnlyDictionary<string, object>? tags = null)
        => Task.CompletedTask;

    /// <summary>
    /// Setting or clearing the user keeps no state, so a later capture call behaves the same either
    /// way.
    /// </summary>
    public Task SetUserAsync(string? sub, string? email = null) => Task.CompletedTask;

    public Task ClearUserAsync() => Task.CompletedTask;

    public Task CaptureFeedbackAsync(UserFeedback feedback) => Task.CompletedTask;
}
