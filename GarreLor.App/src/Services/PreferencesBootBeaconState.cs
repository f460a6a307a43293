using GarreLor.App.Shared.Services;

namespace GarreLor.App.Services;

/// <summary>
/// MAUI <see cref="Preferences"/>-backed once-per-release boot-beacon marker. Device-local
/// telemetry state kept under its own telemetry key. Reads and writes never throw.
/// </summary>
public sealed class PreferencesBootBeaconState : IBootBeaconState
{
    internal const string Key = "telemetry.bootBeacon.lastRelease";

    /// <inheritdoc />
    public string? LastBeaconedRelease
    {
        get
        {
            try
            {
                // A read failure looks the same as no recorded release to the caller.
                return Preferences.Default.Get<string?>(Key, null);
            }
            catch
            {
                return null;
            }
        }
        set
        {
            try
            {
                // Assigning null removes the key rather than storing null. After that, reads
                // return null again through the default.
                if (value is null)
                {
                    Preferences.Default.Remove(Key);
                }
                else
                {
                    Preferences.Default.Set(Key, value);
                }
            }
            catch
            {
                // Best-effort: a write failure must never throw into the gate.
            }
        }
    }
}
