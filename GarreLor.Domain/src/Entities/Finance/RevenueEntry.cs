using System;

namespace GarreLor.Domain.Entities.Finance;

/// <summary>
/// One month's revenue for one payment source. Matched by <c>ExternalKey</c> so a
/// re-pull updates the existing row. Amounts are EUR cents.
/// </summary>
public class RevenueEntry : BaseEntity
{
    /// <summary>
    /// Month the revenue belongs to.
    /// </summary>
    public DateOnly PeriodMonth { get; set; }
    public RevenueSource Source { get; set; }
    public long GrossEurCents { get; set; }
    public long ProviderFeeEurCents { get; set; }
    /// <summary>
    /// Stored separately from GrossEurCents and ProviderFeeEurCents; nothing here derives one from
    /// the others.
    /// </summary>
    public long NetEurCents { get; set; }
    public CostProvenance Provenance { get; set; }
    /// <summary>
    /// Re-pull match key; an existing row with this key is updated instead of duplicated.
    /// </summary>
    public string ExternalKey { get; set; } = string.Empty;
    public string? Notes { get; set; }
}
