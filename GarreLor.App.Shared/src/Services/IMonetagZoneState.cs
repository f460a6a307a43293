/*
 * Gets the read-only list of ad zones asynchronously; Invalidate is a separate synchronous call.
 */
using GarreLor.Shared.DTOs.Ads;

namespace GarreLor.App.Shared.Services;

public interface IMonetagZoneState
{
    Task<IReadOnlyList<MonetagZoneDto>> GetAsync(CancellationToken ct = default);
    void Invalidate();
}
