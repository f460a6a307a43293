/*
 * Names ad networks as string constants and groups them into two case-insensitive sets: six web
 * display networks and two audio providers. Samples is in both sets, and AdMob, Meta and Unity are
 * in neither.
 */
namespace GarreLor.Shared.Configuration;

public static class AdsNetworkNames
{
    public const string Samples = "Samples";
    public const string Google = "Google";
    public const string MediaNet = "MediaNet";
    public const string PropellerAds = "PropellerAds";
    public const string Advertica = "Advertica";
    public const string House = "House";
    public const string AdMob = "AdMob";
    public const string Meta = "Meta";
    public const string Unity = "Unity";
    public const string Vast = "Vast";

    /// <summary>
    /// The set uses OrdinalIgnoreCase, so Contains("google") is true even though the constant is
    /// spelled Google.
    /// </summary>
    public static readonly IReadOnlySet<string> WebDisplay =
        new HashSet<string>(
            [Samples, Google, MediaNet, PropellerAds, Advertica, House],
            StringComparer.OrdinalIgnoreCase);

    public static readonly IReadOnlySet<string> AudioProviders =
        new HashSet<string>([Samples, Vast], StringComparer.OrdinalIgnoreCase);
}
