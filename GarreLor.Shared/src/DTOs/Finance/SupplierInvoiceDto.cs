/*
 * Immutable supplier invoice record; money amounts are long integers, and IsOverdue is passed in
 * rather than computed from DueDate here.
 */
namespace GarreLor.Shared.DTOs.Finance;

public sealed record SupplierInvoiceDto(
    int Id,
    string InvoiceNumber,
    DateOnly IssueDate,
    DateOnly? DueDate,
    DateOnly PeriodFromMonth,
    DateOnly PeriodToMonth,
    long NetEurCents,
    long VatEurCents,
    long GrossEurCents,
    string Status,
    DateOnly? PaidDate,
    long PaidAmountEurCents,
    string Description,
    bool IsOverdue);
