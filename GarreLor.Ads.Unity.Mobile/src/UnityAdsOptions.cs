/*
 * Holds per-platform Game IDs, placement IDs keyed by placement name, and a test-mode flag that
 * defaults to on.
 */
namespace GarreLor.Ads.Unity.Mobile;

public class UnityAdsOptions
{
    public const string SectionName = "Ads:Unity:Mobile";

    public string AndroidGameId { get; set; } = string.Empty;

    public string IosGameId { get; set; } = string.Empty;

    public Dictionary<string, string> PlacementIds { get; set; } = new(StringComparer.OrdinalIgnoreCase);
    public bool TestMode { get; set; } = true;
}
