/*
 * Decides which guided tour, if any, belongs to a page address and whether that tour is switched
 * on. ForRoute cleans the address, refuses the staff areas, then returns the first
 * TourRegistry.All entry whose RoutePattern matches segment by segment. The TourKeys constants
 * link three places that must stay in step: the registry entries, the arms of IsTourEnabled and
 * the OR chain in AnyTourEnabled. A registry key without an IsTourEnabled arm throws rather than
 * reading as off. HelpTopics is a separate fixed list of topic keys.
 */
using GarreLor.Shared.Configuration;

namespace GarreLor.Shared.Onboarding
{
    /// <summary>
    /// Holds the help topic keys as ordinal constants, with All listing each one once in
    /// declaration order.
    /// </summary>
    public static class HelpTopics
    {
        public const string PublishingASerial = "publishing-a-serial";
        public const string CategoriesAndTags = "categories-and-tags";
        public const string CoverTextLayers = "cover-text-layers";
        public const string CreditsAndWallet = "credits-and-wallet";
        public const string WhatPremiumIncludes = "what-premium-includes";
        public const string CreatingAVoiceClone = "creating-a-voice-clone";
        public const string AudioNarrationExplained = "audio-narration-explained";
        public const string WhyYouSeeAds = "why-you-see-ads";

        /// <summary>
        /// Keep this array in step with the constants above; a constant that is added but not
        /// listed here is left out of anything that enumerates All.
        /// </summary>
        public static IReadOnlyList<string> All { get; } = new[]
        {
            PublishingASerial,
            CategoriesAndTags,
            CoverTextLayers,
            CreditsAndWallet,
            WhatPremiumIncludes,
            CreatingAVoiceClone,
            AudioNarrationExplained,
            WhyYouSeeAds,
        };
    }

    /// <summary>
    /// RoutePattern is a slash-separated template in which a segment written as "{}" matches any
    /// one path segment; see TourRegistry.Matches. Steps keeps its list order.
    /// </summary>
    public sealed record TourDefinition(
        string Key,
        string RoutePattern,
        IReadOnlyList<TourStep> Steps);

    public static class TourFeatureFlags
    {
        /// <summary>
        /// A switch on string constants compares case-sensitively, so "Home" or a null key falls to
        /// the default arm and throws. It does not return false.
        /// </summary>
        public static bool IsTourEnabled(this IFeatureFlags flags, string tourKey)
        {
            ArgumentNullException.ThrowIfNull(flags);

            return tourKey switch
            {
                TourKeys.Home => flags.OnboardingTourHomeEnabled,
                TourKeys.MyStories => flags.OnboardingTourMyStoriesEnabled,
                TourKeys.Write => flags.OnboardingTourWriteEnabled,
                TourKeys.Read => flags.OnboardingTourReadEnabled,
                TourKeys.CoverDesigner => flags.OnboardingTourCoverDesignerEnabled,
                TourKeys.Settings => flags.OnboardingTourSettingsEnabled,
                _ => throw new ArgumentOutOfRangeException(
                    nameof(tourKey),
                    tourKey,
                    "No onboarding-tour feature flag is mapped to this tour key. Every TourRegistry entry needs a matching RuntimeFeatureFlagKeys.OnboardingTour*Enabled flag and an arm in TourFeatureFlags.IsTourEnabled — a missing arm must never resolve to 'off', because that is indistinguishable from an operator turning the tour off and the tour would silently never appear again.")
            };
        }

        /// <summary>
        /// ORs the same six flags that IsTourEnabled maps, stopping at the first true one; a new
        /// tour flag has to be added in both places.
        /// </summary>
        public static bool AnyTourEnabled(this IFeatureFlags flags)
        {
            ArgumentNullException.ThrowIfNull(flags);

            return flags.OnboardingTourHomeEnabled
                || flags.OnboardingTourMyStoriesEnabled
                || flags.OnboardingTourWriteEnabled
                || flags.OnboardingTourReadEnabled
                || flags.OnboardingTourCoverDesignerEnabled
                || flags.OnboardingTourSettingsEnabled;
        }
    }

    public static class TourKeys
    {
        public const string Home = "home";
        public const string MyStories = "my-stories";
        public const string Write = "write";
        public const string Read = "read";
        public const string CoverDesigner = "cover-designer";
        public const string Settings = "settings";

