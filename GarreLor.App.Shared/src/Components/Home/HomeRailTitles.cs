using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Components.Home;

/// <summary>
/// Composes a rail's display title from its finite <see cref="HomeRailType"/>:
/// a translated `{Name}`(display-only)/short-key template per
/// type, or the neutral subject name verbatim for editorial/theme-fallback
/// rails. Pure — no Blazor lifecycle, IStringLocalizer is supplied
/// by the caller.
/// </summary>
public static class HomeRailTitles
{
    /// <summary>
    /// Unlisted rail types show SubjectName verbatim; string.Format throws if a translated template
    /// has a malformed placeholder.
    /// </summary>
    public static string Compose(HomeRailDto rail, IStringLocalizer<HomeRailsResource> localizer) => rail.RailType switch
    {
        HomeRailType.CategoryNew => string.Format(localizer["Rail_NewIn"], rail.SubjectName),
        HomeRailType.CategoryTrending => string.Format(localizer["Rail_TrendingIn"], rail.SubjectName),
        HomeRailType.CategoryTopRated => string.Format(localizer["Rail_TopRatedIn"], rail.SubjectName),
        HomeRailType.SameAuthor => string.Format(localizer["Rail_MoreFromAuthor"], rail.SubjectName),
        HomeRailType.SimilarLikes => localizer["Rail_ReadersAlsoEnjoyed"],
        HomeRailType.Length => localizer["Rail_Length" + rail.Key],
        HomeRailType.TrendingNow => localizer["Rail_PopularWithReadersLikeYou"],
        // Cohort rails: short-key pattern + display-only {Name} (the music
        // genre / hobby / occupation name).
        HomeRailType.ContentMusic => string.Format(localizer["Rail_MusicCohort"], rail.SubjectName),
        HomeRailType.ContentHobby => string.Format(localizer["Rail_HobbyCohort"], rail.SubjectName),
        HomeRailType.ContentProfession => string.Format(localizer["Rail_ProfessionCohort"], rail.SubjectName),
        _ => rail.SubjectName,
    };
}
