using System.Text.Json.Serialization;

namespace GarreLor.Shared.DTOs.RevenueShare;

/// <summary>
/// Response for closing an author's account. AbsorbedCents is the EUR
/// cents the author forfeited at close. ClosureReason echoes the
/// reason back to the admin UI.
/// </summary>
public sealed record CloseAuthorAccountResponse(
    [property: JsonPropertyName("authorId")]      int AuthorId,
    [property: JsonPropertyName("absorbedCents")] long AbsorbedCents,
    [property: JsonPropertyName("closureReason")] string ClosureReason);
