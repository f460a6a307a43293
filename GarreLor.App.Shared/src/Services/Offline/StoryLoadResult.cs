using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Services.Offline;

/// <summary>
/// What a story-detail read produced, and whether it had to fall back to the
/// offline cache to do so.
///
/// <para><b><c>Story is null</c> with <c>WasOffline = false</c> means "genuinely
/// not found".</b> A transient network failure is reported as
/// <c>WasOffline = true</c> instead, so on a dropped connection a null result
/// is a cache miss, never an unpublish.</para>
/// </summary>
/// <param name="Story">The story detail, or null when it was neither fetched nor cached.</param>
/// <param name="FromCache">True when <see cref="Story"/> came from the offline store rather than the API.</param>
/// <param name="WasOffline">True when the network read failed transiently; any story then came from the cache.</param>
public readonly record struct StoryLoadResult(StoryDetailDto? Story, bool FromCache, bool WasOffline);
