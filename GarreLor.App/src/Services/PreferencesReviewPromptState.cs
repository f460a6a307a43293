/*
 * Stores review-prompt counts, versions and timestamps in MAUI Preferences, each under its own key
 * starting with review.prompt. Each read falls back to a default of 0 or null, and each write
 * swallows failures, so storage errors never reach the caller. Setting a string or time to null
 * removes its key instead of storing a value.
 */
using GarreLor.App.Shared.Services;

namespace GarreLor.App.Services;

public sealed class PreferencesReviewPromptState : IReviewPromptState
{
    const string Prefix = "review.prompt.";

    public int PositiveEventCount { get => Get($"{Prefix}positiveEventCount", 0); set => Set($"{Prefix}positiveEventCount", value); }

    public int CleanOpenCount { get => Get($"{Prefix}cleanOpenCount", 0); set => Set($"{Prefix}cleanOpenCount", value); }

    public string? LastPromptVersion { get => GetString($"{Prefix}lastPromptVersion"); set => SetString($"{Prefix}lastPromptVersion", value); }

    public string? CompletedForVersion { get => GetString($"{Prefix}completedForVersion"); set => SetString($"{Prefix}completedForVersion", value); }

    public DateTimeOffset? FirstLaunchUtc { get => GetTime($"{Prefix}firstLaunchUtc"); set => SetTime($"{Prefix}firstLaunchUtc", value); }

    public DateTimeOffset? LastPromptUtc { get => GetTime($"{Prefix}lastPromptUtc"); set => SetTime($"{Prefix}lastPromptUtc", value); }

    static int Get(string k, int d)
    {
        // A failing read returns the caller's default, so a broken store reads both counts as 0.
        try { return Preferences.Default.Get(k, d); } catch { return d; }
    }

    static void Set(string k, int v)
    {
        try { Preferences.Default.Set(k, v); } catch { }
    }

    static string? GetString(string k)
    {
        try { return Preferences.Default.Get<string?>(k, null); } catch { return null; }
    }

    static void SetString(string k, string? v)
    {
        try { if (v is null) Preferences.Default.Remove(k); else Preferences.Default.Set(k, v); } catch { }
    }

    static DateTimeOffset? GetTime(string k)
    {
        try
        {
            var ticks = Preferences.Default.Get(k, 0L);
            // A missing key reads as 0 ticks and maps to null. A stored value is rebuilt with a
            // zero offset, because it was saved as UTC.
            return ticks == 0 ? null : new DateTimeOffset(ticks, TimeSpan.Zero);
        }
        catch { return null; }
    }

    static void SetTime(string k, DateTimeOffset? v)
    {
        // Converts to UTC before taking ticks, so 10:00 at +02:00 is stored as 08:00 UTC and reads
        // back as 08:00 with a zero offset.
        try { if (v is null) Preferences.Default.Remove(k); else Preferences.Default.Set(k, v.Value.ToUniversalTime().Ticks); } catch { }
    }
}
