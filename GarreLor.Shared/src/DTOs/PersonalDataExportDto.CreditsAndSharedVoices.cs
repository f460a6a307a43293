/*
 * Immutable records that group credit and shared-voice data into two blocks: one holds an optional
 * wallet balance plus ledger entries, the other holds owned listings, paid usages and a lifetime
 * earnings total.
 */
namespace GarreLor.Shared.DTOs;

public sealed record PersonalDataCreditsBlockDto(
    string RetentionNotice,
    long? WalletBalance,
    IReadOnlyList<PersonalDataCreditLedgerEntryDto> LedgerEntries);

/// <summary>
/// Each ledger entry pairs its credit amount with the resulting balance; ReversesEntryId and
/// ExternalRef may be null.
/// </summary>
public sealed record PersonalDataCreditLedgerEntryDto(
    Guid Id,
    DateTime OccurredAtUtc,
    string Type,
    long AmountCredits,
    long BalanceAfter,
    string Reason,
    Guid? ReversesEntryId,
    string? ExternalRef);

public sealed record PersonalDataSharedVoicesBlockDto(
    IReadOnlyList<PersonalDataOwnedListingDto> OwnedListings,
    IReadOnlyList<PersonalDataPaidUsageDto> PaidUsages,
    long LifetimeOwnerEarnings);

public sealed record PersonalDataOwnedListingDto(
    int Id,
    string Status,
    string Language,
    string DisplayName,
    DateTime? SharingConsentAcceptedAtUtc,
    int SharingConsentTextVersion);

public sealed record PersonalDataPaidUsageDto(
    int Id,
    int? SharedVoiceListingId,
    int StoryId,
    int CreditsCharged,
    string Status,
    DateTime ChargedAtUtc);
