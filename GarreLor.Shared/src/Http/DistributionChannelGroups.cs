/*
 * Maps a distribution channel name to the legal content policy group for it. Matching ignores
 * surrounding spaces and letter case, so " ios " and "iPadOS" both give AppleIos.
 */
using GarreLor.Domain.Entities.Legal;

namespace GarreLor.Shared.Http;

public static class DistributionChannelGroups
{
    public static LegalContentPolicyGroup GroupFor(string channel)
    {
        // A null, empty or blank channel gets Web, the same group as any unrecognised name.
        if (string.IsNullOrWhiteSpace(channel))
        {
            return LegalContentPolicyGroup.Web;
        }

        return channel.Trim().ToUpperInvariant() switch
        {
            "GOOGLEPLAY" => LegalContentPolicyGroup.GooglePlay,
            "IOS" or "IPADOS" => LegalContentPolicyGroup.AppleIos,
            "MACCATALYST" => LegalContentPolicyGroup.AppleMac,
            "WINDOWS" => LegalContentPolicyGroup.Windows,
            "AMAZON" => LegalContentPolicyGroup.AmazonIap,
            "SAMSUNG" => LegalContentPolicyGroup.NoPurchase,
            "UPTODOWN" => LegalContentPolicyGroup.OpenAndroid,
            _ => LegalContentPolicyGroup.Web,
        };
    }
}
