namespace GarreLor.App.Shared.Services.Ga4;

/// <summary>
/// The closed list of event names the deep tracker may send.
/// </summary>
public static class Ga4Events
{
    /// <summary>New account completed sign-up.</summary>
    public const string SignUp = "sign_up";

    /// <summary>Existing account logged in.</summary>
    public const string Login = "login";

    /// <summary>Story detail opened.</summary>
    public const string StoryStart = "story_start";

    /// <summary>Story content viewed.</summary>
    public const string StoryView = "story_view";

    /// <summary>Reading progress milestone.</summary>
    public const string StoryProgress = "story_progress";

    /// <summary>Story reading completed (100%).</summary>
    public const string StoryComplete = "story_complete";

    /// <summary>Story audio playback started.</summary>
    public const string AudioPlay = "audio_play";

    /// <summary>Author followed.</summary>
    public const string FollowAuthor = "follow_author";

    /// <summary>Story draft created.</summary>
    public const string DraftCreated = "draft_created";

    /// <summary>Story published.</summary>
    public const string StoryPublished = "story_published";

    /// <summary>Newsletter subscription succeeded.</summary>
    public const string NewsletterSubscribe = "newsletter_subscribe";

    /// <summary>Credit purchase verified and granted (client-side).</summary>
    public const string Purchase = "purchase";

    /// <summary>Every name this tracker may send, in §4 order.</summary>
    public static readonly IReadOnlyList<string> All =
    [
        SignUp,
        Login,
        StoryStart,
        StoryView,
        StoryProgress,
        StoryComplete,
        AudioPlay,
        FollowAuthor,
        DraftCreated,
        StoryPublished,
        NewsletterSubscribe,
        Purchase,
    ];
}
