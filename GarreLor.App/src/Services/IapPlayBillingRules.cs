/*
 * Holds stateless billing decisions: only one-time products need acknowledgement, and from the
 * given Play offers the lowest total price in micros is chosen.
 */
using GarreLor.App.Shared.Services;
using GarreLor.App.Shared.Services.Iap;

namespace GarreLor.App.Services;

/// <summary>
/// Pure Google Play Billing policy rules, free of MAUI/Billing client state.
/// </summary>
public static class IapPlayBillingRules
{
    public static bool RequiresAcknowledgement(IapProductKind kind) =>
        kind == IapProductKind.OneTime;

    public static PlayOffer? SelectOffer(IReadOnlyList<PlayOffer> offers)
    {
        PlayOffer? best = null;
        foreach (var offer in offers)
        {
            // Only a strictly lower price replaces best, so on a tie the earliest offer wins; an
            // empty list returns null.
            if (best is not null && offer.TotalPriceMicros >= best.Value.TotalPriceMicros)
                continue;
            best = offer;
        }
        return best;
    }
}

public readonly record struct PlayOffer(string OfferToken, long TotalPriceMicros);
