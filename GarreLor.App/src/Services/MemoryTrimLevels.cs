namespace GarreLor.App.Services;

/// <summary>
/// Named constants for the Android <c>ComponentCallbacks2</c> trim levels. Pure, no SDK
/// dependency, so it compiles on any TFM; <see cref="LabelFor"/> maps a raw level to the bounded
/// <c>trim_level</c> label used in telemetry properties.
/// </summary>
public static class MemoryTrimLevels
{
    /// <summary>
    /// The switch in LabelFor needs these seven values to stay distinct.
    /// </summary>
    public const int RunningModerate = 5;

    public const int RunningLow = 10;

    public const int RunningCritical = 15;

    public const int UiHidden = 20;

    public const int Background = 40;

    public const int Moderate = 60;

    public const int Complete = 80;

    /// <summary>The <c>trim_level</c> label for a level that isn't one of the known constants.</summary>
    public const string UnknownLabel = "unknown";

    /// <summary>
    /// Only exact values get a label. An in-between value such as 30 maps to "unknown", which keeps
    /// the telemetry label set to eight values.
    /// </summary>
    public static string LabelFor(int level) => level switch
    {
        RunningModerate => "running-moderate",
        RunningLow => "running-low",
        RunningCritical => "running-critical",
        UiHidden => "ui-hidden",
        Background => "background",
        Moderate => "moderate",
        Complete => "complete",
        _ => UnknownLabel
    };

    /// <summary>True for the critical levels: <see cref="RunningCritical"/> and <see cref="Complete"/>.</summary>
    public static bool IsCritical(int level) => level is RunningCritical or Complete;
}
