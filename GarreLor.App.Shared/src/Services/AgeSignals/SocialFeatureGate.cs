namespace GarreLor.App.Shared.Services.AgeSignals;

/// <summary>
/// <see cref="ISocialFeatureGate"/> wired to the store age signal.
/// </summary>
public sealed class SocialFeatureGate : ISocialFeatureGate
{
    private IStoreAgeSignal _signal;
    public SocialFeatureGate(IStoreAgeSignal signal) { _signal = signal; }
    /// <summary>True once the signal has resolved and is not <see cref="StoreAgeBracket.Under13"/>.</summary>
    public bool SocialEnabled => _signal.HasResolved && _signal.Bracket != StoreAgeBracket.Under13;
    /// <summary>True when the signal resolved to <see cref="StoreAgeBracket.Under13"/>.</summary>
    public bool KnownUnder13 => _signal.Bracket == StoreAgeBracket.Under13;
    public event Action Changed { add { _signal.Changed += value; } remove { _signal.Changed -= value; } }
    /// <summary>
    /// Resolves only when not yet resolved; later updates come from auth-change re-resolution.
    /// </summary>
    public Task EnsureResolvedAsync() => _signal.HasResolved ? Task.CompletedTask : _signal.ResolveAsync();
}
