namespace GarreLor.App.Services;

/// <summary>
/// Pure helpers behind the Windows pre-run WebView2 check. The UI is drawn with BlazorWebView
/// (WebView2), so without the runtime the app cannot start. These helpers decide, from the version
/// values found in the registry, whether a runtime is installed, so the host can exit with a readable
/// message and <see cref="MissingRuntimeExitCode"/> instead of crashing. The class itself holds only
/// string/version logic; the caller performs the registry reads.
/// </summary>
public static class WebView2Availability
{
    /// <summary>
    /// Microsoft's WebView2 Evergreen runtime client GUID, as used in the registry key names.
    /// </summary>
    public const string RuntimeClientGuid = "{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}";

    /// <summary>The registry value name holding the runtime's version string.</summary>
    public const string VersionValueName = "pv";

    /// <summary>Where to send a user who sees the missing-runtime message.</summary>
    public const string DownloadPageUrl = "https://developer.microsoft.com/microsoft-edge/webview2/";

    /// <summary>
    /// Exit code for a missing runtime.
    /// </summary>
    public const int MissingRuntimeExitCode = 0x5745;

    /// <summary>
    /// Whether <paramref name="pv"/> names an installed runtime: it parses as a version AND that
    /// version is greater than <c>0.0.0.0</c>, the value left behind by an uninstalled runtime.
    /// </summary>
    /// <returns><c>false</c> for null, a whitespace-only value, or an un-parseable or zero version.</returns>
    public static bool NamesAnInstalledRuntime(string? pv)
    {
        // Null, empty and whitespace-only values can never name a runtime.
        if (string.IsNullOrWhiteSpace(pv))
        {
            return false;
        }

        // Version.TryParse needs two to four parts, so "120" fails while " 120.0.2210.91 " passes
        // after Trim. "0.0" is also false, since its missing parts compare below 0.0.0.0.
        return System.Version.TryParse(pv.Trim(), out var version) && version > new System.Version(0, 0, 0, 0);
    }

    /// <summary>
    /// Decides the verdict from the version values observed at the probe locations:
    /// <see cref="WebView2Verdict.Present"/> when any of them names an installed runtime;
    /// <see cref="WebView2Verdict.Unknown"/> when nothing was observed or no location could be read;
    /// otherwise <see cref="WebView2Verdict.Missing"/>.
    /// </summary>
    public static WebView2Verdict Evaluate(IEnumerable<string?> observedVersions, int unreadableLocations)
    {
        // Only the sequence itself must be non-null. Null entries are allowed and count as
        // observed values.
        ArgumentNullException.ThrowIfNull(observedVersions);

        var observedCount = 0;
        // Returns on the first installed runtime, so unreadable locations never override a found
        // runtime.
        foreach (var observed in observedVersions)
        {
            observedCount++;
            if (NamesAnInstalledRuntime(observed))
            {
                return WebView2Verdict.Present;
            }
        }

        // No verdict when nothing was observed or every probe path was unreadable. With three
        // paths, [null] and 1 unreadable gives Missing; [null] and 3 unreadable gives Unknown.
        if (observedCount == 0 || unreadableLocations >= ProbePaths.Count)
        {
            return WebView2Verdict.Unknown;
        }

        // Missing requires at least one observed value, none naming a runtime, and at least one
        // readable location.
        return WebView2Verdict.Missing;
    }

    /// <summary>
    /// The message shown to the user when the runtime is missing, with the download page and the exit code.
    /// </summary>
    public static string MissingRuntimeMessage =>
        "GarreLor cannot start because the Microsoft Edge WebView2 Runtime is not installed on this PC." +
        Environment.NewLine + Environment.NewLine +
        "GarreLor draws its whole interface with WebView2, so it cannot run without it. The runtime is free, made by Microsoft, and ships with Windows 11 and with Microsoft Edge." +
        Environment.NewLine + Environment.NewLine +
        "Install it from:" + Environment.NewLine +
        DownloadPageUrl +
        Environment.NewLine + Environment.NewLine +
        $"then start GarreLor again. (Error code 0x{MissingRuntimeExitCode:X4}: WebView2 runtime not found.)";

    /// <summary>
    /// The registry keys under which the runtime records its version, in probe order: the 32-bit view
    /// on 64-bit Windows, the machine-wide key, then the per-user key.
    /// </summary>
    public static IReadOnlyList<string> ProbePaths { get; } =
    [
        $@"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\Microsoft\EdgeUpdate\Clients\{RuntimeClientGuid}",
        $@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\EdgeUpdate\Clients\{RuntimeClientGuid}",
        $@"HKEY_CURRENT_USER\SOFTWARE\Microsoft\EdgeUpdate\Clients\{RuntimeClientGuid}",
    ];
}
