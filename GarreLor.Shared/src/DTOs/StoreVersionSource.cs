namespace GarreLor.Shared.DTOs;

/// <summary>
/// Which signal a resolved store version came from (see <see cref="StoreVersionResolution"/>);
/// None when no version resolved.
/// </summary>
public enum StoreVersionSource
{
    None,
    Operator,
    Probe,
    Ci,
}
