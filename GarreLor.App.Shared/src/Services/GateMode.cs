namespace GarreLor.App.Shared.Services;

/// <summary>
/// default(GateMode) is ComingSoon, because it is the zero value.
/// </summary>
public enum GateMode
{
    ComingSoon,
    Maintenance,
}
