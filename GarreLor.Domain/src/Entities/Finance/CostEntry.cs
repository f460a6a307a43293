using System;

namespace GarreLor.Domain.Entities.Finance;

/// <summary>
/// One costing line for a month: category, description, the bill's currency, the
/// gross/discount/net amounts in that currency with the FX rate, the EUR triple, and the
/// business-share <see cref="AllocationPercent"/>. A line may be linked to the supplier
/// invoice it was booked from.
/// </summary>
public class CostEntry : BaseEntity
{
    /// <summary>
    /// Month the cost is booked to.
    /// </summary>
    public DateOnly PeriodMonth { get; set; }
    public string Category { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public CostSource Source { get; set; }

    /// <summary>Freeform label #1 — nullable.</summary>
    public string? Dimension1 { get; set; }

    /// <summary>Freeform label #2 — nullable.</summary>
    public string? Dimension2 { get; set; }
    /// <summary>
    /// Currency of the *Minor amounts; defaults to EUR.
    /// </summary>
    public string Currency { get; set; } = "EUR";
    /// <summary>
    /// Minor units of Currency; the *EurCents fields hold the same amounts converted with
    /// FxRateToEur.
    /// </summary>
    public long GrossAmountMinor { get; set; }
    public long DiscountAmountMinor { get; set; }
    public long NetAmountMinor { get; set; }
    /// <summary>
    /// Null when no conversion rate was recorded.
    /// </summary>
    public decimal? FxRateToEur { get; set; }
    public long GrossEurCents { get; set; }
    public long DiscountEurCents { get; set; }
    public long NetEurCents { get; set; }
    /// <summary>
    /// Business share in percent; 100 means the whole cost is business.
    /// </summary>
    public decimal AllocationPercent { get; set; } = 100m;
    public CostProvenance Provenance { get; set; }
    /// <summary>
    /// Key for matching re-imported lines to the existing row.
    /// </summary>
    public string ExternalKey { get; set; } = string.Empty;
    /// <summary>
    /// Set when this line was booked from a supplier invoice; such lines are that invoice's
    /// CoveredCostEntries.
    /// </summary>
    public int? InvoicedOnInvoiceId { get; set; }
    public SupplierInvoice? InvoicedOnInvoice { get; set; }
}
