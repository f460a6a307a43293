namespace GarreLor.Domain.Entities.Credits;

/// <summary>Type of a credit ledger entry; a Reversal also sets ReversesEntryId.</summary>
public enum CreditEntryType
{
    Reversal,
}
