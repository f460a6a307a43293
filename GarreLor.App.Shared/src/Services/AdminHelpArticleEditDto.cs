/*
 * Immutable record holding a help article's editable fields, with each slug, title, summary and
 * Markdown body paired with a De-suffixed variant.
 */
using GarreLor.Shared.DTOs.Support;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// The trailing Hidden flags all default to false, so positional construction may stop after
/// IsFeatured.
/// </summary>
public sealed record AdminHelpArticleEditDto(
    int Id,
    int HelpCategoryId,
    string Slug,
    string SlugDe,
    string Title,
    string TitleDe,
    string Summary,
    string SummaryDe,
    string BodyMarkdown,
    string BodyMarkdownDe,
    int DisplayOrder,
    bool IsPublished,
    bool IsFeatured,
    bool HiddenOnWeb = false,
    bool HiddenOnGooglePlay = false,
    bool HiddenOnAppleIos = false,
    bool HiddenOnAppleMac = false,
    bool HiddenOnWindows = false,
    bool HiddenOnNoPurchase = false,
    bool HiddenOnOpenAndroid = false,
    bool HiddenOnAmazonIap = false,
    bool HiddenOnSamsungIap = false);
