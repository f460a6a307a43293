using GarreLor.Shared.DTOs.Ads;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// Mirrors IAdSenseSlotState, using Advertica slot DTOs in place of AdSense ones.
/// </summary>
public interface IAdverticaSlotState
{
    IReadOnlyList<AdverticaSlotDto> Current { get; }
    bool HasLiveSnapshot { get; }
    Task<IReadOnlyList<AdverticaSlotDto>> GetAsync(CancellationToken ct = default);
    void Invalidate();
}
