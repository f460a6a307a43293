/*
 * Buckets integer ages into six labelled bands and holds a reader-count threshold.
 */
namespace GarreLor.Shared.Analytics;

public static class AnalyticsPrivacy
{
    public const int KAnonReaderThreshold = 10;

    public static readonly string[] AgeBandOrder = ["<16", "16–17", "18–24", "25–34", "35–49", "50+"];

    /// <summary>
    /// First matching arm wins: 17 yields "16–17", negatives "&lt;16".
    /// </summary>
    public static string AgeBand(int age) => age switch
    {
        < 16 => "<16",
        < 18 => "16–17",
        < 25 => "18–24",
        < 35 => "25–34",
        < 50 => "35–49",
        _ => "50+",
    };
}
