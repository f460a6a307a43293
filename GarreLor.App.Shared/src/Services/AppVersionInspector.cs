/*
 * Reports version details about the running app. For each prefix in a fixed list, it picks one
 * loaded assembly and reads that assembly's version. Separate helpers return the runtime
 * description, the OS string, and a file-based build time. The only shared state is the read-only
 * prefix array, so each method can be called on its own.
 */
using System.Reflection;
using System.Runtime.InteropServices;

namespace GarreLor.App.Shared.Services;

public static class AppVersionInspector
{
    /// <summary>
    /// The order of this array sets the order of the returned rows. A prefix with no loaded match
    /// adds no row.
    /// </summary>
    private static readonly string[] s_interestingPrefixes =
    [
        "Microsoft.AspNetCore",
        "Microsoft.Maui",
        "Microsoft.EntityFrameworkCore",
        "Auth0",
        "Stripe",
        "Sentry",
        "OneSignalSDK",
        "Plugin.Firebase",
        "Azure.Identity",
        "Azure.Storage",
        "Azure.Messaging",
        "Microsoft.Azure.SignalR"
    ];

    public static IReadOnlyList<LibraryVersion> EnumerateInterestingLibraries()
    {
        var loaded = AppDomain.CurrentDomain.GetAssemblies();
        var rows = new List<LibraryVersion>(s_interestingPrefixes.Length);
        foreach (var prefix in s_interestingPrefixes)
        {
            // The match is an ordinal prefix test, so "Microsoft.Maui" also matches
            // "Microsoft.Maui.Controls". The shortest name wins, and ordinal order breaks ties, so
            // the bare "Microsoft.Maui" is chosen when it is loaded.
            var matching = loaded
                .Where(a => a.GetName().Name?.StartsWith(prefix, StringComparison.Ordinal) ?? false)
                .OrderBy(a => a.GetName().Name?.Length ?? int.MaxValue)
                .ThenBy(a => a.GetName().Name, StringComparer.Ordinal)
                .ToList();
            if (matching.Count == 0)
            {
                continue;
            }

            var assembly = matching[0];
            var displayName = assembly.GetName().Name ?? prefix;
            var version = ResolveVersion(assembly);
            rows.Add(new LibraryVersion(displayName, version));
        }
        return rows;
    }

    public static string ResolveVersion(Assembly assembly)
    {
        var informational = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
        if (!string.IsNullOrWhiteSpace(informational))
        {
            // Trim the `+<sha>` build-metadata suffix the SDK appends; the user
            // does not care about the commit hash here.
            var plusIndex = informational.IndexOf('+');
            // Requiring plusIndex > 0 keeps a string that starts with '+' whole. For example,
            // "1.2.3+abc" becomes "1.2.3".
            return plusIndex > 0 ? informational[..plusIndex] : informational;
        }
        // When there is no informational version, falls back to the assembly version, then to the
        // literal "(unknown)".
        return assembly.GetName().Version?.ToString() ?? "(unknown)";
    }

    public static string ResolveRuntime()
    {
        return RuntimeInformation.FrameworkDescription;
    }

    public static string ResolveOperatingSystem()
    {
        try
        {
            return Environment.OSVersion.VersionString;
        }
        catch
        {
            // Used only if reading OSVersion throws.
            return RuntimeInformation.OSDescription;
        }
    }

    /// <summary>
    /// Uses the file's last-write time in UTC as the build time. Returns null when there is no
    /// path, the file is missing, or any step throws.
    /// </summary>
    public static DateTime? TryReadBuildTimestamp(Assembly assembly)
    {
        try
        {
            var path = assembly.Location;
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            if (!File.Exists(path))
            {
                return null;
            }
            var info = new FileInfo(path);
            return info.LastWriteTimeUtc;
        }
        catch
        {
            return null;
        }
    }
}
