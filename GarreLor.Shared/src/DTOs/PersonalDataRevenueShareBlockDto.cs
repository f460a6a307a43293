/*
 * Immutable record that groups revenue-related collections (payouts, balances, ad impressions and
 * conversions, tax filings, disputes and ledger adjustment proposals) into one value with a
 * retention notice.
 */
namespace GarreLor.Shared.DTOs;

public sealed record PersonalDataRevenueShareBlockDto(
    string RetentionNotice,
    PersonalDataPayoutAccountDto? PayoutAccount,
    IReadOnlyList<PersonalDataBalanceEntryDto> BalanceEntries,
    IReadOnlyList<PersonalDataPayoutBatchDto> PayoutBatches,
    IReadOnlyList<PersonalDataAdImpressionDto> AdImpressions,
    IReadOnlyList<PersonalDataAdImpressionFlaggedDto> FlaggedImpressions,
    IReadOnlyList<PersonalDataAdverticaConversionDto> AdverticaConversions,
    IReadOnlyList<PersonalDataAnnualTaxFilingDto> AnnualTaxFilings,
    IReadOnlyList<PersonalDataUsTaxFormDto> UsTaxForms,
    IReadOnlyList<PersonalDataAuthorDisputeDto> Disputes,
    IReadOnlyList<PersonalDataLedgerAdjustmentProposalDto> LedgerAdjustmentProposals);
