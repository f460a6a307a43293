/*
 * Builds per-account storage paths under the app data folder. Each account folder is named from
 * the first 8 bytes of the sub's SHA-256 hash, written as 16 lowercase hex characters.
 */
using GarreLor.App.Shared.Services.Offline;

namespace GarreLor.App.Services;

/// <summary>Per-account store path: AppDataDirectory/offline/&lt;auth0-sub-hash&gt;/offline.db.
/// Only a truncated SHA-256 fingerprint of the Auth0 sub hits disk.</summary>
public sealed class MauiOfflineStorePaths : IOfflineStorePaths
{
    public static string RootFor(string auth0Sub)
    {
        // A null or whitespace sub maps to "anon", so every such caller shares one folder.
        var segment = string.IsNullOrWhiteSpace(auth0Sub) ? "anon" : Fingerprint(auth0Sub);
        return Path.Combine(FileSystem.AppDataDirectory, "offline", segment);
    }

    public static string DatabasePathFor(string auth0Sub) => Path.Combine(RootFor(auth0Sub), "offline.db");

    public static string BlobRootFor(string auth0Sub) => Path.Combine(RootFor(auth0Sub), "blobs");

    string IOfflineStorePaths.RootFor(string auth0Sub) => RootFor(auth0Sub);

    string IOfflineStorePaths.DatabasePathFor(string auth0Sub) => DatabasePathFor(auth0Sub);

    /// <summary>
    /// Taking 8 bytes from the start of the hash gives exactly 16 hex characters.
    /// </summary>
    private static string Fingerprint(string sub)
        => Convert.ToHexString(
            System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(sub)), 0, 8).ToLowerInvariant();
}
