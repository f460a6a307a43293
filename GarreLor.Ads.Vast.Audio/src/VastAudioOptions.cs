namespace GarreLor.Ads.Vast.Audio;

/// <summary>
/// Configuration for the VAST audio ad provider, bound from the <c>Ads:Vast</c> section.
/// </summary>
public class VastAudioOptions
{
    /// <summary>Configuration section name.</summary>
    public const string SectionName = "Ads:Vast";

    /// <summary>
    /// Operator-supplied VAST audio tag URL used when the request carries no tag.
    /// </summary>
    public string AudioTagUrl { get; set; } = string.Empty;

    /// <summary>
    /// Preferred MediaFile MIME type; the highest-bitrate MediaFile of this type is served,
    /// otherwise the highest-bitrate MediaFile of any type.
    /// </summary>
    public string PreferredMimeType { get; set; } = "audio/mpeg";

    /// <summary>Per-request timeout for the VAST fetch, in seconds.</summary>
    public int TimeoutSeconds { get; set; } = 3;

    /// <summary>
    /// Link used when the VAST audio carries no click-through URL.
    /// </summary>
    public string FallbackClickUrl { get; set; } = "/subscription";
}
