using System.Globalization;

namespace GarreLor.App.Shared.Services.Ga4;

/// <summary>
/// Typed helpers for the closed deep-tracker event list.
/// Every helper funnels through
/// <see cref="IGa4EventTracker.TrackAsync"/>.
/// </summary>
/// <remarks>
/// <para>
/// Story events carry <c>content_type = "story"</c> plus the story id,
/// category and language as <c>content_id</c> / <c>item_category</c> /
/// <c>language</c>.
/// </para>
/// <para>
/// <b>Dedupe keys</b> are optional and passed through to the tracker.
/// </para>
/// </remarks>
public static class Ga4EventTrackerExtensions
{
    /// <summary>
    /// Every story event sends this fixed content_type, so reports can filter story events by it.
    /// </summary>
    private const string ContentTypeStory = "story";

    /// <summary>Sends <c>sign_up</c> with the derived auth method.</summary>
    public static Task TrackSignUpAsync(
        this IGa4EventTracker tracker, string method, string? dedupeKey = null)
    {
        return tracker.TrackAsync(
            Ga4Events.SignUp,
            new Dictionary<string, object?> { [Ga4EventParameters.Method] = method },
            dedupeKey);
    }

    /// <summary>Sends <c>login</c> with the derived auth method.</summary>
    public static Task TrackLoginAsync(
        this IGa4EventTracker tracker, string method, string? dedupeKey = null)
    {
        return tracker.TrackAsync(
            Ga4Events.Login,
            new Dictionary<string, object?> { [Ga4EventParameters.Method] = method },
            dedupeKey);
    }

    /// <summary><c>story_start</c> when the reader opens a story detail page.</summary>
    public static Task TrackStoryStartAsync(
        this IGa4EventTracker tracker,
        int storyId,
        string category,
        string language,
        string? dedupeKey = null)
    {
        return tracker.TrackAsync(
            Ga4Events.StoryStart,
            StoryParameters(storyId, category, language),
            dedupeKey);
    }

    /// <summary><c>story_view</c> when story content is actually viewed.</summary>
    public static Task TrackStoryViewAsync(
        this IGa4EventTracker tracker,
        int storyId,
        string category,
        string language,
        string? dedupeKey = null)
    {
        return tracker.TrackAsync(
            Ga4Events.StoryView,
            StoryParameters(storyId, category, language),
            dedupeKey);
    }

    /// <summary>
    /// <c>story_progress</c> at a reading milestone, with the percent reached.
    /// </summary>
    public static Task TrackStoryProgressAsync(
        this IGa4EventTracker tracker,
        int storyId,
        int percent,
        string category,
        string language,
        string? dedupeKey = null)
    {
        var parameters = StoryParameters(storyId, category, language);
        // Added to the shared story bag, so story_progress carries the story parameters plus
        // percent.
        parameters[Ga4EventParameters.Percent] = percent;
        return tracker.TrackAsync(Ga4Events.StoryProgress, parameters, dedupeKey);
    }

    /// <summary><c>story_complete</c> when reading reaches 100%.</summary>
    public static Task TrackStoryCompleteAsync(
        this IGa4EventTracker tracker,
        int storyId,
        string category,
        string language,
        string? dedupeKey = null)
    {
        return tracker.TrackAsync(
            Ga4Events.StoryComplete,
            StoryParameters(storyId, category, language),
            dedupeKey);
    }

    /// <summary><c>audio_play</c> when story audio playback starts.</summary>
    public static Task TrackAudioPlayAsync(
        this IGa4EventTracker tracker,
        int storyId,
        string category,
        string language,
        string? dedupeKey = null)
    {
        return tracker.TrackAsync(
            Ga4Events.AudioPlay,
            StoryParameters(storyId, category, language),
            dedupeKey);
    }

    /// <summary>
    /// <c>follow_author</c>. <paramref name="source"/> names the follow
    /// surface the caller knows.
    /// </summary>
    public static Task TrackFollowAuthorAsync(
        this IGa4EventTracker tracker, string source, string? dedupeKey = null)
    {
        return tracker.TrackAsync(
            Ga4Events.FollowAuthor,
            new Dictionary<string, object?> { [Ga4EventParameters.Source] = source },
            dedupeKey);
    }

    /// <summary><c>draft_created</c> with the source that created the draft.</summary>
    public static Task TrackDraftCreatedAsync(
        this IGa4EventTracker tracker, string source, string? dedupeKey = null)
    {
        return tracker.TrackAsync(
            Ga4Events.DraftCreated,
            new Dictionary<string, object?> { [Ga4EventParameters.Source] = source },
            dedupeKey);
    }

    /// <summary>
    /// <c>story_published</c> when a story is published.
    /// </summary>
    public static Task TrackStoryPublishedAsync(
        this IGa4EventTracker tracker,
        int storyId,
        string category,
        string language,
        string? dedupeKey = null)
    {
        return tracker.TrackAsync(
            Ga4Events.StoryPublished,
            StoryParameters(storyId, category, language),
            dedupeKey);
    }

    /// <summary>
    /// <c>newsletter_subscribe</c> after a successful subscription. Carries
    /// only the source, never an email.
    /// </summary>
    public static Task TrackNewsletterSubscribeAsync(
        this IGa4EventTracker tracker, string source, string? dedupeKey = null)
    {
        return tracker.TrackAsync(
            Ga4Events.NewsletterSubscribe,
            new Dictionary<string, object?> { [Ga4EventParameters.Source] = source },
            dedupeKey);
    }

    /// <summary>
    /// Client-side <c>purchase</c> after verification grants the pack. Value
    /// is rounded to 2 dp and the currency uppercased.
    /// </summary>
    public static Task TrackPurchaseAsync(
        this IGa4EventTracker tracker,
        string transactionId,
        decimal? value,
        string? currency,
        string itemId,
        string itemCategory,
        string? dedupeKey = null)
    {
        // Blank currency normalises to null, which drops value and currency together below.
        var normalizedCurrency = Ga4EventParameters.NormalizeCurrency(currency);

        // GA4 wants value + currency together; if the store did not give
        // us a convertible pair, purchase is still sent without revenue.
        var parameters = new Dictionary<string, object?>
        {
            [Ga4EventParameters.TransactionId] = transactionId,
            [Ga4EventParameters.ItemId] = itemId,
            [Ga4EventParameters.ItemCategory] = itemCategory,
        };

        // Value and currency are sent both or neither; the event itself is still sent, only
        // without revenue.
        if (value is not null && normalizedCurrency is not null)
        {
            parameters[Ga4EventParameters.Value] = Ga4EventParameters.NormalizeValue(value.Value);
            parameters[Ga4EventParameters.Currency] = normalizedCurrency;
        }

        return tracker.TrackAsync(Ga4Events.Purchase, parameters, dedupeKey);
    }

    private static Dictionary<string, object?> StoryParameters(
        int storyId, string category, string language)
    {
        return new Dictionary<string, object?>
        {
            [Ga4EventParameters.ContentType] = ContentTypeStory,
            [Ga4EventParameters.ContentId] = storyId.ToString(CultureInfo.InvariantCulture),
            [Ga4EventParameters.ItemCategory] = category,
            [Ga4EventParameters.Language] = language,
        };
    }
}
