namespace GarreLor.App.Shared.Services;

/// <summary>Bridge delivery audio source: resolves a track to its relative
/// <c>/voice-deliveries/{offerId}/{deliveryId}/{chapterId}.mp3</c> URL without calling the API;
/// releasing a track is a no-op.</summary>
public sealed class BridgeUrlDeliveryAudioSource : IDeliveryAudioSource
{
    /// <inheritdoc />
    public Task<string?> ResolveTrackUrlAsync(int offerId, int deliveryId, int chapterId, CancellationToken ct = default)
        => Task.FromResult<string?>(FormattableString.Invariant($"/voice-deliveries/{offerId}/{deliveryId}/{chapterId}.mp3"));

    /// <inheritdoc />
    public ValueTask ReleaseTrackAsync(int offerId, int deliveryId, int chapterId) => ValueTask.CompletedTask;
}
