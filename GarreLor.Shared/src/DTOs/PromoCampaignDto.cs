/*
 * Immutable records carry promo campaign data in three shapes: a full view, a create request and
 * an update request.
 */
namespace GarreLor.Shared.DTOs;

/// <summary>
/// The Stripe ids and SyncedAtUtc are nullable, so a campaign can be represented without them.
/// </summary>
public sealed record PromoCampaignDto(
    int Id,
    string Code,
    string Platform,
    int PercentOff,
    int DurationMonths,
    DateTime StartUtc,
    DateTime EndUtc,
    bool Enabled,
    bool ShowInfoBox,
    string InfoTitleEn,
    string InfoTitleDe,
    string InfoBodyEn,
    string InfoBodyDe,
    string? StripeCouponId,
    string? StripePromotionCodeId,
    DateTime? SyncedAtUtc);

/// <summary>
/// Omits Id, Enabled and all Stripe fields.
/// </summary>
public sealed record CreatePromoCampaignDto(
    string Code,
    string Platform,
    int PercentOff,
    int DurationMonths,
    DateTime StartUtc,
    DateTime EndUtc,
    bool ShowInfoBox,
    string InfoTitleEn,
    string InfoTitleDe,
    string InfoBodyEn,
    string InfoBodyDe);

/// <summary>
/// Has no Code, Platform, PercentOff or DurationMonths, so this shape cannot carry changes to them.
/// </summary>
public sealed record UpdatePromoCampaignDto(
    bool Enabled,
    DateTime StartUtc,
    DateTime EndUtc,
    bool ShowInfoBox,
    string InfoTitleEn,
    string InfoTitleDe,
    string InfoBodyEn,
    string InfoBodyDe);
