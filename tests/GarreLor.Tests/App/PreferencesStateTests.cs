/*
 * Exercises the Preferences-backed state classes against an in-memory IPreferences installed
 * through reflection. It also runs one offline audio store case against a real temporary folder.
 * The constructor installs a fresh store before every test and Dispose installs null afterwards,
 * so no test reads another's values. The shared collection keeps these tests from running
 * alongside other tests that change the same static Essentials state. A store that throws on every
 * call shows which states swallow storage errors and which pass them on.
 */
using System.Reflection;
using GarreLor.App.Services;
using Microsoft.Maui.Storage;

namespace GarreLor.Tests.App;

/// <summary>
/// The Preferences-backed states, over a Preferences store installed through MAUI's own (non-public) SetDefault seam,
/// as the host does: on plain net10.0 Preferences.Default otherwise throws.
/// </summary>
[Collection("MAUI Essentials")]
public sealed class PreferencesStateTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new class instance for each test, so each test starts with an empty
    /// dictionary.
    /// </summary>
    private readonly MemoryPreferences _store = new();

    public PreferencesStateTests() => Install(_store);

    /// <summary>
    /// Puts null back into the process-wide default slot, so a later test does not keep using this
    /// test's store.
    /// </summary>
    public void Dispose() => Install(null);

    /// <summary>
    /// SetDefault is non-public, so it is looked up by reflection. The null-forgiving operator
    /// means a missing method surfaces here as a NullReferenceException.
    /// </summary>
    private static void Install(IPreferences? preferences) =>
        typeof(Preferences).GetMethod("SetDefault", BindingFlags.Static | BindingFlags.NonPublic)!.Invoke(null, [preferences]);

    [Fact]
    public void ReviewPromptState_StoresInstantsAsUtc_AndNullRemovesTheKey()
    {
        var state = new PreferencesReviewPromptState();

        // 10:00 at +02:00 is 08:00 UTC. The getter returns that instant with a zero offset, not
        // with the offset the caller supplied.
        state.LastPromptUtc = new DateTimeOffset(2025, 3, 1, 10, 0, 0, TimeSpan.FromHours(2));
        state.PositiveEventCount = 3;

        Assert.Equal(new DateTimeOffset(2025, 3, 1, 8, 0, 0, TimeSpan.Zero), state.LastPromptUtc);
        Assert.Equal(TimeSpan.Zero, state.LastPromptUtc!.Value.Offset);
        // A brand-new instance reads 3, which shows the count lives in the store and not in the
        // object.
        Assert.Equal(3, new PreferencesReviewPromptState().PositiveEventCount);
        Assert.Null(state.FirstLaunchUtc);

        // Setting null removes the key instead of storing a null value, as the ContainsKey check
        // confirms.
        state.LastPromptUtc = null;
        Assert.Null(state.LastPromptUtc);
        Assert.False(_store.ContainsKey("review.prompt.lastPromptUtc"));
    }

    [Fact]
    public void ReviewPromptAndBootBeacon_SwallowStorageFailures_AndReadDefaults()
    {
        // Every call on this store throws IOException. Both states must absorb it, drop the write,
        // and read their defaults: 0 for the count and null for the strings.
        Install(new FailingPreferences());
        var review = new PreferencesReviewPromptState();
        var beacon = new PreferencesBootBeaconState();

        review.CleanOpenCount = 5;
        beacon.LastBeaconedRelease = "1.2.0";

        Assert.Equal(0, review.CleanOpenCount);
        Assert.Null(review.LastPromptVersion);
        Assert.Null(beacon.LastBeaconedRelease);
    }

    [Fact]
    public void BootBeaconState_KeepsTheStamp_AndNullClearsIt()
    {
        var beacon = new PreferencesBootBeaconState { LastBeaconedRelease = "1.2.0" };
        Assert.Equal("1.2.0", new PreferencesBootBeaconState().LastBeaconedRelease);

        beacon.LastBeaconedRelease = null;
        // Clearing the stamp removes its key from the store under the class's public Key.
        Assert.False(_store.ContainsKey(PreferencesBootBeaconState.Key));
        Assert.Null(beacon.LastBeaconedRelease);
    }

    [Fact]
    public void AuthoringFlagStamp_TellsNeverStampedFromStampedFalse_AndLetsFailuresThrough()
    {
        var stamp = new PreferencesAuthoringFlagStamp();
        // Null means never written. False after Set(false) is a distinct stored answer.
        Assert.Null(stamp.LastKnownEnabled);

        stamp.Set(false);
        Assert.False(stamp.LastKnownEnabled);

        // Unlike the review and beacon states, this stamp lets the storage failure reach the
        // caller.
        Install(new FailingPreferences());
        Assert.Throws<IOException>(() => stamp.Set(true));
    }

    [Fact]
    public void StarterSetStamp_StoresTheUtcInstant_AndZeroReadsAsUnset()
    {
        var stamp = new PreferencesStarterSetStamp();
        Assert.Null(stamp.LastRefreshUtc);

        // 12:00 at +02:00 must read back as 10:00 UTC with a zero offset.
        stamp.SetLastRefreshUtc(new DateTimeOffset(2025, 6, 1, 12, 0, 0, TimeSpan.FromHours(2)));

        Assert.Equal(new DateTimeOffset(2025, 6, 1, 10, 0, 0, TimeSpan.Zero), stamp.LastRefreshUtc);
        Assert.Equal(TimeSpan.Zero, stamp.LastRefreshUtc!.Value.Offset);
    }

    [Fact]
    public void ResumeStateStorage_RoundTripsUnderItsKey_AndDeleteForgets()
    {
        var storage = new PreferencesResumeStateStorage();
        storage.Write("""{"storyId":7}""");

        // Reading the store directly shows the JSON text is stored verbatim under the class's Key.
        Assert.Equal("""{"storyId":7}""", _store.Get<string?>(PreferencesResumeStateStorage.Key, null));
        Assert.Equal("""{"storyId":7}""", storage.Read());

        storage.Delete();
        Assert.Null(storage.Read());
    }

    /// <summary>
    /// Dictionary-backed store that ignores sharedName. Get casts the stored object to T, so
    /// reading a key as a different type than it was written with throws InvalidCastException.
    /// </summary>
    private sealed class MemoryPreferences : IPreferences
    {
        private readonly Dictionary<string, object?> _values = new();

        public bool ContainsKey(string key, string? sharedName = null) => _values.ContainsKey(key);

        public void Remove(string key, string? sharedName = null) => _values.Remove(key);

        public void Clear(string? sharedName = null) => _values.Clear();

        public void Set<T>(string key, T value, string? sharedName = null) => _values[key] = value;

        public T Get<T>(string key, T defaultValue, string? sharedName = null) =>
            _values.TryGetValue(key, out var value) ? (T)value! : defaultValue;
    }

    /// <summary>
    /// Models storage that is entirely unavailable. Every member, reads included, throws the same
    /// IOException.
    /// </summary>
    private sealed class FailingPreferences : IPreferences
    {
        public bool ContainsKey(string key, string? sharedName = null) => throw new IOException("storage unavailable");

        public void Remove(string key, string? sharedName = null) => throw new IOException("storage unavailable");

        public void Clear(string? sharedName = null) => throw new IOException("storage unavailable");

        public void Set<T>(string key, T value, string? sharedName = null) => throw new IOException("storage unavailable");

        public T Get<T>(string key, T defaultValue, string? sharedName = null) => throw new IOException("storage unavailable");
    }
}

