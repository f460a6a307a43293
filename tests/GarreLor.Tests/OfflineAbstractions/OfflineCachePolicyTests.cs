/*
 * Tests the offline cache policy: pinning by source, last-read preservation, source retention on
 * re-cache, and selecting auto entries to evict.
 */
using GarreLor.Offline.Abstractions;

namespace GarreLor.Tests.OfflineAbstractions;

public class OfflineCachePolicyTests
{
    /// <summary>
    /// Bundled and explicit entries are pinned, and only bundled entries keep an existing last-read
    /// time.
    /// </summary>
    [Theory]
    [InlineData(OfflineCacheSource.Auto, false, false)]
    [InlineData(OfflineCacheSource.Bundled, true, true)]
    [InlineData(OfflineCacheSource.Explicit, true, false)]
    public void Pinning_and_last_read_preservation_follow_the_source(
        OfflineCacheSource source, bool pinned, bool preservesLastRead)
    {
        Assert.Equal(pinned, OfflineCachePolicy.IsPinned(source));
        Assert.Equal(preservesLastRead, OfflineCachePolicy.PreservesExistingLastRead(source));
    }

    /// <summary>
    /// Sources rank Auto, then Bundled, then Explicit. The higher of the existing and incoming
    /// sources is kept, and with no existing row the incoming source is used.
    /// </summary>
    [Theory]
    [InlineData(null, OfflineCacheSource.Auto, OfflineCacheSource.Auto)]
    [InlineData(OfflineCacheSource.Explicit, OfflineCacheSource.Auto, OfflineCacheSource.Explicit)]
    [InlineData(OfflineCacheSource.Explicit, OfflineCacheSource.Bundled, OfflineCacheSource.Explicit)]
    [InlineData(OfflineCacheSource.Bundled, OfflineCacheSource.Auto, OfflineCacheSource.Bundled)]
    [InlineData(OfflineCacheSource.Auto, OfflineCacheSource.Bundled, OfflineCacheSource.Bundled)]
    [InlineData(OfflineCacheSource.Bundled, OfflineCacheSource.Explicit, OfflineCacheSource.Explicit)]
    public void Retain_never_downgrades_the_source(
        OfflineCacheSource? existing, OfflineCacheSource incoming, OfflineCacheSource expected) =>
        Assert.Equal(expected, OfflineCachePolicy.Retain(existing, incoming));

    [Fact]
    public void SelectForEviction_drops_least_recently_read_auto_rows_only()
    {
        var t0 = new DateTimeOffset(2025, 1, 1, 0, 0, 0, TimeSpan.Zero);
        CachedStoryRecord Row(int id, OfflineCacheSource source, int minutes) => new(
            id, $"s{id}", "en", "{}", source, OfflineCachePolicy.IsPinned(source), t0, t0.AddMinutes(minutes));

        var all = new[]
        {
            Row(1, OfflineCacheSource.Auto, 10),
            Row(2, OfflineCacheSource.Auto, 30),
            Row(3, OfflineCacheSource.Bundled, 0),
            Row(4, OfflineCacheSource.Auto, 20),
            Row(5, OfflineCacheSource.Explicit, 1),
            Row(6, OfflineCacheSource.Auto, 5),
        };

        // Among autos 6, 1, 4 and 2, read at minutes 5, 10, 20 and 30, the newest is kept with a
        // limit of 1, and the rest come back newest first. A negative limit acts as zero, so every
        // auto entry is evicted. The premium limit is at least four, so nothing is evicted.
        Assert.Equal(new[] { 4, 1, 6 }, OfflineCachePolicy.SelectForEviction(all, 1));
        Assert.Equal(new[] { 2, 4, 1, 6 }, OfflineCachePolicy.SelectForEviction(all, -3));
        Assert.Empty(OfflineCachePolicy.SelectForEviction(all, OfflineCachePolicy.PremiumMaxAutoEntries));
    }
}
