using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace GarreLor.Offline;

/// <summary>
/// Streams downloaded media straight to disk under a single root directory.
/// </summary>
public sealed class FileBlobStore
{
    private IBackupExclusion _backupExclusion;
    private readonly string _root;

    public FileBlobStore(string rootPath, IBackupExclusion backupExclusion)
    {
        _backupExclusion = backupExclusion;
        // Normalised once so every containment check compares against the same absolute form.
        _root = Path.GetFullPath(rootPath);
    }

    public async Task<string> SaveAsync(
        string relativePath,
        Stream content,
        CancellationToken cancellationToken = default)
    {
        var absolute = ResolveWithinRoot(relativePath);
        var directory = Path.GetDirectoryName(absolute);
        // GetDirectoryName can return null or empty for a bare root path, and CreateDirectory
        // rejects those.
        if (!string.IsNullOrEmpty(directory))
        {
            Directory.CreateDirectory(directory);
        }

        // File.Create truncates any existing blob at this path, so a save overwrites in place. A
        // copy that fails midway leaves a partial file behind.
        await using (var file = File.Create(absolute))
        {
            await content.CopyToAsync(file, cancellationToken);
        }

        // Exclusion is applied only after the file is fully written and closed; a failed or
        // cancelled copy throws first and is never excluded.
        _backupExclusion.Exclude(absolute);
        return absolute;
    }

    public bool Exists(string relativePath)
    {
        return File.Exists(ResolveWithinRoot(relativePath));
    }

    public Stream OpenRead(string relativePath)
    {
        return File.OpenRead(ResolveWithinRoot(relativePath));
    }

    public void Delete(string relativePath)
    {
        // Deleting a path that does not exist is a no-op, but a path escaping the root still
        // throws.
        var absolute = ResolveWithinRoot(relativePath);
        if (File.Exists(absolute))
        {
            File.Delete(absolute);
        }
    }

    public long GetTotalBytes()
    {
        // A store that has never saved anything has no root folder yet, which counts as zero
        // bytes.
        if (!Directory.Exists(_root))
        {
            return 0L;
        }

        // Sums every file beneath the root, including partial files from interrupted saves.
        return Directory
            .EnumerateFiles(_root, "*", SearchOption.AllDirectories)
            .Sum(path => new FileInfo(path).Length);
    }

    private string ResolveWithinRoot(string relativePath)
    {
        if (string.IsNullOrWhiteSpace(relativePath))
        {
            throw new ArgumentException("A blob path is required.", nameof(relativePath));
        }

        // Path.Combine drops the root when the second argument is rooted, so a rooted path must be
        // refused before combining.
        if (Path.IsPathRooted(relativePath))
        {
            throw new ArgumentException(
                "Blob paths must be relative to the store root; got '" + relativePath + "'.",
                nameof(relativePath));
        }

        // GetFullPath collapses ".." segments, so "a/../../x" is checked by where it actually
        // lands, not by its text.
        var fullPath = Path.GetFullPath(Path.Combine(_root, relativePath));
        var rootWithSeparator = _root.EndsWith(Path.DirectorySeparatorChar)
            ? _root
            : _root + Path.DirectorySeparatorChar;

        // Appending the separator stops a sibling folder sharing the root's prefix from passing,
        // e.g. root "/data/blobs" would otherwise accept "/data/blobs2/x". It also rejects a path
        // that resolves to the root itself.
        if (!fullPath.StartsWith(rootWithSeparator, StringComparison.Ordinal))
        {
            throw new ArgumentException(
                "Blob path '" + relativePath + "' escapes the store root.",
                nameof(relativePath));
        }

        return fullPath;
    }
}

/// <summary>
/// Confirms the native SQLite engine is usable by opening a database file
/// and running a write and a read back.
///
/// Run it once at startup and surface the result; the caller decides what a
/// failure means (e.g. start unauthenticated with the archive disabled rather
/// than crashing before any error UI can render).
/// </summary>
public static class OfflineStoreSelfTest
{
    // A story id no real story can have (they start at 1), so an
    // exception path that somehow skips cleanup cannot collide with — and is
    // therefore never confused for — real cached content.
    internal const int ProbeStoryId = -1;

    /// <summary>
    /// Opens a scratch database in <paramref name="directoryPath"/>, runs a
    /// write and a read back, and reports what happened. Never throws.
    /// </summary>
    public static async Task<OfflineStoreSelfTestResult> RunAsync(
        string directoryPath,
        CancellationToken cancellationToken = default)
    {
        // A unique name per call so concurrent runs (or a test suite) cannot
        // clobber each other, and so a stale file left by a crash from an
        // earlier run cannot masquerade as a success.
        var databasePath = Path.Combine(directoryPath, $"selftest-{Guid.NewGuid():N}.db");

        // Everything from directory creation onward is inside the try so that any failure is
        // reported as a result instead of escaping.
        try
        {
            Directory.CreateDirectory(directoryPath);

            var probe = new Abstractions.CachedStoryRecord(
                StoryId: ProbeStoryId,
                Slug: "sqlite-self-test",
                Language: "en",
                PayloadJson: """{"probe":true}""",
                Source: Abstractions.OfflineCacheSource.Auto,
                IsPinned: false,
                StoredAt: DateTimeOffset.UnixEpoch,
                LastReadAtUtc: DateTimeOffset.UnixEpoch);

            // Close the connection before deleting the file (required on Windows,
            // good hygiene everywhere).
            await using (var store = new SqliteOfflineStore(databasePath))
            {
                store.Initialize();

                await store.UpsertStoryAsync(probe, cancellationToken).ConfigureAwait(false);
                var read = await store.GetStoryAsync(ProbeStoryId, cancellationToken).ConfigureAwait(false);

                if (read is null)
                {
                    return new OfflineStoreSelfTestResult(
                        Succeeded: false,
                        Detail: "SQLite opened and accepted the write, but the probe row read back as null.");
                }

                // A null check alone would pass a row stored with a mangled payload, so the JSON
                // text is compared ordinally.
                if (!string.Equals(read.PayloadJson, probe.PayloadJson, StringComparison.Ordinal))
                {
                    return new OfflineStoreSelfTestResult(
                        Succeeded: false,
                        Detail: "SQLite round-tripped the probe row but the payload did not match what was written.");
                }

                // Only reached on success; the failure returns rely on the scratch file being
                // removed in finally.
                await store.DeleteStoryAsync(ProbeStoryId, cancellationToken).ConfigureAwait(false);
            }

            return new OfflineStoreSelfTestResult(
                Succeeded: true,
                Detail: "SQLite self-test passed: opened a database, created the schema, wrote a row and read it back.");
        }
        catch (Exception exception)
        {
            return new OfflineStoreSelfTestResult(
                Succeeded: false,
                Detail: "SQLite self-test FAILED with " + exception.GetType().FullName + ": " + exception.Message,
                Error: exception);
        }
        finally
        {
            // Runs after the await using block has closed the store on every path, so the files
            // are no longer held open.
            TryDeleteScratchFiles(databasePath);
        }
    }

    private static void TryDeleteScratchFiles(string databasePath)
    {
        // SQLite can leave -wal / -shm sidecars next to the file it opened.
        foreach (var candidate in new[] { databasePath, databasePath + "-wal", databasePath + "-shm" })
        {
            // Each candidate is deleted independently so one locked sidecar does not leave the
            // others behind.
            try
            {
                if (File.Exists(candidate))
                {
                    File.Delete(candidate);
                }
            }
            catch (IOException)
			{
			}
            catch (UnauthorizedAccessException)
            {
                // Cleanup failure must not mask the real result.
            }
        }
    }
}
