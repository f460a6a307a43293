namespace GarreLor.App.Shared.Services.MobileAnalytics;

/// <summary>
/// The events this track reports — and the ones DELIBERATELY absent.
///
/// <para>
/// Excluded on purpose (<see cref="DeliberatelyExcluded"/>): <c>login</c>,
/// <c>story_start</c>, <c>story_view</c>, <c>story_progress</c> and
/// <c>audio_play</c>, which another track already reports — reporting them here as
/// well would double count them.
/// </para>
/// </summary>
public static class MobileAnalyticsEvents
{
    /// <summary>A creator account was created.</summary>
    public const string SignUp = "sign_up";
    /// <summary>A reader finished the final chapter of a story on-device.</summary>
    public const string StoryComplete = "story_complete";
    /// <summary>A reader followed an author.</summary>
    public const string FollowAuthor = "follow_author";
    /// <summary>A creator began a new draft on-device.</summary>
    public const string DraftCreated = "draft_created";
    /// <summary>A creator published a story on-device.</summary>
    public const string StoryPublished = "story_published";
    /// <summary>A reader subscribed to the newsletter.</summary>
    public const string NewsletterSubscribe = "newsletter_subscribe";
    /// <summary>A purchase completed.</summary>
    public const string Purchase = "purchase";

    /// <summary>
    /// The closed set of events the mobile host may report. An unknown name is dropped
    /// with a warning, so a typo or a stray call never lands a number nobody audits.
    /// </summary>
    public static readonly IReadOnlySet<string> All = new HashSet<string>(StringComparer.Ordinal)
    {
        SignUp,
        StoryComplete,
        FollowAuthor,
        DraftCreated,
        StoryPublished,
        NewsletterSubscribe,
        Purchase,
    };

    /// <summary>
    /// The event names this host DELIBERATELY does not emit because another track
    /// already reports them.
    /// </summary>
    public static readonly IReadOnlySet<string> DeliberatelyExcluded = new HashSet<string>(StringComparer.Ordinal)
    {
        "login",
        "story_start",
        "story_view",
        "story_progress",
        "audio_play",
    };
}
