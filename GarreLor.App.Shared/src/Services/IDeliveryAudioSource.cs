/*
 * Resolves a possibly null track URL for an offer, delivery and chapter, and releases it by the
 * same three ids.
 */
using GarreLor.App.Shared.Services.Offline;

namespace GarreLor.App.Shared.Services;

public interface IDeliveryAudioSource
{
    Task<string?> ResolveTrackUrlAsync(int offerId, int deliveryId, int chapterId, CancellationToken ct = default);
    ValueTask ReleaseTrackAsync(int offerId, int deliveryId, int chapterId);
}
