using System.Text.Json.Serialization;

namespace GarreLor.Shared.DTOs.RevenueShare;

/// <summary>
/// Request body for reopening a closed author account. Carries the
/// justification string the admin must provide.
/// </summary>
public sealed record ReopenAuthorAccountRequest(
    [property: JsonPropertyName("reason")] string Reason);