/// <summary>The app head's offline audio store over the on-device offline database, Essentials installed as the runner does.</summary>
[Collection("MAUI Essentials")]
public sealed class OfflineAudioStoreTests
{
    [Fact]
    public async Task A_chapter_whose_download_record_cannot_be_written_is_reported_as_failed()
    {
        // The temporary app data folder is deleted with its contents in finally, whether the test
        // passes or fails.
        var appData = Directory.CreateTempSubdirectory("garrelor-offline-audio-");
        try
        {
            // Essentials is installed over the temporary folder before any store path is resolved.
            GarreLor.App.Runner.Essentials.Install(appData.FullName, AppContext.BaseDirectory);
            // A folder where the offline database file belongs: the blob is written, the record is not.
            Directory.CreateDirectory(MauiOfflineStorePaths.DatabasePathFor(""));
            var store = new MauiOfflineAudioStore(new GarreLor.App.Shared.Services.AuthStateService(), new MauiOfflineStorePaths(),
                new GarreLor.Offline.SqliteOfflineStoreFactory(), new GarreLor.Offline.NoOpBackupExclusion(),
                Microsoft.Extensions.Logging.Abstractions.NullLogger<MauiOfflineAudioStore>.Instance);

            // Any exception type is accepted. The test only requires that a failed record write is
            // not reported as a successful save.
            await Assert.ThrowsAnyAsync<Exception>(() => store.SaveChapterAsync(7, 11, new MemoryStream([1, 2, 3])));
        }
        finally
        {
            appData.Delete(recursive: true);
        }
    }
}
