/*
 * Defines the allowed event kind strings as constants and checks a candidate kind against the full
 * list.
 */
using System;

namespace GarreLor.Domain.Entities;

public static class AnalyticsEventKinds
{
    public const string PageView = "page_view";
    public const string StoryDetailView = "story_detail_view";
    public const string CategoryView = "category_view";
    public const string SearchPerformed = "search_performed";
    public const string ChapterReadOpen = "chapter_read_open";
    public const string DwellHeartbeat = "dwell_heartbeat";
    public const string PageReadComplete = "page_read_complete";
    public const string StoryFinished = "story_finished";

    public const string ThemeChanged = "theme_changed";
    public const string AuthSignIn = "auth_signin";
    public const string AuthSignOut = "auth_signout";

    public const string RecommendationShown = "recommendation_shown";
    public const string RecommendationClicked = "recommendation_clicked";

    public const string ReadOnClick = "read_on_click";

    public const string NewsletterOpened = "newsletter_opened";
    public const string NewsletterLinkClicked = "newsletter_link_clicked";

    public const string CampaignOpened = "campaign_opened";
    public const string CampaignLinkClicked = "campaign_link_clicked";

    public const string AudioPlayStart = "audio_play_start";
    public const string AudioProgress = "audio_progress";
    public const string AudioComplete = "audio_complete";

    public const string EngagementComment = "engagement_comment";
    public const string EngagementFavorite = "engagement_favorite";
    public const string EngagementRating = "engagement_rating";

    public const string ShortLinkClicked = "short_link_clicked";

    public const string BrowserVerified = "browser_verified";

    /// <summary>
    /// IsValid searches only this array, so any new constant must also be added here or IsValid
    /// rejects it. It currently lists all 26 constants above, each exactly once.
    /// </summary>
    public static readonly string[] All =
    {
        PageView,
        StoryDetailView,
        CategoryView,
        SearchPerformed,
        ChapterReadOpen,
        DwellHeartbeat,
        PageReadComplete,
        StoryFinished,
        ThemeChanged,
        AuthSignIn,
        AuthSignOut,
        RecommendationShown,
        RecommendationClicked,
        ReadOnClick,
        NewsletterOpened,
        NewsletterLinkClicked,
        CampaignOpened,
        CampaignLinkClicked,
        AudioPlayStart,
        AudioProgress,
        AudioComplete,
        EngagementComment,
        EngagementFavorite,
        EngagementRating,
        ShortLinkClicked,
        BrowserVerified
    };

    /// <summary>
    /// This is a linear scan using ordinal, case-sensitive string equality, so "page_view" passes
    /// but "Page_View" fails. A null kind returns false because no entry is null.
    /// </summary>
    public static bool IsValid(string kind) => Array.IndexOf(All, kind) >= 0;
}
