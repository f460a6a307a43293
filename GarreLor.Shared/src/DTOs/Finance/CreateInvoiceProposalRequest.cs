/*
 * Asks for an invoice proposal covering a month range, a VAT rate and an invoice number.
 */
using System;

namespace GarreLor.Shared.DTOs.Finance;

public sealed record CreateInvoiceProposalRequest(
    DateOnly FromMonth,
    DateOnly ToMonth,
    string InvoiceNumber,
    decimal VatPercent
);
