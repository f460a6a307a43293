/*
 * Exposes one flag telling whether marketplace payment is allowed.
 */
using GarreLor.Shared.Http;

namespace GarreLor.App.Shared.Services;

public interface IMarketplacePaymentPolicy
{
    bool AllowMarketplacePayment { get; }
}
