namespace GarreLor.Shared.DTOs;

/// <summary>
/// Kind of a rail on the personalized home screen: a story shelf (titled from its kind and
/// SubjectName), or a Placement/AdSlot position that carries no stories of its own.
/// </summary>
public enum HomeRailType
{
    CategoryNew,
    CategoryTrending,
    CategoryTopRated,
    SameAuthor,
    SimilarLikes,
    Length,
    TrendingNow,
    ContentMusic,
    ContentHobby,
    ContentProfession,
    Placement,
    AdSlot,
}
