using GarreLor.App.Shared.Services.Offline;

namespace GarreLor.App.Services;

/// <summary>
/// MAUI <see cref="Preferences"/>-backed device-local stamp of the last observed
/// <c>Reading:Website:ShowAuthoringToggle</c> value. Mirrors <see cref="PreferencesStarterSetStamp"/>:
/// a single private const <c>Preferences</c> key.
/// </summary>
public sealed class PreferencesAuthoringFlagStamp : IAuthoringFlagStamp
{
    /// <summary>
    /// ContainsKey separates "never stamped" (null) from a stored false. Unlike the other stores, a
    /// Preferences failure here reaches the caller.
    /// </summary>
    private const string Key = "offline.authoring.lastKnownEnabled";

    /// <inheritdoc />
    public bool? LastKnownEnabled =>
        Preferences.Default.ContainsKey(Key) ? Preferences.Default.Get<bool>(Key, defaultValue: false) : null;

    /// <inheritdoc />
    public void Set(bool enabled) => Preferences.Default.Set(Key, enabled);
}
