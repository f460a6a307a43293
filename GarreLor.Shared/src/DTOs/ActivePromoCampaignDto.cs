namespace GarreLor.Shared.DTOs;

/// <summary>
/// One live, signup-bound promo campaign worth showing on a public-facing
/// surface (marketing landing, signup page). <see cref="PercentOff"/> is
/// "x% off" — emit it directly. <see cref="DurationMonths"/> is the
/// translatable suffix tail: 0 → "once", 1 → "for the first month", n &gt;= 2 →
/// "for the first {n} months".
/// </summary>
public sealed record ActivePromoCampaignDto(
    string Code,
    int PercentOff,
    int DurationMonths,
    DateTime EndUtc,
    string InfoTitleEn,
    string? InfoTitleDe,
    string InfoBodyEn,
    string? InfoBodyDe);
