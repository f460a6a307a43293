using GarreLor.Shared.DTOs.Ads;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// Has the same members as IAdverticaSlotState and IAdverticaZoneState: Current, HasLiveSnapshot,
/// GetAsync and Invalidate.
/// </summary>
public interface IAdSenseSlotState
{
    IReadOnlyList<AdSenseSlotDto> Current { get; }
    bool HasLiveSnapshot { get; }
    Task<IReadOnlyList<AdSenseSlotDto>> GetAsync(CancellationToken ct = default);
    void Invalidate();
}
