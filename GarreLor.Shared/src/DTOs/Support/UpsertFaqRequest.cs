/*
 * Carries what an admin sends to create or replace one FAQ entry: its category, the English
 * question and Markdown answer with optional German copies, and its sort position. It also holds a
 * published switch, an optional gating flag and nine hide switches, one per release channel.
 */
namespace GarreLor.Shared.DTOs.Support;

/// <summary>
/// POST/PUT body for admin FAQ upsert.
/// </summary>
public class UpsertFaqRequest
{
    public int FaqCategoryId { get; set; }
    public string Question { get; set; } = string.Empty;
    public string? QuestionDe { get; set; }
    public string AnswerMarkdown { get; set; } = string.Empty;
    public string? AnswerMarkdownDe { get; set; }
    public int DisplayOrder { get; set; }
    /// <summary>
    /// IsPublished starts true, unlike the other bools, so a body that leaves it out yields a
    /// published entry.
    /// </summary>
    public bool IsPublished { get; set; } = true;

    /// <summary>
    /// Optional feature-flag name — entry is hidden unless that flag is enabled.
    /// </summary>
    public string? GatingFlag { get; set; }

    // Per-release catalog visibility (store hides). See
    // UpsertHelpArticleRequest. All flags default to visible.
    public bool HiddenOnWeb { get; set; }
    public bool HiddenOnGooglePlay { get; set; }
    public bool HiddenOnAppleIos { get; set; }
    public bool HiddenOnAppleMac { get; set; }

    public bool HiddenOnWindows { get; set; }
    public bool HiddenOnNoPurchase { get; set; }
    public bool HiddenOnOpenAndroid { get; set; }

    public bool HiddenOnAmazonIap { get; set; }
    public bool HiddenOnSamsungIap { get; set; }

    /// <summary>
    /// Keeps the property defaults, so a new entry is published and shown on all nine channels.
    /// </summary>
    public UpsertFaqRequest() { }

    /// <summary>
    /// Only the gating flag and the nine hide flags have default arguments, so a caller must always
    /// pass isPublished and does not get the property's true default.
    /// </summary>
    public UpsertFaqRequest(
        int faqCategoryId,
        string question,
        string? questionDe,
        string answerMarkdown,
        string? answerMarkdownDe,
        int displayOrder,
        bool isPublished,
        string? gatingFlag = null,
        bool hiddenOnWeb = false,
        bool hiddenOnGooglePlay = false,
        bool hiddenOnAppleIos = false,
        bool hiddenOnAppleMac = false,
        bool hiddenOnWindows = false,
        bool hiddenOnNoPurchase = false,
        bool hiddenOnOpenAndroid = false,
        bool hiddenOnAmazonIap = false,
        bool hiddenOnSamsungIap = false)
    {
        FaqCategoryId = faqCategoryId;
        Question = question;
        QuestionDe = questionDe;
        AnswerMarkdown = answerMarkdown;
        AnswerMarkdownDe = answerMarkdownDe;
        DisplayOrder = displayOrder;
        IsPublished = isPublished;
        GatingFlag = gatingFlag;
        HiddenOnWeb = hiddenOnWeb;
        HiddenOnGooglePlay = hiddenOnGooglePlay;
        HiddenOnAppleIos = hiddenOnAppleIos;
        HiddenOnAppleMac = hiddenOnAppleMac;
        HiddenOnWindows = hiddenOnWindows;
        HiddenOnNoPurchase = hiddenOnNoPurchase;
        HiddenOnOpenAndroid = hiddenOnOpenAndroid;
        HiddenOnAmazonIap = hiddenOnAmazonIap;
        HiddenOnSamsungIap = hiddenOnSamsungIap;
    }
}
