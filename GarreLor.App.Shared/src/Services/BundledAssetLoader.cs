/*
 * Opens a bundled asset by trying a package route first and a base-directory route second, each
 * supplied by the caller as a delegate that returns a stream or null. OpenRequired throws a
 * BundledAssetLoadException describing both routes when neither yields a stream, while
 * OpenOptional discards every failure and returns null instead. The caller receives and owns any
 * returned stream.
 */
using System.IO;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// Derives from InvalidOperationException, so catch blocks for that type also catch a failed
/// required load.
/// </summary>
public sealed class BundledAssetLoadException : InvalidOperationException
{
    public BundledAssetLoadException(string message, Exception inner)
        : base(message, inner)
    {
    }
}

public static class BundledAssetLoader
{
    /// <summary>
    /// A route that returns null and a route that throws both fall through, but only a throw is
    /// recorded; e.g. package returns null and base throws IOException gives "Package route: not
    /// found. Base-directory fallback: IOException: …" with that IOException as inner.
    /// </summary>
    public static Stream OpenRequired(
        string assetName,
        Func<string, Stream?> openPackageAsset,
        Func<string, Stream?> openBaseDirectoryAsset)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(assetName);
        ArgumentNullException.ThrowIfNull(openPackageAsset);
        ArgumentNullException.ThrowIfNull(openBaseDirectoryAsset);

        // Both routes are probed and both failures surfaced: the exception message
        // describes each route's outcome, and the inner exception keeps the first failure.
        Exception? packageFailure = null;
        try
        {
            var package = openPackageAsset(assetName);
            if (package is not null)
                return package;
        }
        catch (Exception ex)
        {
            packageFailure = ex;
        }

        Exception? baseFailure = null;
        try
        {
            var baseDirectory = openBaseDirectoryAsset(assetName);
            if (baseDirectory is not null)
                return baseDirectory;
        }
        catch (Exception ex)
        {
            baseFailure = ex;
        }

        // When both routes returned null without throwing, both failures are null and the
        // exception carries no inner exception.
        throw new BundledAssetLoadException(
            $"Required bundled configuration asset '{assetName}' could not be opened. " +
            $"Package route: {Describe(packageFailure)}. " +
            $"Base-directory fallback: {Describe(baseFailure)}. " +
            "The app cannot start without it (no API base URL, no Auth0 settings). " +
            "If only the package route failed, the process was very likely launched without " +
            "package activation (running the inner .exe directly, or an installer-validation " +
            "harness) rather than through its app identity.",
            packageFailure ?? baseFailure!);
    }

    /// <summary>
    /// Unlike OpenRequired, an exception from either route is discarded, so a null result cannot
    /// tell "not found" apart from a failed open.
    /// </summary>
    public static Stream? OpenOptional(
        string assetName,
        Func<string, Stream?> openPackageAsset,
        Func<string, Stream?> openBaseDirectoryAsset)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(assetName);
        ArgumentNullException.ThrowIfNull(openPackageAsset);
        ArgumentNullException.ThrowIfNull(openBaseDirectoryAsset);

        try
        {
            var package = openPackageAsset(assetName);
            if (package is not null)
                return package;
        }
        catch
        {
        }

        try
        {
            return openBaseDirectoryAsset(assetName);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Null means the route's delegate returned null; otherwise the exception's type name and
    /// message describe the failure.
    /// </summary>
    private static string Describe(Exception? ex) =>
        ex is null ? "not found" : $"{ex.GetType().Name}: {ex.Message}";
}