        /// <summary>
        /// Ordinal comparison makes keys case-sensitive, matching the exact-constant arms in
        /// TourFeatureFlags.IsTourEnabled.
        /// </summary>
        private static readonly HashSet<string> s_all = new(StringComparer.Ordinal)
        {
            Home,
            MyStories,
            Write,
            Read,
            CoverDesigner,
            Settings,
        };

        /// <summary>
        /// Exposes the set itself. HashSet does not promise an enumeration order, so callers should
        /// not rely on one.
        /// </summary>
        public static IReadOnlyCollection<string> All => s_all;

        /// <summary>
        /// A null key gives false here rather than throwing.
        /// </summary>
        public static bool IsKnown(string key) => s_all.Contains(key);
    }

    public static class TourRegistry
    {
        public const int CurrentVersion = 2;

        /// <summary>
        /// Returns null for a blank address, a staff area or an address with no matching pattern;
        /// otherwise it returns the first matching entry in All order.
        /// </summary>
        public static TourDefinition? ForRoute(string relativePath)
        {
            if (string.IsNullOrWhiteSpace(relativePath))
            {
                return null;
            }

            // Drops the query and the fragment, then any trailing slashes. For example
            // "/write/42/?tab=x" becomes "/write/42", and "/" or "?x" become empty.
            string path = relativePath.Split('?', '#')[0].TrimEnd('/');
            // An address that is empty after cleaning is treated as the home page, so the root
            // address gets the Home tour.
            if (path.Length == 0)
            {
                path = "/home";
            }

            // This check runs before matching so that no tour is offered under these prefixes,
            // even if a pattern there is added later.
            if (IsStaffArea(path))
            {
                return null;
            }

            return All.FirstOrDefault(t => Matches(t.RoutePattern, path));
        }

