/*
 * Immutable records describe voice offer chapters, versioned deliveries whose tracks pair each
 * chapter with an audio URL and duration, and revision notes.
 */
namespace GarreLor.Shared.DTOs;

public record VoiceOfferChapterDto(int ChapterId, int OrderIndex, string Title);

public record VoiceOfferDeliveryTrackDto(int ChapterId, int OrderIndex, string AudioUrl, double DurationSeconds);

public record VoiceOfferDeliveryDto(
    int Id,
    int Version,
    string Notes,
    IReadOnlyList<VoiceOfferDeliveryTrackDto> Tracks,
    DateTime CreatedAtUtc);

public record RequestRevisionDto(string Notes);
