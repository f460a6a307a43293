#nullable enable
using GarreLor.Shared.Http;

// @patterns Strategy
//
// Call sites read `AllowMarketplacePayment` and gate the payment action
// behind it rather than hardcoding a platform check.

namespace GarreLor.App.Shared.Services;

/// <summary>
/// Use this policy where marketplace payment is permitted. It is the counterpart to the blocked
/// policy.
/// </summary>
public sealed class MarketplacePaymentAllowedPolicy : IMarketplacePaymentPolicy
{
    /// <summary>
    /// This is always true, so payment actions gated on it are always shown.
    /// </summary>
    public bool AllowMarketplacePayment => true;
}
