/*
 * Record whose only payload is a writing prompt id.
 */
namespace GarreLor.Shared.Messaging;

public record PromptHeroGenerationMessage(int WritingPromptId);
