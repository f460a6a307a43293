/*
 * Immutable pairing of one help category with its read-only list of articles.
 */
using GarreLor.Shared.DTOs.Support;

namespace GarreLor.App.Shared.Services;

public sealed record HelpCategoryWithArticlesResponse(
    HelpCategoryDto Category,
    IReadOnlyList<HelpArticleDto> Articles);
