namespace GarreLor.Shared.DTOs;

/// <summary>
/// A signed-in subscriber's Daily and Weekly Chronicle newsletter preferences, and whether they
/// have made a decision about them.
/// </summary>
public sealed record NewsletterPreferencesDto(
    bool DailyEnabled,
    bool WeeklyEnabled,
    bool HasMadeDecision = true);

/// <summary>
/// A signed-in subscriber's choice to opt in or out of the Daily Chronicle and/or the Weekly
/// Chronicle.
/// </summary>
public sealed record NewsletterPreferencesUpdateDto(
    bool DailyEnabled,
    bool WeeklyEnabled);
