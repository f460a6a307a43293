namespace GarreLor.Ads.Samples.Mobile;

/// <summary>
/// Options driving <see cref="SampleMobileAdService"/>. Bound from <c>Ads:Samples:Mobile</c>.
/// </summary>
public class SampleMobileAdsOptions
{
    /// <summary>The configuration section this options object is bound from.</summary>
    public const string SectionName = "Ads:Samples:Mobile";

    /// <summary>Click-through target used for every placement.</summary>
    public string ClickUrl { get; set; } = "/subscription";
}
