namespace GarreLor.App.Shared.Services.AgeSignals;

/// <summary>
/// Unknown is the default value (0), so an uninitialized bracket reads as Unknown.
/// </summary>
public enum StoreAgeBracket
{
    /// <summary>Not yet resolved, platform cannot answer, or API/network failure.</summary>
    Unknown,
    /// <summary>The store is certain this account is under 13. Never used to GRANT anything — only to limit.</summary>
    Under13,
    /// <summary>The store has settled the account age and it is 13 or older. Never grants a surface.</summary>
    AgedUp,
}

/// <summary>
/// The platform's independent statement of whether the account is
/// certainly under 13. Optional negative evidence only:
/// <see cref="StoreAgeBracket.Under13"/> may remove surfaces;
/// <see cref="StoreAgeBracket.AgedUp"/> and <see cref="StoreAgeBracket.Unknown"/>
/// never grant or restore any surface.
/// </summary>
public interface IStoreAgeSignal
{
    StoreAgeBracket Bracket { get; }

    /// <summary>True once <see cref="ResolveAsync"/> has completed at least once.</summary>
    bool HasResolved { get; }

    /// <summary>Fires when <see cref="Bracket"/> changes or on the first resolution.</summary>
    event Action Changed;

    /// <summary>
    /// Resolves the bracket through the platform API. Concurrent calls are
    /// serialized.
    /// </summary>
    Task ResolveAsync(CancellationToken ct = default);
}

/// <summary>
/// No-op <see cref="IStoreAgeSignal"/>: always <see cref="StoreAgeBracket.Unknown"/>
/// and reported as resolved.
/// </summary>
public sealed class NullStoreAgeSignal : IStoreAgeSignal
{
    /// <summary>
    /// Reports resolved so callers waiting on resolution proceed without a provider.
    /// </summary>
    public StoreAgeBracket Bracket => StoreAgeBracket.Unknown;
    public bool HasResolved => true;
    /// <summary>
    /// Changed never fires; subscriptions are ignored.
    /// </summary>
    public event Action? Changed { add { } remove { } }
    public Task ResolveAsync(CancellationToken ct = default) => Task.CompletedTask;
}

/// <summary>
/// No-op provider for platforms with no such API — always answers
/// <see cref="StoreAgeBracket.Unknown"/>.
/// </summary>
public sealed class NullStoreAgeSignalProvider : IStoreAgeSignalProvider
{
    public Task<StoreAgeBracket> QueryAsync(CancellationToken ct) =>
        Task.FromResult(StoreAgeBracket.Unknown);
}
