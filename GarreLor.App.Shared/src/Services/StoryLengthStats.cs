namespace GarreLor.App.Shared.Services;

/// <summary>
/// Read and listen length estimates for the story hero chips.
/// </summary>
public static class StoryLengthStats
{
    /// <summary>Average silent reading speed used for the read-time estimate.</summary>
    public const int WordsPerMinute = 230;

    /// <summary>One narration track: whether it is ready, and its length.</summary>
    public readonly record struct TrackInfo(bool IsReady, double DurationSeconds);

    /// <summary>Whole minutes to read <paramref name="wordCount"/> words, rounded up; 0 for no words.</summary>
    public static int EstimatedReadMinutes(int wordCount) =>
        wordCount <= 0 ? 0 : (wordCount + WordsPerMinute - 1) / WordsPerMinute;

    /// <summary>Total seconds of the ready tracks; tracks still rendering or failed don't count.</summary>
    public static double TotalReadyAudioSeconds(IEnumerable<TrackInfo> tracks) =>
        tracks.Where(t => t.IsReady && t.DurationSeconds > 0).Sum(t => t.DurationSeconds);

    /// <summary>Listen time in whole minutes, rounded to the nearest minute and at least 1.</summary>
    public static int EstimatedListenMinutes(double seconds) =>
        seconds <= 0 ? 0 : Math.Max(1, (int)Math.Round(seconds / 60d, MidpointRounding.AwayFromZero));
}