        private static bool IsStaffArea(string path)
        {
            // This is a plain prefix test, ignoring case, so "/Admin/users" and "/administrator"
            // are both excluded. Only addresses that start with a slash are caught.
            return path.StartsWith("/admin", StringComparison.OrdinalIgnoreCase)
                || path.StartsWith("/management", StringComparison.OrdinalIgnoreCase)
                || path.StartsWith("/moderation", StringComparison.OrdinalIgnoreCase)
                || path.StartsWith("/developer", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Segments come from splitting on '/' with empty entries removed, so leading, doubled or
        /// trailing slashes do not matter. The counts must be equal, so "{}" stands for exactly one
        /// segment.
        /// </summary>
        private static bool Matches(string pattern, string path)
        {
            string[] patternParts = pattern.Split('/', StringSplitOptions.RemoveEmptyEntries);
            string[] pathParts = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
            // For example, "/stories/abc/read" has 3 segments against the 4 in
            // "/stories/{}/read/{}", so it fails here. Also, "/write/7/publish/cover/designer" can
            // never match "/write/{}".
            if (patternParts.Length != pathParts.Length)
            {
                return false;
            }

            for (int i = 0; i < patternParts.Length; i++)
            {
                // Only the pattern side treats "{}" as a wildcard. A path segment spelled "{}" is
                // compared like any other text.
                if (patternParts[i] == "{}")
                {
                    continue;
                }

                // Literal segments are compared ignoring case, so "/My-Stories" matches
                // "/my-stories".
                if (!string.Equals(patternParts[i], pathParts[i], StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// There is one entry per TourKeys key, and each key here needs an IsTourEnabled arm or
        /// that call throws. ForRoute takes the first match, so where two patterns have the same
        /// segment count and overlap, the earlier entry wins. The first step of every tour sets
        /// HighContrast, and steps without a placement argument take TourStep's default.
        /// </summary>
        public static IReadOnlyList<TourDefinition> All { get; } = new List<TourDefinition>
        {
            new TourDefinition(
                TourKeys.CoverDesigner,
                "/write/{}/publish/cover/designer",
                new List<TourStep>
                {
                    new TourStep("cover-designer-canvas", "Tour_CoverDesigner_Canvas_Title", "Tour_CoverDesigner_Canvas_Body", TourPlacement.Auto, HighContrast: true),
                    new TourStep("cover-designer-toggle-tools", "Tour_CoverDesigner_Tools_Title", "Tour_CoverDesigner_Tools_Body", TourPlacement.Below),
                    new TourStep("cover-designer-add-layer", "Tour_CoverDesigner_AddLayer_Title", "Tour_CoverDesigner_AddLayer_Body", TourPlacement.Start),
                    new TourStep("cover-designer-save", "Tour_CoverDesigner_Save_Title", "Tour_CoverDesigner_Save_Body", TourPlacement.Below),
                }),

            new TourDefinition(
                TourKeys.Write,
                "/write/{}",
                new List<TourStep>
                {
                    new TourStep("write-story-title", "Tour_Write_Title_Title", "Tour_Write_Title_Body", TourPlacement.Below, HighContrast: true),
                    new TourStep("write-chapter-list", "Tour_Write_Chapters_Title", "Tour_Write_Chapters_Body"),
                    new TourStep("write-page-tab-details", "Tour_Write_Details_Title", "Tour_Write_Details_Body", TourPlacement.Below),
                    new TourStep("write-save-state", "Tour_Write_Autosave_Title", "Tour_Write_Autosave_Body", TourPlacement.Below),
                    new TourStep("write-publish", "Tour_Write_Publish_Title", "Tour_Write_Publish_Body", TourPlacement.Below),
                }),

            new TourDefinition(
                TourKeys.MyStories,
                "/my-stories",
                new List<TourStep>
                {
                    new TourStep("my-stories-new-story-btn", "Tour_MyStories_New_Title", "Tour_MyStories_New_Body", TourPlacement.Below, HighContrast: true),
                    new TourStep("side-nav-my-stories-published", "Tour_MyStories_Published_Title", "Tour_MyStories_Published_Body", TourPlacement.End),
                    new TourStep("side-nav-my-stories-drafts", "Tour_MyStories_Drafts_Title", "Tour_MyStories_Drafts_Body", TourPlacement.End),
                }),

            new TourDefinition(
                TourKeys.Read,
                "/stories/{}/read/{}",
                new List<TourStep>
                {
                    new TourStep("reader-next-page", "Tour_Read_Pages_Title", "Tour_Read_Pages_Body", TourPlacement.Above, HighContrast: true),
                    new TourStep("reader-progress-track", "Tour_Read_Progress_Title", "Tour_Read_Progress_Body", TourPlacement.Below),
                    new TourStep("reader-open-settings", "Tour_Read_Settings_Title", "Tour_Read_Settings_Body", TourPlacement.Below),
                    new TourStep("reader-toggle-comments", "Tour_Read_Comments_Title", "Tour_Read_Comments_Body", TourPlacement.Below),
                }),

            new TourDefinition(
                TourKeys.Settings,
                "/profile",
                new List<TourStep>
                {
                    new TourStep("profile-hub-identity", "Tour_Settings_Hub_Title", "Tour_Settings_Hub_Body", TourPlacement.Auto, HighContrast: true),
                    new TourStep("profile-subscription-link", "Tour_Settings_Premium_Title", "Tour_Settings_Premium_Body"),
                    new TourStep("profile-credits-link", "Tour_Settings_Credits_Title", "Tour_Settings_Credits_Body"),
                    new TourStep("profile-theme-link", "Tour_Settings_Theme_Title", "Tour_Settings_Theme_Body"),
                }),

            new TourDefinition(
                TourKeys.Home,
                "/home",
                new List<TourStep>
                {
                    new TourStep("home-hero-primary", "Tour_Home_Welcome_Title", "Tour_Home_Welcome_Body", TourPlacement.Auto, HighContrast: true),
                    new TourStep("home-quick-filters", "Tour_Home_Filters_Title", "Tour_Home_Filters_Body", TourPlacement.Below),
                    new TourStep("home-worlds-grid", "Tour_Home_Worlds_Title", "Tour_Home_Worlds_Body"),
                    new TourStep("home-trending", "Tour_Home_Trending_Title", "Tour_Home_Trending_Body"),
                    new TourStep("bottom-nav-my-stories", "Tour_Home_Write_Title", "Tour_Home_Write_Body", TourPlacement.Above),
                }),
        };
    }
}
