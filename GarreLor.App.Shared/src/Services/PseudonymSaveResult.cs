using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// Outcome of a pseudonym save (create or rename) against the API. Separates
/// the happy path from the three failure families the callers care about:
/// an SSR prerender attempt, a transport blip, and an expected refusal the
/// user needs to see (taken slug, profanity filter, limit reached).
///
/// <para><see cref="StatusCode"/> is kept for diagnostics; callers decide what
/// to do with the outcome from <see cref="Failure"/>.</para>
/// </summary>
public sealed record PseudonymSaveResult(
    bool Succeeded,
    PseudonymDto? Dto,
    int StatusCode,
    string? Error,
    PseudonymSaveFailure Failure)
{
    /// <summary>
    /// Failure is always None here, and Error stays null, so callers can branch on Failure alone.
    /// </summary>
    public static PseudonymSaveResult Success(PseudonymDto dto, int statusCode)
        => new(true, dto, statusCode, null, PseudonymSaveFailure.None);

    /// <summary>A 4xx the service returned on purpose; <paramref name="error"/> is its code.</summary>
    public static PseudonymSaveResult Refused(int statusCode, string? error)
        => new(false, null, statusCode, error, Classify(statusCode, error));

    /// <summary>No usable response: handler unavailable during SSR, timeout, dropped connection.</summary>
    public static PseudonymSaveResult TransportFailure()
        => new(false, null, 0, null, PseudonymSaveFailure.Transport);

    /// <summary>
    /// Status 0 marks that no response was read, which keeps this apart from a refusal that carries
    /// a real status code.
    /// </summary>
    public static PseudonymSaveResult Unexpected()
        => new(false, null, 0, null, PseudonymSaveFailure.Other);

    /// <summary>True when the problem is something the author needs to act on, not a retryable blip.</summary>
    public bool IsExpectedRefusal => Failure is
        PseudonymSaveFailure.SlugTaken
        or PseudonymSaveFailure.NameRejected
        or PseudonymSaveFailure.LimitReached
        or PseudonymSaveFailure.InvalidSlug
        or PseudonymSaveFailure.LegalNameRequired;

    /// <summary>
    /// The error code wins over the status code, so a 403 carrying "limit_reached" is LimitReached,
    /// not Unauthorized; an unknown or null code falls back to the status, and only 401 and 403
    /// become Unauthorized.
    /// </summary>
    public static PseudonymSaveFailure Classify(int statusCode, string? error)
        => error switch
        {
            "legal_name_required" => PseudonymSaveFailure.LegalNameRequired,
            "slug_taken" => PseudonymSaveFailure.SlugTaken,
            "limit_reached" => PseudonymSaveFailure.LimitReached,
            "invalid_slug" => PseudonymSaveFailure.InvalidSlug,
            "name_rejected" => PseudonymSaveFailure.NameRejected,
            _ => statusCode is 401 or 403 ? PseudonymSaveFailure.Unauthorized : PseudonymSaveFailure.Other,
        };
}
