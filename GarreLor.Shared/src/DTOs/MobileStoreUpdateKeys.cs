using System.Collections.Frozen;

namespace GarreLor.Shared.DTOs;

/// <summary>
/// Stable distribution-channel identifiers for store updates
/// (Google Play, Amazon, Samsung, Uptodown, unknown Android, Apple platforms, Windows).
/// </summary>
public static class MobileStoreUpdateKeys
{
    /// <summary>
    /// Google Play store key.
    /// </summary>
    public const string GooglePlay = "maui-android";

    /// <summary>Amazon Appstore.</summary>
    public const string Amazon = "maui-amazon";

    /// <summary>Galaxy Store.</summary>
    public const string Samsung = "maui-samsung";

    /// <summary>
    /// Uptodown store key.
    /// </summary>
    public const string Uptodown = "maui-uptodown";

    /// <summary>
    /// Fallback key for any Android channel name not matched by ForAndroidChannel, including
    /// null-free but unexpected spellings.
    /// </summary>
    public const string UnknownAndroid = "maui-android-other";

    /// <summary>
    /// Each Apple platform gets its own key.
    /// </summary>
    public const string Ios = "maui-ios";

    public const string IpadOs = "maui-ipados";

    public const string MacOs = "maui-macos";

    /// <summary>
    /// Windows is the only member of ProbeOnly.
    /// </summary>
    public const string Windows = "maui-windows";

    /// <summary>
    /// Keys treated as probe-only.
    /// </summary>
    public static IReadOnlySet<string> ProbeOnly { get; } = new[] { Windows }.ToFrozenSet(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// True when <paramref name="storeKey"/> is one of the <see cref="ProbeOnly"/> keys (case-insensitive).
    /// </summary>
    public static bool IsProbeOnly(string? storeKey) =>
        storeKey is not null && ProbeOnly.Contains(storeKey);

    /// <summary>
    /// Maps an Android distribution channel name to its store key; unknown channels map to
    /// <see cref="UnknownAndroid"/>.
    /// </summary>
    public static string ForAndroidChannel(string channel) => channel switch
    {
        "GooglePlay" => GooglePlay,
        "Amazon" => Amazon,
        "Samsung" => Samsung,
        "Uptodown" => Uptodown,
        _ => UnknownAndroid,
    };
}
