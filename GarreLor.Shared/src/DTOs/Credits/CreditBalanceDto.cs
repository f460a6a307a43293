/*
 * Carries a credit balance together with a list of recent ledger entries.
 */
using System.Collections.Generic;

namespace GarreLor.Shared.DTOs.Credits;

public sealed record CreditBalanceDto(
    long Balance,
    IReadOnlyList<CreditLedgerEntryDto> Recent
);
