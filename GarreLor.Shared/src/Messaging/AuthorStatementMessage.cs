using GarreLor.Shared.Messaging;

namespace GarreLor.Shared.Messaging;

/// <summary>
/// One merged statement/payout queue item for an exact author and billing month.
/// </summary>
/// <param name="AuthorId">Exact author account to settle.</param>
/// <param name="Year">Calendar year.</param>
/// <param name="Month">Calendar month.</param>
public sealed record AuthorStatementMessage(
    int AuthorId,
    int Year,
    int Month);
