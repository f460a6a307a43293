/*
 * Sealed record holding a single flag: whether a subscription is active.
 */
namespace GarreLor.Shared.DTOs;

public sealed record StorySubscriptionDto(bool IsSubscribed);
