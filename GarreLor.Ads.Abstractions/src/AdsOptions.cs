namespace GarreLor.Ads.Abstractions;

/// <summary>
/// The <c>Ads</c> configuration section.
/// </summary>
public class AdsOptions
{
    /// <summary>
    /// This is the configuration section these options bind from.
    /// </summary>
    public const string SectionName = "Ads";

    /// <summary>Kill switch — when <see langword="false"/>, ads are turned off.</summary>
    public bool Enabled { get; set; } = true;

    /// <summary>
    /// Both platforms start on the Samples provider for display and audio. Any value missing from
    /// configuration stays at that default.
    /// </summary>
    public PlatformAdsOptions Web { get; set; } = new() { Display = "Samples", Audio = "Samples" };
    public PlatformAdsOptions Mobile { get; set; } = new() { Display = "Samples", Audio = "Samples" };
}

/// <summary>A single platform's (Web or Mobile) provider selection.</summary>
public class PlatformAdsOptions
{
    /// <summary>Provider for display slots.</summary>
    public string Display { get; set; } = "Samples";

    /// <summary>
    /// Provider for audio slots, chosen independently of the display provider.
    /// </summary>
    public string Audio { get; set; } = "Samples";
}
