/*
 * Policy that always reports external checkout as permitted.
 */
#nullable enable
namespace GarreLor.App.Shared.Services;

public sealed class ExternalCheckoutAllowedPolicy : IExternalCheckoutPolicy
{
    public bool AllowExternalCheckout => true;
}
