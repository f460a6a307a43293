using System.Text.Json.Serialization;

namespace GarreLor.Shared.DTOs.RevenueShare;

/// <summary>
/// Request body for closing an author's account. Carries the
/// justification string the admin must provide.
/// </summary>
public sealed record CloseAuthorAccountRequest(
    [property: JsonPropertyName("reason")] string Reason);
