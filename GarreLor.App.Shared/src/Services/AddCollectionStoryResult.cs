/*
 * Pairs an add-story outcome with a collection that may be null.
 */
using GarreLor.Shared.DTOs.Admin;

namespace GarreLor.App.Shared.Services;

public sealed record AddCollectionStoryResult(AddCollectionStoryOutcome Outcome, AdminCollectionDto? Collection);
