#nullable enable
// @patterns Null Object

namespace GarreLor.App.Shared.Services;

/// <summary>
/// Conservative default — see <see cref="IMarketplacePaymentPolicy"/>.
/// </summary>
public sealed class MarketplacePaymentBlockedPolicy : IMarketplacePaymentPolicy
{
    /// <summary>
    /// This is always false, so every payment action gated on it stays disabled.
    /// </summary>
    public bool AllowMarketplacePayment => false;
}
