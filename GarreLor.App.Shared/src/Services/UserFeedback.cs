#nullable enable
using System.Collections.Generic;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// What the writer submitted in the report-a-problem form. Deliberately a small
/// value object: the platform-specific code attaches device/app/screenshot
/// context; this shape carries only what a human filled in.
/// </summary>
public sealed record UserFeedback(
    string Message,
    string? Name = null,
    string? Email = null,
    string? AssociatedEventId = null,
    IReadOnlyDictionary<string, string>? Tags = null);
