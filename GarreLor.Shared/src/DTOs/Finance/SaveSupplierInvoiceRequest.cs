/*
 * Carries a supplier invoice to save, including its billing period and payment state.
 */
using System;

namespace GarreLor.Shared.DTOs.Finance;

/// <summary>
/// Money fields are whole euro cents as long, so 12.50 EUR is 1250.
/// </summary>
public sealed record SaveSupplierInvoiceRequest(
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
    string Description
);
