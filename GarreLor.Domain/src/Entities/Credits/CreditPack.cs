namespace GarreLor.Domain.Entities.Credits;

/// <summary>
/// Catalogue row for a one-off credit bundle ("100 credits for €5").
/// Provider product IDs are nullable until filled in.
/// </summary>
public sealed class CreditPack
{
    /// <summary>
    /// Primary key.
    /// </summary>
    public int Id { get; set; }

    /// <summary>Stable slug, e.g. <c>starter-100</c>.</summary>
    public string PackId { get; set; } = string.Empty;

    /// <summary>
    /// Credits granted by one purchase of the pack.
    /// </summary>
    public long Credits { get; set; }

    /// <summary>Displayed price (cents).</summary>
    public int DisplayPriceCents { get; set; }

    /// <summary>ISO-4217 currency code (e.g. <c>USD</c>).</summary>
    public string Currency { get; set; } = string.Empty;

    /// <summary>Stripe Price ID (<c>price_…</c>).</summary>
    public string? StripePriceId { get; set; }

    /// <summary>Apple App Store product ID.</summary>
    public string? AppleProductId { get; set; }

    /// <summary>Google Play SKU.</summary>
    public string? GoogleProductId { get; set; }

    /// <summary>Amazon Appstore consumable ID.</summary>
    public string? AmazonProductId { get; set; }

    /// <summary>Samsung Galaxy Store product ID.</summary>
    public string? SamsungProductId { get; set; }

    /// <summary>
    /// Only active packs should be offered; inactive ones stay in the catalogue for history.
    /// </summary>
    public bool IsActive { get; set; }

    /// <summary>
    /// Sort position in the pack list.
    /// </summary>
    public int DisplayOrder { get; set; }
}
