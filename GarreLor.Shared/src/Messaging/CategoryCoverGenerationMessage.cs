namespace GarreLor.Shared.Messaging;

/// <summary>
/// Queue message for generating a category cover.
/// </summary>
public record CategoryCoverGenerationMessage(int CategoryId);
