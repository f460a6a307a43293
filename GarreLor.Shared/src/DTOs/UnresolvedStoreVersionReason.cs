namespace GarreLor.Shared.DTOs;

/// <summary>
/// Why <see cref="StoreVersionResolution.Resolve"/> found no store version; Resolved when it did.
/// </summary>
public enum UnresolvedStoreVersionReason
{
    Resolved,
    NoData,
    ImplausibleCiGrace,
    WithinCiGrace,
    Unexplained,
}
