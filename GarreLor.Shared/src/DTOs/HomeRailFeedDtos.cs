/*
 * Immutable records carry home rails of stories, grouped either into one personalized home or into
 * numbered feed pages.
 */
namespace GarreLor.Shared.DTOs;

public sealed record HomeRailDto(
    HomeRailType RailType,
    string Key,
    string SubjectName,
    IReadOnlyList<StoryDto> Stories,
    bool Filled,
    string RailToken,
    int Position);

public sealed record PersonalizedHomeDto(
    IReadOnlyList<HomeRailDto> Rails,
    bool IsPersonalized,
    DateTime GeneratedAt,
    string Seed,
    IReadOnlyList<int>? TopCategoryIds = null);

public sealed record HomeRailFeedPageDto(
    IReadOnlyList<HomeRailDto> Rails,
    bool HasMore,
    int Page);
