using GarreLor.Domain.Entities;

namespace GarreLor.Shared.Http;

public static class DistributionChannelGroups
{
    public static DistributionChannelPolicyGroup GroupFor(string channel)
    {
        if (string.IsNullOrWhiteSpace(channel))
        {
            return DistributionChannelPolicyGroup.Web;
        }

        // Matching is case- and whitespace-insensitive; unknown channels, like empty ones, fall
        // back to Web.
        return channel.Trim().ToUpperInvariant() switch
        {
            "GOOGLEPLAY" => DistributionChannelPolicyGroup.GooglePlay,
            "IOS" or "IPADOS" => DistributionChannelPolicyGroup.AppleIos,
            "MACCATALYST" => DistributionChannelPolicyGroup.AppleMac,
            "WINDOWS" => DistributionChannelPolicyGroup.Windows,
            "AMAZON" => DistributionChannelPolicyGroup.AmazonIap,
            "SAMSUNG" => DistributionChannelPolicyGroup.NoPurchase,
            "UPTODOWN" => DistributionChannelPolicyGroup.OpenAndroid,
            _ => DistributionChannelPolicyGroup.Web,
        };
    }
}
