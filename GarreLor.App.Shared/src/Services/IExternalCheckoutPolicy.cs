/*
 * Exposes one flag telling whether external checkout is allowed.
 */
namespace GarreLor.App.Shared.Services;

public interface IExternalCheckoutPolicy
{
    bool AllowExternalCheckout { get; }
}
