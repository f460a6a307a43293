namespace GarreLor.Domain.Entities;

/// <summary>
/// A partner subscription-discount promo. The
/// backend mints a real Stripe coupon + promotion code (Stripe Standard), caps
/// the window by pinning the promotion code's EXPIRY to EndUtc (the coupon's
/// duration_in_months governs HOW LONG the discount lasts, never whether it
/// applies), and surfaces the code at checkout with an auto-applied
/// discounts[] override. See <c>SubscriptionDiscountResolver</c> and
/// <c>SubscriptionPromoCheckout</c> — the apply + create-time re-apply
/// guards live there.
///
/// Active-promo selection is "enabled AND now in [Start,End) — first match
/// wins", with ID order the deterministic tie-break for overlapping windows.
/// UA and iOS/Android rows are independently evaluated; the iOS/Android
/// window unions in the UTC cutoff baked in ProductIds — no separate window
/// is needed. Disabling or ending a promo stops checkout but NEVER revokes a
/// paid, discounted subscription. The render-target fields (banner flag, InfoBox
/// copy, persisted Stripe ids) are wired for the InfoBox and for transfer +
/// render sync).
/// </summary>
public class PromoCampaign : BaseEntity
{
    /// <summary>Unique promotion-code string checkout validates against. No global trim/upper — handler/domain poses trim.</summary>
    public string Code { get; set; } = string.Empty;

    /// <summary>Independent admin switch; atop the derived per-platform window.</summary>
    public bool Enabled { get; set; } = true;

    /// <summary>1..100 discount percentage minted on Stripe via percent_off.</summary>
    public int PercentOff { get; set; }

    /// <summary>
    /// Stripe coupon duration_in_months (1..36). Admin-chosen per promo —
    /// partner deals that later shrink legal lifetimes later get a different
    /// value on the NEXT promo without migration (roadmap).
    /// </summary>
    public int DurationMonths { get; set; }

    /// <summary>Window start, inclusive, UTC (selection interval [Start,End)).</summary>
    public DateTime StartUtc { get; set; }

    /// <summary>
    /// Window end, exclusive, UTC. Capped on Stripe by the promotion-code
    /// EXPIRY (not by the coupon's duration_in_months), so an active or
    /// just-past-expiry promo can still finish the deal a customer opened
    /// inside the window (they may complete Stripe checkout up to ~24h after
    /// the promotion-code expiry).
    /// </summary>
    public DateTime EndUtc { get; set; }

    /// <summary>
    /// Platform this promo applies to; each platform's rows are selected independently.
    /// </summary>
    public PromoCampaignPlatform Platform { get; set; }

    /// <summary>Render-sync trigger for <c>shared/promoinfo.js</c> (InfoBox copy).</summary>
    public bool ShowInfoBox { get; set; }

    // Shared DB-sourced copy for the website promo card and native ATT InfoBox.
    // Selected fully active promo wins with deterministic tie-break (latest Start, then ID).

    /// <summary>English title for the website promo card and mobile InfoBox; NULL/empty keeps the resource fallback.</summary>
    public string? InfoTitleEn { get; set; }

    /// <summary>German title for the website promo card and mobile InfoBox; NULL/empty keeps the resource fallback.</summary>
    public string? InfoTitleDe { get; set; }

    /// <summary>English body for the website promo card and mobile InfoBox; NULL/empty keeps the resource fallback.</summary>
    public string? InfoBodyEn { get; set; }

    /// <summary>German body for the website promo card and mobile InfoBox; NULL/empty keeps the resource fallback.</summary>
    public string? InfoBodyDe { get; set; }

    // Persisted after Stripe provisioning for the orphan rollback and verified render sync.

    /// <summary>Stripe coupon id persisted after UA provisioning. NULL while provisioning or sync is unfinished.</summary>
    public string? StripeCouponId { get; set; }

    /// <summary>Stripe promotion-code id persisted after UA provisioning. NULL while provisioning or sync is unfinished.</summary>
    public string? StripePromotionCodeId { get; set; }

    /// <summary>Set when UA provisioning and the shared/native render pair sync are verified; NULL never selects.</summary>
    public DateTime? SyncedAtUtc { get; set; }
}
