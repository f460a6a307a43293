using GarreLor.Shared.DTOs.Ads;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// Mirrors IAdverticaSlotState, using zone DTOs in place of slot DTOs.
/// </summary>
public interface IAdverticaZoneState
{
    IReadOnlyList<AdverticaZoneDto> Current { get; }
    bool HasLiveSnapshot { get; }
    Task<IReadOnlyList<AdverticaZoneDto>> GetAsync(CancellationToken ct = default);
    void Invalidate();
}
