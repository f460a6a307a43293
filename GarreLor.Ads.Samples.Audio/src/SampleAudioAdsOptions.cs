namespace GarreLor.Ads.Samples.Audio;

public class SampleAudioAdsOptions
{
    /// <summary>
    /// Configuration path bound by AddSampleAudioAdProvider; renaming it silently leaves the
    /// defaults in force.
    /// </summary>
    public const string SectionName = "Ads:Samples:Audio";

    /// <summary>
    /// Audio file URL. Defaults to a local static asset bundled in wwwroot.
    /// </summary>
    public string AudioAdUrl { get; set; } = "/_content/GarreLor.Ads.Samples.Audio/sample-ad.mp3";

    /// <summary>
    /// Relative path, resolved against the hosting site.
    /// </summary>
    public string ClickUrl { get; set; } = "/subscription";
}
