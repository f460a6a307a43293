/*
 * Settings bound from the Ads:Google:Web section: publisher id, case-insensitive per-placement
 * slot ids, an interstitial fallback slot, and test mode.
 */
namespace GarreLor.Ads.Google.Web;

public class GoogleAdSenseOptions
{
    public const string SectionName = "Ads:Google:Web";

    public string PublisherId { get; set; } = string.Empty;
    public Dictionary<string, string> SlotIds { get; set; } = new(StringComparer.OrdinalIgnoreCase);
    public string? InterstitialSlotId { get; set; }
    public bool TestMode { get; set; }
}
