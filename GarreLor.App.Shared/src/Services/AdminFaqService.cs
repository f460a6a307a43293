/*
 * Two immutable records carry editable FAQ data, a category and an entry, each pairing every text
 * with a De-suffixed counterpart.
 */
namespace GarreLor.App.Shared.Services;

/// <summary>
/// Only the two descriptions are nullable; every other text must be supplied.
/// </summary>
public sealed record AdminFaqCategoryEditDto(
    int Id,
    string Slug,
    string Name,
    string NameDe,
    string? Description,
    string? DescriptionDe,
    string IconName,
    int DisplayOrder,
    bool IsHidden);

/// <summary>
/// Callers passing only the first eight values get GatingFlag null and every HiddenOn flag false.
/// </summary>
public sealed record AdminFaqEditDto(
    int Id,
    int FaqCategoryId,
    string Question,
    string QuestionDe,
    string AnswerMarkdown,
    string AnswerMarkdownDe,
    int DisplayOrder,
    bool IsPublished,
    string? GatingFlag = null,
    bool HiddenOnWeb = false,
    bool HiddenOnGooglePlay = false,
    bool HiddenOnAppleIos = false,
    bool HiddenOnAppleMac = false,
    bool HiddenOnWindows = false,
    bool HiddenOnNoPurchase = false,
    bool HiddenOnOpenAndroid = false,
    bool HiddenOnAmazonIap = false,
    bool HiddenOnSamsungIap = false);
