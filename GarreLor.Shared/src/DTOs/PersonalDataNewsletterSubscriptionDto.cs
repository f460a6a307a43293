/*
 * Carries one newsletter subscription: address, locale, three separate send flags and creation
 * time.
 */
namespace GarreLor.Shared.DTOs;

public sealed record PersonalDataNewsletterSubscriptionDto(
    string Email,
    string Locale,
    bool DailyEnabled,
    bool WeeklyEnabled,
    bool ReleaseNotesEnabled,
    DateTime CreatedAt);
