namespace GarreLor.Shared.DTOs.Support;

/// <summary>
/// POST/PUT body for admin help-article upsert. <see cref="BodyMarkdown"/> is
/// treated as raw user-supplied Markdown; the server sanitises to HTML at
/// write time via the shared MarkdownService + HtmlSanitizer pipeline.
/// English IS the base — <see cref="Title"/>/<see cref="Summary"/>/<see cref="BodyMarkdown"/>
/// populate the unsuffixed columns; only the <c>De</c> fields are non-English.
/// </summary>
public class UpsertHelpArticleRequest
{
    public int HelpCategoryId { get; set; }
    public string Slug { get; set; } = string.Empty;
    /// <summary>
    /// Each De field is optional; null leaves that value with no German counterpart.
    /// </summary>
    public string? SlugDe { get; set; }
    public string Title { get; set; } = string.Empty;
    public string? TitleDe { get; set; }
    public string? Summary { get; set; }
    public string? SummaryDe { get; set; }
    public string BodyMarkdown { get; set; } = string.Empty;
    public string? BodyMarkdownDe { get; set; }
    public int DisplayOrder { get; set; }
    /// <summary>
    /// Starts as true, so an article created from a body that omits this flag is published straight
    /// away.
    /// </summary>
    public bool IsPublished { get; set; } = true;
    public bool IsFeatured { get; set; }

    // Per-release catalog visibility (store hides). Each flag hides the
    // article on one release channel; all default to visible.
    public bool HiddenOnWeb { get; set; }
    /// <summary>
    /// Each flag is independent; several may be true at once, and the release channel it applies to
    /// is decided by the server.
    /// </summary>
    public bool HiddenOnGooglePlay { get; set; }
    public bool HiddenOnAppleIos { get; set; }
    public bool HiddenOnAppleMac { get; set; }

    public bool HiddenOnWindows { get; set; }
    public bool HiddenOnNoPurchase { get; set; }
    public bool HiddenOnOpenAndroid { get; set; }

    public bool HiddenOnAmazonIap { get; set; }
    public bool HiddenOnSamsungIap { get; set; }

    /// <summary>
    /// Property initializers, not constructor defaults, apply when binding from JSON, so
    /// IsPublished is true here but is required by the positional constructor.
    /// </summary>
    public UpsertHelpArticleRequest() { }

    public UpsertHelpArticleRequest(
        int helpCategoryId,
        string slug,
        string? slugDe,
        string title,
        string? titleDe,
        string? summary,
        string? summaryDe,
        string bodyMarkdown,
        string? bodyMarkdownDe,
        int displayOrder,
        bool isPublished,
        bool isFeatured,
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
        HelpCategoryId = helpCategoryId;
        Slug = slug;
        SlugDe = slugDe;
        Title = title;
        TitleDe = titleDe;
        Summary = summary;
        SummaryDe = summaryDe;
        BodyMarkdown = bodyMarkdown;
        BodyMarkdownDe = bodyMarkdownDe;
        DisplayOrder = displayOrder;
        IsPublished = isPublished;
        IsFeatured = isFeatured;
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
