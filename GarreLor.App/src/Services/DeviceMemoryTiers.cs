namespace GarreLor.App.Services;

/// <summary>Device RAM tier.</summary>
public enum DeviceRamTier
{
    /// <summary>
    /// Unknown must stay first so that default(DeviceRamTier) means unknown.
    /// </summary>
    Unknown,
    FourGb,
    SixGb,
    EightGb,
    TwelveGb,
    /// <summary>
    /// Any value above 12 GiB maps here, so 32 GiB devices also get SixteenGb.
    /// </summary>
    SixteenGb,
}

/// <summary>
/// Pure classification of a device's total RAM into tiers, with a log label and a
/// foreground memory budget per tier. No platform dependency.
/// </summary>
public static class DeviceMemoryTiers
{
    private const long Mebibyte = 1024L * 1024;
    private const long Gibibyte = 1024L * Mebibyte;

    public const string UnknownLabel = "unknown";

    /// <summary>Classifies <paramref name="totalMemoryBytes"/> by upper bounds of 4, 6, 8 and 12 GiB;
    /// anything above 12 GiB is <see cref="DeviceRamTier.SixteenGb"/>, anything at or
    /// below 0 is <see cref="DeviceRamTier.Unknown"/>.</summary>
    public static DeviceRamTier FromTotalBytes(long totalMemoryBytes)
    {
        // The arms are checked in order, each as an upper bound inclusive. For example, exactly 4
        // GiB gives FourGb, and 4 GiB plus 1 byte gives SixGb.
        return totalMemoryBytes switch
        {
            <= 0 => DeviceRamTier.Unknown,
            <= 4L * Gibibyte => DeviceRamTier.FourGb,
            <= 6L * Gibibyte => DeviceRamTier.SixGb,
            <= 8L * Gibibyte => DeviceRamTier.EightGb,
            <= 12L * Gibibyte => DeviceRamTier.TwelveGb,
            _ => DeviceRamTier.SixteenGb,
        };
    }

    /// <summary>Log/telemetry label for the tier (lower-case).</summary>
    public static string LabelFor(DeviceRamTier tier) => tier switch
    {
        DeviceRamTier.FourGb => "4gb",
        DeviceRamTier.SixGb => "6gb",
        DeviceRamTier.EightGb => "8gb",
        DeviceRamTier.TwelveGb => "12gb",
        DeviceRamTier.SixteenGb => "16gb",
        _ => UnknownLabel,
    };

    /// <summary>Per-tier foreground memory budget in MiB; 0 for an unknown tier.</summary>
    public static int ForegroundBudgetMebibytes(DeviceRamTier tier) => tier switch
    {
        DeviceRamTier.FourGb => 2048,
        DeviceRamTier.SixGb => 2304,
        DeviceRamTier.EightGb => 2304,
        DeviceRamTier.TwelveGb => 3328,
        DeviceRamTier.SixteenGb => 4352,
        _ => 0,
    };
}
