namespace GarreLor.Shared.DTOs;

// Payload by which an author rotates the pseudonym under which the
// story is published. Null clears the pseudonym (story shows under
// the account's main display name).
public record SetAttributionRequestDto(int? PseudonymId = null);
