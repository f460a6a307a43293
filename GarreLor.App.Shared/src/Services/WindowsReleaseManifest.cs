namespace GarreLor.App.Shared.Services;

/// <summary>
/// Wire shape of the Windows release manifest: the current release plus
/// the history of earlier ones.
/// </summary>
public sealed class WindowsReleaseManifest
{
    /// <summary>
    /// Earlier entries live in History, so consumers should read Current first and treat it as
    /// absent when null.
    /// </summary>
    public int SchemaVersion { get; set; }
    public WindowsReleaseEntry? Current { get; set; }
    public List<WindowsReleaseEntry> History { get; set; } = new();
}

public sealed class WindowsReleaseEntry
{
    public string Version { get; set; } = string.Empty;
    public DateTime PublishedAt { get; set; }
    public string DownloadUrl { get; set; } = string.Empty;
    public long SizeBytes { get; set; }
    public string MinOsVersion { get; set; } = string.Empty;
    /// <summary>
    /// Starts as an empty list, so a manifest without this field still gives a non-null list.
    /// </summary>
    public List<string> Architectures { get; set; } = new();

    /// <summary>
    /// Optional signature-verification flag.
    ///
    /// Three-state semantics:
    ///   - <c>null</c>  — flag has not been written; the signature state
    ///     is unknown.
    ///   - <c>true</c>  — signature verified.
    ///   - <c>false</c> — verification ran but the signature did NOT check out.
    /// </summary>
    public bool? Signed { get; set; }
}
