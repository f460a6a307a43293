using System;

namespace GarreLor.Domain.Entities.Credits;

/// <summary>
/// Row in <c>CreditLedgerEntries</c>. Records every debit / top-up / reversal /
/// bonus that lands on an author's wallet.
/// </summary>
public sealed class CreditLedgerEntry
{
    /// <summary>
    /// The id is generated client-side at construction, so a reversal can reference it before the
    /// row is saved.
    /// </summary>
    public Guid Id { get; set; } = Guid.NewGuid();

    /// <summary>
    /// Wallet owner.
    /// </summary>
    public int AuthorId { get; set; }

    /// <summary>
    /// When the entry took effect.
    /// </summary>
    public DateTime OccurredAtUtc { get; set; }

    /// <summary>
    /// Type of entry; the Reversal type also sets ReversesEntryId.
    /// </summary>
    public CreditEntryType Type { get; set; }

    /// <summary>
    /// Signed amount. Top-ups / grants are positive; debits are negative.
    /// </summary>
    public long AmountCredits { get; set; }

    /// <summary>
    /// Wallet balance after this entry.
    /// </summary>
    public long BalanceAfter { get; set; }

    /// <summary>
    /// Audit-trail prose describing the entry.
    /// </summary>
    public string Reason { get; set; } = string.Empty;

    /// <summary>
    /// Set on <see cref="CreditEntryType.Reversal"/> rows only — points to
    /// the original entry being inverted.
    /// </summary>
    public Guid? ReversesEntryId { get; set; }

    /// <summary>
    /// External idempotency key from the payment provider.
    /// </summary>
    public string? ExternalRef { get; set; }
}
