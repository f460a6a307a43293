/*
 * Checks the file blob store against a unique temporary root that Dispose deletes. It covers
 * saving, overwriting, reading, deleting, byte totals, backup exclusion and the refusal of paths
 * that resolve outside the root.
 */
using GarreLor.Offline;

namespace GarreLor.Tests.Offline;

public sealed class FileBlobStoreTests : IDisposable
{
    private readonly string _root = Path.Combine(Path.GetTempPath(), "garrelor-014-blobs-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        if (Directory.Exists(_root)) Directory.Delete(_root, recursive: true);
    }

    private sealed class RecordingExclusion : IBackupExclusion
    {
        public List<string> Paths { get; } = new();
        public void Exclude(string absolutePath) => Paths.Add(absolutePath);
    }

    [Fact]
    public async Task Save_writes_under_root_excludes_from_backup_and_delete_removes()
    {
        var exclusion = new RecordingExclusion();
        var blobs = new FileBlobStore(_root, exclusion);
        Assert.Equal(0L, blobs.GetTotalBytes());

        var saved = await blobs.SaveAsync("audio/1/2.mp3", new MemoryStream(new byte[] { 1, 2, 3 }));
        // A second save to the same path overwrites the first, so the total is 2 bytes. The
        // exclusion is recorded on every save, so it appears twice.
        await blobs.SaveAsync("audio/1/2.mp3", new MemoryStream(new byte[] { 9, 8 }));

        Assert.Equal(Path.Combine(_root, "audio", "1", "2.mp3"), saved);
        Assert.Equal(new[] { saved, saved }, exclusion.Paths);
        Assert.Equal(2L, blobs.GetTotalBytes());
        using (var read = blobs.OpenRead("audio/1/2.mp3"))
        {
            Assert.Equal(9, read.ReadByte());
        }

        blobs.Delete("audio/1/2.mp3");
        // Deleting a missing blob does not throw.
        blobs.Delete("audio/1/2.mp3");
        Assert.False(blobs.Exists("audio/1/2.mp3"));
    }

    [Theory]
    [InlineData("")]
    [InlineData("/etc/passwd")]
    [InlineData("../outside.bin")]
    [InlineData("a/../../outside.bin")]
    [InlineData(".")]
    public void Paths_outside_the_root_are_refused(string path)
    {
        var blobs = new FileBlobStore(Path.Combine(_root, "blobs"), new NoOpBackupExclusion());

        Assert.Throws<ArgumentException>(() => blobs.Exists(path));
        // The sibling directory shares the root's name as a prefix, so containment cannot be a
        // plain string-prefix check.
        Assert.Throws<ArgumentException>(() => blobs.Exists("../blobs2/x"));
    }
}
