namespace GarreLor.Shared.DTOs;

/// <summary>
/// A guest signup's consent to subscribe to the newsletter.
/// </summary>
public sealed record NewsletterSignupConsentDto(bool Subscribe);

/// <summary>
/// Whether a signed-in subscriber receives the Release Notes newsletter, and whether they have
/// made a decision about it.
/// </summary>
public sealed record ReleaseNotesPreferenceDto(bool Enabled, bool HasMadeDecision);

/// <summary>
/// Update of a signed-in subscriber's Release Notes preference.
/// </summary>
public sealed record ReleaseNotesPreferenceUpdateDto(bool Enabled);
