using System;
using System.Collections.Generic;

namespace GarreLor.Domain.Entities.Finance;

/// <summary>
/// A supplier invoice. One row per invoice; its lines are <c>CostEntry</c> rows
/// with a non-null <c>InvoicedOnInvoiceId</c>.
/// </summary>
public class SupplierInvoice : BaseEntity
{
    /// <summary>Supplier's invoice number, verbatim.</summary>
    public string InvoiceNumber { get; set; } = string.Empty;
    /// <summary>
    /// Date the invoice was issued.
    /// </summary>
    public DateOnly IssueDate { get; set; }
    /// <summary>
    /// Null when the invoice names no due date.
    /// </summary>
    public DateOnly? DueDate { get; set; }

    /// <summary>
    /// First calendar month the invoice's cost covers.
    /// </summary>
    public DateOnly PeriodFromMonth { get; set; }

    /// <summary>Last calendar month covered (inclusive).</summary>
    public DateOnly PeriodToMonth { get; set; }

    /// <summary>
    /// EUR cents ex-VAT of the invoice.
    /// </summary>
    public long NetEurCents { get; set; }

    /// <summary>
    /// VAT in EUR cents; GrossEurCents is stored, not computed from Net and VAT.
    /// </summary>
    public long VatEurCents { get; set; }

    /// <summary>
    /// EUR cents including VAT.
    /// </summary>
    public long GrossEurCents { get; set; }

    /// <summary>
    /// What was paid, in EUR cents.
    /// </summary>
    public long PaidAmountEurCents { get; set; }

    /// <summary>
    /// Payment state; PaidDate and PaidAmountEurCents record the details.
    /// </summary>
    public InvoiceStatus Status { get; set; }

    /// <summary>
    /// Date the invoice was paid, if it has been.
    /// </summary>
    public System.DateOnly? PaidDate { get; set; }

    /// <summary>Human context line — nullable.</summary>
    public string? Description { get; set; }

    /// <summary>
    /// Cost lines linked back via CostEntry.InvoicedOnInvoiceId.
    /// </summary>
    public ICollection<CostEntry> CoveredCostEntries { get; set; } = new List<CostEntry>();
}
