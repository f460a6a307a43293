#nullable enable
// @patterns Null Object

namespace GarreLor.App.Shared.Services;

/// <summary>
/// Default for builds without an external payment checkout: external
/// checkout is never allowed.
/// </summary>
public sealed class ExternalCheckoutBlockedPolicy : IExternalCheckoutPolicy
{
    /// <summary>
    /// This is a constant false. Callers should treat it as hiding every external checkout path.
    /// </summary>
    public bool AllowExternalCheckout => false;
}
