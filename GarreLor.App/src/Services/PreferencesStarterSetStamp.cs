using GarreLor.App.Shared.Services.Offline;

namespace GarreLor.App.Services;

/// <summary>
/// MAUI <see cref="Preferences"/>-backed device-local stamp of the last completed starter-set
/// refresh. A missing value reads as <c>null</c>.
/// </summary>
public sealed class PreferencesStarterSetStamp : IStarterSetStamp
{
    private const string Key = "offline.starterSet.lastRefreshUtc";

    /// <inheritdoc />
    public DateTimeOffset? LastRefreshUtc
    {
        get
        {
            var ticks = Preferences.Default.Get(Key, 0L);
            // Zero ticks is the unset marker. The value comes back with a zero offset.
            return ticks == 0 ? null : new DateTimeOffset(ticks, TimeSpan.Zero);
        }
    }

    /// <inheritdoc />
    public void SetLastRefreshUtc(DateTimeOffset value)
    {
        // The offset is dropped after conversion: 12:00 +02:00 is stored as the ticks of 10:00
        // UTC. No try/catch here, so failures reach the caller.
        Preferences.Default.Set(Key, value.ToUniversalTime().Ticks);
    }
}
