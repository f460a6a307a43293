/*
 * Renders the detail page for a story chosen by numeric id, by slug, or by slug plus a pinned
 * version. From this page readers can rate, favourite, comment, listen, download for offline use
 * and open the reader. OnParametersSetAsync calls LoadAsync, which fetches the story through the
 * offline-aware loader and falls back to an age-gate probe or not-found when nothing comes back.
 * Otherwise LoadAsync fills the private fields that BuildRenderTree reads, and skips origin-only
 * data such as versions, comments, audio and ratings when the load was offline. Event handlers
 * update those same fields, call the API client, and roll back with a toast when the call returns
 * null or throws. Subscriptions made during initialization are removed in Dispose, which
 * DisposeAsync runs before stopping the JS dwell heartbeat and releasing any staged offline cover.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Components.Recommendations;
using GarreLor.App.Shared.Pages.Stories.Components;
using GarreLor.App.Shared.Pages.StoriesPages.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.App.Shared.Services.AgeSignals;
using GarreLor.App.Shared.Services.Offline;
using GarreLor.Ads.Abstractions;
using GarreLor.Offline.Abstractions;
using GarreLor.Shared.Ads;
using GarreLor.Shared.Audio;
using GarreLor.Shared.Configuration;
using GarreLor.Shared.DTOs;
using GarreLor.Domain.Entities;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

namespace GarreLor.App.Shared.Pages.StoriesPages;

/// <summary>
/// Story detail page: loads a single story by id or slug, lets readers leave a star rating and
/// comments, and renders the chapter list ordered by <see cref="ChapterDto.OrderIndex"/>.
///
/// <para>Canonical URLs are <c>/stories/&lt;slug&gt;</c> and <c>/stories/&lt;slug&gt;/v/&lt;n&gt;</c>;
/// the version dropdown inside the hero navigates between version-pinned URLs.</para>
/// </summary>
[Route("/stories/{Id:int}")]
[Route("/stories/{Slug}")]
[Route("/stories/{Slug}/v/{VersionNumber:int}")]
public class Detail : ComponentBase, IDisposable, IAsyncDisposable
{
    /// <summary>
    /// Scope attribute added to every element this page renders, so its isolated stylesheet rules
    /// match. The same token is also written inside the literal markup strings below, so changing
    /// it here without changing them leaves those fragments unstyled.
    /// </summary>
    private const string CssScope = "b-0fynyvticq";

    /// <summary>
    /// These flags gate several parts of the page: indexing and monetisation of imported stories,
    /// the attribution block, serial subscriptions, own-voice narration and the admin delete
    /// section.
    /// </summary>
    [Inject] private GarreLor.Shared.Configuration.IFeatureFlags Flags { get; set; } = default!;
    [Inject] private IJSRuntime JS { get; set; } = default!;
    /// <summary>
    /// LC, LP, HomeL, LG, LR and L each resolve keys from a separate resource set. A key looked up
    /// through a localizer other than the one whose resources define it will not resolve, so keep
    /// each key paired with its localizer.
    /// </summary>
    [Inject] private IStringLocalizer<GarreLor.App.Shared.Resources.ComponentsResource> LC { get; set; } = default!;
    [Inject] private IStringLocalizer<GarreLor.App.Shared.Resources.ProfileResource> LP { get; set; } = default!;
    [Inject] private ILogger<Detail> Logger { get; set; } = default!;
    [Inject] private IStringLocalizer<GarreLor.App.Shared.Resources.HomeResource> HomeL { get; set; } = default!;
    [Inject] private IStringLocalizer<GarreLor.App.Shared.Resources.GeneralResource> LG { get; set; } = default!;
    [Inject] private IStringLocalizer<GarreLor.App.Shared.Resources.ReportResource> LR { get; set; } = default!;
    [Inject] private IStringLocalizer<GarreLor.App.Shared.Resources.StoriesResource> L { get; set; } = default!;

    /// <summary>URL slug of the story (e.g. <c>clockwork-wren</c>).</summary>
    [Parameter] public string? Slug { get; set; }

    /// <summary>Numeric id for the int route; only used when no <see cref="Slug"/> is given.</summary>
    [Parameter] public int Id { get; set; }

    /// <summary>Version number the URL pinned (<c>/stories/{Slug}/v/{VersionNumber}</c>). Null = latest.</summary>
    [Parameter] public int? VersionNumber { get; set; }

    /// <summary>
    /// Shows every failure toast on this page. Each toast id combines a purpose, an entity id and
    /// the current ticks, so repeated failures get distinct ids.
    /// </summary>
    [Inject] private IToastService Toast { get; set; } = default!;
    /// <summary>
    /// Raises story activity events that HandleStoryActivity filters. LoadAsync joins and leaves
    /// story groups, and _joinedStoryId records which group is currently joined.
    /// </summary>
    [Inject] private ILiveNotificationClient LiveNotifications { get; set; } = default!;
    /// <summary>
    /// Queried only on online loads; its result drives the read button label, the resume hint and
    /// the target page in StartReading.
    /// </summary>
    [Inject] private IReadingProgressService ReadingProgress { get; set; } = default!;
    [Inject] private ICultureService CultureService { get; set; } = default!;
    /// <summary>
    /// Builds the absolute story URLs used by the Open Graph tags, the JSON-LD document and the
    /// share buttons.
    /// </summary>
    [Inject] private IShareUrlService ShareUrls { get; set; } = default!;
    [Inject] private IAudioPlayerState Player { get; set; } = default!;
    /// <summary>
    /// Called only from LoadAsync. Its result supplies the story together with the WasOffline and
    /// FromCache flags that drive every offline branch on this page.
    /// </summary>
    [Inject] private GarreLor.App.Shared.Services.Offline.OfflineStoryLoader StoryLoader { get; set; } = default!;
    /// <summary>
    /// Covers staged through this store are released at the start of each load and in DisposeAsync;
    /// _offlineCoverStoryId records which story's cover is held.
    /// </summary>
    [Inject] private GarreLor.App.Shared.Services.Offline.IOfflineCoverStore CoverStore { get; set; } = default!;
    /// <summary>
    /// Signalled only after a successful add-favourite, and that call is not awaited.
    /// </summary>
    [Inject] private IReviewPromptCoordinator ReviewPrompt { get; set; } = default!;
    /// <summary>
    /// A "Web" result switches age-gate sign-in to a full page redirect; any other value uses the
    /// auth state's own login.
    /// </summary>
    [Inject] private IFormFactor FormFactor { get; set; } = default!;
    /// <summary>
    /// Resolved in OnInitializedAsync before the first load. SocialEnabled enables the favourite
    /// button and commenting, and KnownUnder13 selects the restricted wording.
    /// </summary>
    [Inject] private ISocialFeatureGate SocialGate { get; set; } = default!;
    /// <summary>
    /// Supplies ChapterOneProsePageCount, the page count that LoadAsync passes to
    /// ChapterProseExcerpt.Build for the chapter-one excerpt.
    /// </summary>
    [Inject] private IAdsRuntimeConfigState AdsRuntimeConfigState { get; set; } = default!;

    /// <summary>
    /// Active download manager, or <c>null</c> when no offline backend is wired (server/test hosts).
    /// Resolved lazily via the service provider so a host that doesn't register
    /// <see cref="GarreLor.App.Shared.Services.Offline.IOfflineDownloadManager"/> still renders.
    /// </summary>
    private GarreLor.App.Shared.Services.Offline.IOfflineDownloadManager? DownloadManager
        => ServiceProvider.GetService<GarreLor.App.Shared.Services.Offline.IOfflineDownloadManager>();

    /// <summary>
    /// Active offline audio store, or <c>null</c> when no audio plugin is wired (non-mobile or test hosts),
    /// so the download-state check never throws and the Listen button falls back to the online path.
    /// </summary>
    private GarreLor.App.Shared.Services.Offline.IOfflineAudioStore? OfflineAudio
        => ServiceProvider.GetService<GarreLor.App.Shared.Services.Offline.IOfflineAudioStore>();

    /// <summary>
    /// Active download strings, or <c>null</c> when the offline UI isn't wired (server/test hosts) so
    /// the detail page renders exactly as before and flag-off hosts are untouched.
    /// </summary>
    private IStringLocalizer<GarreLor.App.Shared.Resources.DownloadsResource>? DownloadStrings
        => ServiceProvider.GetService<IStringLocalizer<GarreLor.App.Shared.Resources.DownloadsResource>>();

    /// <summary>True only when downloads are supported and the download strings are registered; gates the per-story Download control.</summary>
    private bool ShowOfflineDownload => (DownloadManager?.IsSupported ?? false) && DownloadStrings != null;

    /// <summary>
    /// Hero cover source: the locally resolved cover when one exists, otherwise the story's own cover
    /// unless it is a remote URL that can't be reached from a cache-served copy.
    /// </summary>
    private string? HeroCoverSrc
    {
        get
        {
            // Checked first, so a locally staged cover wins over any remote URL the story carries.
            if (!string.IsNullOrEmpty(_offlineCoverUrl))
                return _offlineCoverUrl;
            // With no story there is no cover. OfflineCoverPolicy decides, from the URL and
            // _servedFromCache, whether a remote cover is left out; a null result makes the hero
            // render the placeholder div instead of an img.
            if (_story is null || OfflineCoverPolicy.IsRemoteCoverUnreachable(_story.CoverUrl, _servedFromCache))
                return null;
            // The stored cover value goes through MediaUrlResolver before it becomes the img src.
            return MediaUrlResolver.Resolve(_story.CoverUrl);
        }
    }

    /// <summary>
    /// Used for the optional offline services through GetService, which yields null rather than
    /// throwing when a host has not registered them. Each property built on it resolves again on
    /// every access.
    /// </summary>
    [Inject] private System.IServiceProvider ServiceProvider { get; set; } = default!;

    /// <summary>
    /// Every origin fetch and mutation on this page goes through this client. The rating, favourite
    /// and comment handlers treat a null result as a failed call.
    /// </summary>
    [Inject] private IGarreLorApiClient ApiClient { get; set; } = default!;
    /// <summary>
    /// Read live during rendering for sign-in state, roles and premium status. Its OnAuthChanged
    /// event triggers a reload without the spinner.
    /// </summary>
    [Inject] private IAuthState AuthState { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;

    /// <summary>
    /// Null while loading, when the load found nothing, when the story is age-gated, or right after
    /// an admin delete. BuildRenderTree picks the offline, age-gate or not-found screen from this
    /// field together with _isOffline and _ageGate.
    /// </summary>
    private StoryDetailDto? _story;
    /// <summary>
    /// Filled only for slug routes while online. The version dropdown appears only when this holds
    /// more than one entry.
    /// </summary>
    private IReadOnlyList<GarreLor.Shared.DTOs.StoryVersionSummaryDto> _versions = [];
    /// <summary>
    /// Set only when an online load returned no story and the age-gate probe answered. While it is
    /// non-null, the gate screen replaces the whole article.
    /// </summary>
    private GarreLor.Shared.DTOs.StoryAgeGateDto? _ageGate;
    /// <summary>
    /// Kept in the order the story supplies. BuildReaderChapters sorts by OrderIndex for
    /// pagination, while the rendered chapter list and the excerpt heading use this stored order.
    /// </summary>
    private IReadOnlyList<ChapterDto> _chapters = [];
    /// <summary>
    /// Stays Empty unless the first chapter is released. Its Paragraphs drive the inline prose
    /// section and its ContinueAtPage drives the continue link.
    /// </summary>
    private ChapterProseExcerpt.Result _chapterOneExcerpt = ChapterProseExcerpt.Result.Empty;
    /// <summary>
    /// Maps chapter id to the reader page where that chapter starts, rebuilt on every load.
    /// ChapterHref falls back to page 1 for any id missing from it.
    /// </summary>
    private IReadOnlyDictionary<int, int> _chapterStartPages = new Dictionary<int, int>();
    /// <summary>
    /// Every change assigns a new list rather than mutating the current one, so CommentSection
    /// receives a different reference after each update.
    /// </summary>
    private List<CommentDto> _comments = [];
    /// <summary>
    /// Starts true, so the first render shows the spinner. It is cleared in LoadAsync's finally
    /// block, so a load that throws does not leave the spinner stuck.
    /// </summary>
    private bool _isLoading = true;

    /// <summary>
    /// True only for an explicit user download. It is set by ResolveDownloadStateAsync or by a
    /// Completed download outcome.
    /// </summary>
    private bool _isDownloaded;
    /// <summary>
    /// Lets the Listen button appear when no online audio record exists, for example on an offline
    /// load.
    /// </summary>
    private bool _hasOfflineAudio;
    /// <summary>
    /// Re-entry guard for RunDownloadAsync. While true, the download button switches to its
    /// progress state with a cancel button.
    /// </summary>
    private bool _downloading;
    /// <summary>
    /// Shown as chapters done out of chapters total. It is seeded to zero of ChapterCount before
    /// the manager sends its first report.
    /// </summary>
    private GarreLor.App.Shared.Services.Offline.DownloadProgress _downloadProgress;
    /// <summary>
    /// Non-null only while a download runs. CancelDownload and Dispose cancel through it, and
    /// RunDownloadAsync disposes it when the run ends.
    /// </summary>
    private CancellationTokenSource? _downloadCts;
    /// <summary>
    /// Raised when the manager answers NeedsUnmeteredNetwork. Confirming the dialog reruns the
    /// download with metered use allowed.
    /// </summary>
    private bool _showCellularDialog;

    /// <summary>
    /// Locally resolved cover URL for a story served from the cache; <c>null</c> otherwise.
    /// Populated in <see cref="LoadAsync"/>.
    /// </summary>
    private string? _offlineCoverUrl;
    /// <summary>
    /// Story whose staged cover still has to be released. It is set only when a local cover URL was
    /// actually resolved, so each staged cover is released once.
    /// </summary>
    private int? _offlineCoverStoryId;

    /// <summary>
    /// True when <see cref="_story"/> came from a previously cached copy rather than the live origin.
    /// Drives <see cref="GarreLor.Offline.Abstractions.OfflineCoverPolicy"/>: a remote cover of a
    /// cached story is not assumed to be reachable.
    /// </summary>
    private bool _servedFromCache;

    /// <summary>
    /// JS object returned when the heartbeat starts. DisposeAsync calls its stop function and then
    /// disposes it.
    /// </summary>
    private IJSObjectReference? _dwellHeartbeatHandle;
    /// <summary>
    /// Latched before the JS call, so the heartbeat is attempted at most once per component
    /// instance, even if that call fails or the story changes later.
    /// </summary>
    private bool _dwellHeartbeatStarted;

    /// <summary>
    /// Average rating shown in the hero; replaced by the server's aggregate after a rating change.
    /// </summary>
    private double _localRating;

    /// <summary>
    /// Count of distinct ratings on this story. Drives the small "(n)" beside
    /// the stars. Updated both on initial load and when the visitor submits a fresh
    /// rating from this page.
    /// </summary>
    private int _ratingCount;

    /// <summary>
    /// The visitor's own previously-placed star tap. <c>null</c> when anonymous or
    /// when the visitor hasn't rated this story. <c>StarRating</c> receives this
    /// in preference to the average so the widget shows the visitor's mark.
    /// </summary>
    private int? _myRating;

    /// <summary>True when the active host is offline and couldn't reach the origin.</summary>
    private bool _isOffline;

    /// <summary>
    /// Days until a soft-deleted story is purged (never negative); <c>null</c> when the story
    /// isn't pending deletion. Drives the "Last chance" strap with its restore link to <c>/my-stories</c>.
    /// </summary>
    private int? _storyDeletionDaysRemaining;

    /// <summary>Active audio for this story, or <c>null</c> when none/untracked.</summary>
    private StoryAudioDto? _audio;

    /// <summary>True when the signed-in reader is the story's author (may manage its audio).</summary>
    private bool _isOwner;

    /// <summary>Re-narrate in flight (owner only).</summary>
    private bool _regenerating;

    /// <summary>In-flight guard for the remove-own-rating tap (no double-DELETE on rapid clicks).</summary>
    private bool _clearingRating;

    /// <summary>
    /// Opened by the own-voice button and closed by the dialog's OnClosed or OnQueued callback.
    /// </summary>
    private bool _showOwnVoiceDialog;

    /// <summary>
    /// Signed-in reader's author id, resolved in <see cref="LoadAsync"/>. Passed to the comment
    /// section and required for the own-voice narration CTA.
    /// </summary>
    private int? _currentUserAuthorId;

    /// <summary>
    /// True when the signed-in reader has one of the staff roles (Moderator, Admin, Developer).
    /// Drives comment edit/delete visibility for moderator+ users on other people's comments.
    /// </summary>
    private bool _currentUserIsStaff;

    /// <summary>
    /// True when the signed-in reader has favourited this story. Drives the toggle's
    /// label + the server-side add/remove decision. Guests always start with <c>false</c>.
    /// </summary>
    private bool _isFavorited;

    /// <summary>
    /// In-flight guard for the favourite toggle. Prevents double-submit on rapid taps.
    /// </summary>
    private bool _favTogglePending;

    /// <summary>Visibility for the admin delete dialog on this detail page.</summary>
    private bool _adminDeleteDialogVisible;

    /// <summary>
    /// Combined word count across every chapter on this version. Computed once after the
    /// chapter list loads so the meta chip row can render without re-walking the collection.
    /// </summary>
    private int _totalWordCount;

    /// <summary>
    /// Pre-formatted hero read-time label (e.g. "5 Min") via
    /// <see cref="StoryLengthStats.EstimatedReadMinutes"/> in the UI culture.
    /// </summary>
    private string? _readTimeLabel;

    /// <summary>
    /// Pre-formatted hero listen-time label when narration is ready.
    /// </summary>
    private string? _listenTimeLabel;

    /// <summary>Reading progress for the signed-in reader; null for guests or before first open.</summary>
    private MyStoryReadingProgressDto? _progress;

    /// <summary>Story whose live-notification group is currently joined.</summary>
    private int? _joinedStoryId;

    /// <summary>
    /// Canonical detail URL used for share links and deep sections.
    /// </summary>
    private string StoryPath => _story is not null
        ? "/stories/" + _story.Slug
        : !string.IsNullOrWhiteSpace(Slug)
            ? "/stories/" + Slug
            : $"/stories/{Id}";

    /// <summary>Reader URL prefix: a pinned version's reader keeps its <c>/v/{VersionNumber}</c>.</summary>
    private string ReaderPath => VersionNumber is { } v ? $"{StoryPath}/v/{v}" : StoryPath;

    /// <summary>Resolved id for live-notification group join/leave.</summary>
    private int StoryId => _story?.Id ?? Id;

    /// <summary>
    /// Requires an exact ordinal match on Admin or Developer. Moderator, which does count for
    /// _currentUserIsStaff, does not unlock the admin delete section.
    /// </summary>
    private bool IsAdminOrDeveloper =>
        AuthState.IsLoggedIn
        && AuthState.CurrentUser?.Roles is { } roles
        && (roles.Contains("Admin", StringComparer.Ordinal) || roles.Contains("Developer", StringComparer.Ordinal));

    private string OgLocale
    {
        get
        {
            // Open Graph locales use an underscore, so a culture such as de-DE becomes de_DE. An
            // empty culture falls back to en_US.
            var locale = CultureService.CurrentCulture.Replace('-', '_');
            return string.IsNullOrEmpty(locale) ? "en_US" : locale;
        }
    }

    /// <summary>
    /// Both template lists are passed in a fixed order, from the Full key downward, and reordering
    /// them changes what DetailPageSeoText receives. Without a story, the localized fallback title
    /// is used instead.
    /// </summary>
    private string StoryMetaTitle => _story is not null
        ? DetailPageSeoText.BuildTitle(
            _story.Title,
            _story.Category,
            [
                LG["Meta_StoryTitle_GenreFull"].Value,
                LG["Meta_StoryTitle_GenreMid"].Value,
                LG["Meta_StoryTitle_GenreShort"].Value,
            ],
            [
                LG["Meta_StoryTitle_Full"].Value,
                LG["Meta_StoryTitle_Mid"].Value,
                LG["Meta_StoryTitle_Short"].Value,
                LG["Meta_StoryTitle_Tiny"].Value,
                LG["Meta_StoryTitle_Bare"].Value,
            ])
        : L["StoryDetail_MetaTitleFallback"].Value;

    private string MetaDescription
    {
        get
        {
            if (_story is null)
                return L["StoryDetail_MetaDescriptionGenericFallback"].Value;
            // The description is cut to 160 characters on a word boundary. When the result is
            // empty, the localized fallback is filled in with the title, author and category.
            var description = TruncateForMeta(_story.Description, 160);
            return description.Length > 0
                ? description
                : L["StoryDetail_MetaDescriptionFallback", _story.Title, _story.AuthorName, _story.Category].Value;
        }
    }

    /// <summary>
    /// The share text uses a shorter 140-character cut of the same description, and is an empty
    /// string when the story has none.
    /// </summary>
    private string ShareDescription => TruncateForMeta(_story?.Description, 140);

    /// <summary>
    /// Absolute page URL for Open Graph. Once the story is loaded it is built from the story's
    /// slug; before that it comes from the route slug or, failing that, the numeric id.
    /// </summary>
    private string StoryPageUrl => _story is not null
        ? ShareUrls.BuildStoryUrl(_story.Slug)
        : ShareUrls.BuildAbsoluteUrl(!string.IsNullOrWhiteSpace(Slug) ? "/stories/" + Slug : $"/stories/{Id}");

    /// <summary>Cuts text to at most <paramref name="maxLength"/> characters on a word boundary, adding an ellipsis.</summary>
    private static string TruncateForMeta(string? input, int maxLength)
    {
        // Null, empty or whitespace input yields an empty string, which MetaDescription treats as
        // having no description.
        if (string.IsNullOrWhiteSpace(input))
            return string.Empty;
        var trimmed = input.Trim();
        // Text already within the limit is returned whole, without an ellipsis.
        if (trimmed.Length <= maxLength)
            return trimmed;
        var cut = trimmed.Substring(0, maxLength);
        var lastSpace = cut.LastIndexOf(' ');
        // The cut goes back to the last space only when that space lies past half the limit, so
        // one long unbroken word cannot shrink the text to almost nothing. With a limit of 160 and
        // the last space at index 120 the head keeps 120 characters; with the last space at index
        // 50 the hard 160-character cut is kept.
        var head = lastSpace > maxLength / 2 ? cut.Substring(0, lastSpace) : cut;
        // Trailing clause punctuation is stripped before one ellipsis character is appended, so
        // the result can be up to maxLength plus one characters long.
        return head.TrimEnd(',', '.', ';', ':') + "…";
    }

    /// <summary>
    /// Projects chapters into reader order by OrderIndex. LoadAsync calls it twice and StartReading
    /// once, and each call builds a fresh array, so pagination always reflects the current
    /// _chapters.
    /// </summary>
    private IReadOnlyList<ReaderChapter> BuildReaderChapters() =>
        _chapters
            .OrderBy(c => c.OrderIndex)
            .Select(c => new ReaderChapter(c.Id, c.Title, c.Content))
            .ToArray();

    /// <summary>
    /// Reading state exposed on the read CTA: "new", "in-progress" or "finished".
    /// </summary>
    private string ReadingProgressState => _progress is null
        ? "new"
        : _progress.IsCompleted ? "finished" : "in-progress";

    /// <summary>
    /// The three cases mirror ReadingProgressState. The continue label formats PercentComplete into
    /// the localized template, for example 42 for a reader 42 percent through the story.
    /// </summary>
    private string ReadingCtaLabel => _progress is null
        ? L["StoryDetail_StartReading"].Value
        : _progress.IsCompleted
            ? L["StoryDetail_ReadAgain"].Value
            : string.Format(L["StoryDetail_ContinueReading"].Value, _progress.PercentComplete);

    /// <summary>
    /// Renders the head metadata and pull-to-refresh first, then exactly one of these: loading
    /// spinner, offline error, age gate, not-found, or the full article. Each early return ends the
    /// tree after its branch. The sequence numbers are fixed per call site so Blazor's diff can
    /// match frames between renders, and renumbering or reusing them would disturb that matching.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Head tags render even while loading and on the error screens, using the fallback title
        // and description while _story is null.
        builder.OpenComponent<OpenGraphTags>(0);
        builder.AddComponentParameter(1, "Stylesheets", PageStylesheetSets.StoryDetail);
        // The robots directive depends on whether an age gate is active, on the story's import
        // source, public-domain and thin-content flags, and on the indexing flag. With no story
        // the flags read as false.
        builder.AddComponentParameter(2, "RobotsDirective", AdEligibility.ComposeStoryRobotsDirective(
            _ageGate is not null,
            _story?.ImportSource,
            _story?.IsPublicDomainReproduction ?? false,
            Flags.ImportedStoriesIndexable,
            _story?.IsThinContent ?? false));
        builder.AddComponentParameter(3, "Title", StoryMetaTitle);
        builder.AddComponentParameter(4, "Description", MetaDescription);
        // Uses the dedicated Open Graph image when present and falls back to the cover; the value
        // is null when there is no story.
        builder.AddComponentParameter(5, "ImageUrl", _story?.OgImageUrl ?? _story?.CoverUrl);
        builder.AddComponentParameter(6, "PageUrl", StoryPageUrl);
        builder.AddComponentParameter(7, "Type", "article");
        builder.AddComponentParameter(8, "Locale", OgLocale);
        builder.AddComponentParameter(9, "ArticleAuthor", _story?.AuthorName);
        builder.AddComponentParameter(10, "ArticlePublishedTime", _story?.PublishedDate);
        builder.AddComponentParameter(11, "ArticleSection", _story?.Category);
        // The JSON-LD document is built only when a story exists, and it also receives the loaded
        // chapter count.
        builder.AddComponentParameter(12, "JsonLdDocument", _story is not null
            ? SchemaOrgBuilder.BuildStoryDocument(_story, ShareUrls, _chapters.Count)
            : null);
        // The age and AI meta tags are passed as child content so they are emitted inside the Open
        // Graph component's output. RenderStoryMetaTags emits nothing until a story is loaded.
        builder.AddComponentParameter(13, "ChildContent", (RenderFragment)RenderStoryMetaTags);
        builder.CloseComponent();
        builder.AddMarkupContent(28, "\n\n");
        builder.OpenComponent<PullToRefresh>(29);
        // Pull-to-refresh reloads without the spinner, so the current content stays on screen
        // while the data is fetched again.
        builder.AddComponentParameter(30, "OnRefresh", EventCallback.Factory.Create(this, () => LoadAsync(showSkeleton: false)));
        builder.CloseComponent();

        // While loading, only the spinner renders, so nothing below ever reads half-filled fields.
        if (_isLoading)
        {
            builder.AddMarkupContent(31, "<div class=\"story-detail-page__loading\" role=\"status\" aria-label=\"Loading\" data-testid=\"story-detail-loading\" b-0fynyvticq><div class=\"os-spinner\" b-0fynyvticq></div></div>");
            return;
        }

        // Offline with no cached copy shows a connection message rather than not-found, because
        // the story may still exist at the origin. LoadAsync sets _ageGate only when online, so
        // this branch and the gate never apply together.
        if (_story is null && _isOffline)
        {
            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "story-detail-page__offline");
            builder.AddAttribute(34, "role", "alert");
            builder.AddAttribute(35, "data-testid", "story-detail-offline");
            builder.AddAttribute(36, CssScope);
            builder.OpenElement(37, "p");
            builder.AddAttribute(38, CssScope);
            builder.AddContent(39, L["StoryDetail_OfflineTitle"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(40, "\n");
            builder.OpenElement(41, "p");
            builder.AddAttribute(42, "class", "story-detail-page__offline-body");
            builder.AddAttribute(43, CssScope);
            builder.AddContent(44, L["StoryDetail_OfflineBody"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(45, "\n");
            builder.OpenElement(46, "button");
            builder.AddAttribute(47, "class", "os-btn os-btn-outline");
            builder.AddAttribute(48, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigation.NavigateTo("/home")));
            builder.AddAttribute(49, CssScope);
            builder.AddContent(50, L["StoryDetail_BackToHome"].Value);
            builder.CloseElement();
            builder.CloseElement();
            return;
        }

        // The gate states the minimum age, and the action offered depends on who is viewing: a
        // viewer proven too young only gets a way home, a signed-in viewer without a proven age is
        // sent to add a birth date, and a guest is asked to sign in.
        if (_ageGate is not null)
        {
            builder.OpenElement(51, "div");
            builder.AddAttribute(52, "class", "story-detail-page__not-found");
            builder.AddAttribute(53, "role", "alert");
            builder.AddAttribute(54, "data-testid", "story-detail-age-gate");
            builder.AddAttribute(55, CssScope);
            builder.OpenElement(56, "p");
            builder.AddAttribute(57, CssScope);
            builder.AddContent(58, L["StoryDetail_AgeGate_Title", _ageGate.MinAge].Value);
            builder.CloseElement();
            // A proven age combined with an active gate means the viewer is too young, so the only
            // action offered is going home.
            if (_ageGate.ViewerAgeProven)
            {
                builder.OpenElement(59, "p");
                builder.AddAttribute(60, CssScope);
                builder.AddContent(61, L["StoryDetail_AgeGate_TooYoung"].Value);
                builder.CloseElement();
                builder.AddMarkupContent(62, "\n");
                builder.OpenElement(63, "button");
                builder.AddAttribute(64, "class", "os-btn os-btn-outline");
                builder.AddAttribute(65, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigation.NavigateTo("/home")));
                builder.AddAttribute(66, CssScope);
                builder.AddContent(67, L["StoryDetail_BackToHome"].Value);
                builder.CloseElement();
            }
            else if (AuthState.IsLoggedIn)
            {
                builder.OpenElement(68, "p");
                builder.AddAttribute(69, CssScope);
                builder.AddContent(70, L["StoryDetail_AgeGate_AddBirthDateBody"].Value);
                builder.CloseElement();
                builder.AddMarkupContent(71, "\n");
                builder.OpenElement(72, "button");
                builder.AddAttribute(73, "class", "os-btn os-btn-primary");
                builder.AddAttribute(74, "data-testid", "story-detail-age-gate-profile");
                builder.AddAttribute(75, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleAgeGateAddBirthDate));
                builder.AddAttribute(76, CssScope);
                builder.AddContent(77, L["StoryDetail_AgeGate_AddBirthDateAction"].Value);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(78, "p");
                builder.AddAttribute(79, CssScope);
                builder.AddContent(80, L["StoryDetail_AgeGate_SignInBody"].Value);
                builder.CloseElement();
                builder.AddMarkupContent(81, "\n");
                builder.OpenElement(82, "button");
                builder.AddAttribute(83, "class", "os-btn os-btn-primary");
                builder.AddAttribute(84, "data-testid", "story-detail-age-gate-signin");
                builder.AddAttribute(85, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleAgeGateSignIn));
                builder.AddAttribute(86, CssScope);
                builder.AddContent(87, L["StoryDetail_AgeGate_SignInAction"].Value);
                builder.CloseElement();
            }
            builder.CloseElement();
            return;
        }

        // Reached after an online load that found neither a story nor a gate, or after an admin
        // delete cleared the story.
        if (_story is null)
        {
            builder.OpenElement(88, "div");
            builder.AddAttribute(89, "class", "story-detail-page__not-found");
            builder.AddAttribute(90, "role", "alert");
            builder.AddAttribute(91, "data-testid", "story-detail-not-found");
            builder.AddAttribute(92, CssScope);
            builder.OpenElement(93, "p");
            builder.AddAttribute(94, CssScope);
            builder.AddContent(95, L["StoryDetail_NotFound"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(96, "\n");
            builder.OpenElement(97, "button");
            builder.AddAttribute(98, "class", "os-btn os-btn-outline");
            builder.AddAttribute(99, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigation.NavigateTo("/home")));
            builder.AddAttribute(100, CssScope);
            builder.AddContent(101, L["StoryDetail_BackToHome"].Value);
            builder.CloseElement();
            builder.CloseElement();
            return;
        }

        // From this point on, _story is known to be non-null for the rest of the method.
        builder.OpenElement(102, "article");
        builder.AddAttribute(103, "class", "story-detail-page story-detail-page--v2");
        builder.AddAttribute(104, "aria-labelledby", "story-title-heading");
        builder.AddAttribute(105, CssScope);

        // A cached story shown offline gets a status notice, and the origin-only sections further
        // down are hidden by the same flag.
        if (_isOffline)
        {
            builder.OpenElement(106, "div");
            builder.AddAttribute(107, "class", "story-detail-page__offline-notice");
            builder.AddAttribute(108, "role", "status");
            builder.AddAttribute(109, "data-testid", "story-detail-offline-notice");
            builder.AddAttribute(110, CssScope);
            builder.AddContent(111, L["StoryDetail_OfflineNotice"].Value);
            builder.CloseElement();
        }

        // Banner visibility comes from the story's report-disabled flag, and the banner also
        // carries the pending report count.
        builder.OpenComponent<AutoDisabledBanner>(112);
        builder.AddComponentParameter(113, "IsVisible", _story.IsReportDisabled);
        builder.AddComponentParameter(114, "PendingCount", _story.PendingReportCount);
        builder.CloseComponent();

        // Stories under review reuse the offline-notice styling but have their own test id.
        if (_story.IsInReview)
        {
            builder.OpenElement(115, "div");
            builder.AddAttribute(116, "class", "story-detail-page__offline-notice");
            builder.AddAttribute(117, "role", "status");
            builder.AddAttribute(118, "data-testid", "story-detail-in-review");
            builder.AddAttribute(119, CssScope);
            builder.AddContent(120, L["StoryDetail_InReviewBanner"].Value);
            builder.CloseElement();
        }

        builder.OpenComponent<DeletionNoticeBanner>(121);
        builder.AddComponentParameter(122, "NoticeAt", _story.DeletionNoticeAt);
        builder.AddComponentParameter(123, "Subject", DeletionNoticeSubject.Story);
        builder.CloseComponent();

        // The last-chance strap needs both a deletion time and a grace end. The day count shown in
        // it was computed in LoadAsync.
        if (_story.DeletedAtUtc.HasValue && _story.GraceEndsUtc.HasValue)
        {
            builder.OpenElement(124, "div");
            builder.AddAttribute(125, "class", "story-detail-page__last-chance");
            builder.AddAttribute(126, "role", "alert");
            builder.AddAttribute(127, CssScope);
            builder.AddMarkupContent(128, "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" width=\"20\" height=\"20\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\" b-0fynyvticq><circle cx=\"12\" cy=\"12\" r=\"10\" b-0fynyvticq></circle>\n<polyline points=\"12 6 12 12 16 14\" b-0fynyvticq></polyline></svg>\n");
            builder.OpenElement(129, "span");
            builder.AddAttribute(130, CssScope);
            // Zero or a missing count reads as today. GetValueOrDefault turns null into 0, so the
            // non-null assertion in the else branch only runs with a positive count.
            if (_storyDeletionDaysRemaining.GetValueOrDefault() <= 0)
                builder.AddContent(131, L["StoryDetail_DeletedLastChanceToday"].Value);
            else
                builder.AddContent(132, L["StoryDetail_DeletedLastChance", _storyDeletionDaysRemaining!.Value].Value);
            builder.OpenElement(133, "a");
            builder.AddAttribute(134, "href", "/my-stories");
            builder.AddAttribute(135, CssScope);
            builder.AddContent(136, L["MyStories_RestorePublished"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(137, "section");
        builder.AddAttribute(138, "class", "story-detail-page__hero-section");
        builder.AddAttribute(139, "aria-label", "Story details");
        builder.AddAttribute(140, CssScope);
        builder.OpenElement(141, "div");
        builder.AddAttribute(142, "class", "story-detail__hero");
        builder.AddAttribute(143, "data-testid", "story-detail-hero");
        builder.AddAttribute(144, CssScope);
        builder.AddMarkupContent(145, "<div class=\"story-detail__backdrop\" aria-hidden=\"true\" b-0fynyvticq></div>\n<div class=\"story-detail__scrim\" aria-hidden=\"true\" b-0fynyvticq></div>\n");
        builder.OpenElement(146, "div");
        builder.AddAttribute(147, "class", "story-detail__content");
        builder.AddAttribute(148, CssScope);

        builder.OpenElement(149, "div");
        builder.AddAttribute(150, "class", "story-detail__cover-wrap");
        builder.AddAttribute(151, CssScope);
        // Read once into a local, because each access to HeroCoverSrc evaluates the cover policy
        // again.
        var coverSrc = HeroCoverSrc;
        if (!string.IsNullOrEmpty(coverSrc))
        {
            builder.OpenElement(152, "img");
            builder.AddAttribute(153, "class", "story-detail__cover");
            builder.AddAttribute(154, "src", coverSrc);
            builder.AddAttribute(155, "alt", LC["Component_CoverAlt", _story.Title].Value);
            // Fixed 450 by 600 dimensions reserve the cover's box before the image arrives, and
            // the image is loaded eagerly rather than lazily.
            builder.AddAttribute(156, "width", "450");
            builder.AddAttribute(157, "height", "600");
            builder.AddAttribute(158, "loading", "eager");
            builder.AddAttribute(159, CssScope);
            builder.CloseElement();
        }
        else
        {
            builder.AddMarkupContent(160, "<div class=\"story-detail__cover story-detail__cover--placeholder\" aria-hidden=\"true\" b-0fynyvticq></div>");
        }
        if (_story.IsComplete)
        {
            builder.OpenElement(161, "span");
            builder.AddAttribute(162, "class", "story-detail__complete-badge os-badge os-badge-success");
            builder.AddAttribute(163, CssScope);
            builder.AddContent(164, L["StoryDetail_Complete"].Value);
            builder.CloseElement();
        }
        builder.OpenElement(165, "span");
        builder.AddAttribute(166, "class", "story-detail__cover-report");
        builder.AddAttribute(167, "title", LR["Report_TriggerLabel_Cover"].Value);
        builder.AddAttribute(168, CssScope);
        // The cover report and the story report below both pass the story id as the target, the
        // version id and the root story id.
        builder.OpenComponent<ReportButton>(169);
        builder.AddComponentParameter(170, "TargetKind", "cover");
        builder.AddComponentParameter(171, "TargetId", _story.Id);
        builder.AddComponentParameter(172, "TargetVersionId", (int?)_story.Id);
        builder.AddComponentParameter(173, "RootStoryId", (int?)_story.Id);
        builder.AddComponentParameter(174, "IconOnly", true);
        builder.AddComponentParameter(175, "Label", LR["Report_TriggerLabel_Cover"].Value);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(176, "\n\n");

        builder.OpenElement(177, "h1");
        builder.AddAttribute(178, "class", "story-detail__title");
        builder.AddAttribute(179, "id", "story-title-heading");
        builder.AddAttribute(180, "data-testid", "story-detail-title");
        builder.AddAttribute(181, CssScope);
        builder.AddContent(182, _story.Title);
        builder.CloseElement();
        builder.AddMarkupContent(183, "\n\n");

        builder.OpenElement(184, "div");
        builder.AddAttribute(185, "class", "story-detail__report-row");
        builder.AddAttribute(186, "title", LR["Report_TriggerLabel_Story"].Value);
        builder.AddAttribute(187, CssScope);
        builder.OpenComponent<ReportButton>(188);
        builder.AddComponentParameter(189, "TargetKind", "story");
        builder.AddComponentParameter(190, "TargetId", _story.Id);
        builder.AddComponentParameter(191, "TargetVersionId", (int?)_story.Id);
        builder.AddComponentParameter(192, "RootStoryId", (int?)_story.Id);
        builder.AddComponentParameter(193, "IconOnly", true);
        builder.AddComponentParameter(194, "Label", LR["Report_TriggerLabel_Story"].Value);
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(195, "\n\n");

        builder.OpenElement(196, "a");
        builder.AddAttribute(197, "class", "story-detail__byline");
        builder.AddAttribute(198, "href", AuthorHref);
        builder.AddAttribute(199, "data-testid", "story-detail-author-link");
        builder.AddAttribute(200, CssScope);
        builder.OpenComponent<AuthorAvatar>(201);
        builder.AddComponentParameter(202, "Name", _story.AuthorName);
        builder.AddComponentParameter(203, "Id", _story.AuthorId);
        builder.AddComponentParameter(204, "Size", "sm");
        builder.CloseComponent();
        builder.AddMarkupContent(205, "\n");
        builder.OpenElement(206, "span");
        builder.AddAttribute(207, "class", "story-detail__author-name");
        builder.AddAttribute(208, CssScope);
        builder.AddContent(209, _story.AuthorName);
        builder.CloseElement();
        builder.CloseElement();

        // The AI imprint badge is driven by the author flag, separately from the per-story
        // AI-generated chip further down.
        if (_story.AuthorIsAiImprint)
        {
            builder.OpenComponent<AiImprintBadge>(210);
            builder.AddComponentParameter(211, "Variant", "byline");
            builder.AddComponentParameter(212, "TestId", "story-detail-ai-imprint-badge");
            builder.CloseComponent();
        }

        builder.OpenElement(213, "div");
        builder.AddAttribute(214, "class", "story-detail__chips");
        builder.AddAttribute(215, CssScope);
        builder.OpenElement(216, "span");
        builder.AddAttribute(217, "class", "os-badge story-detail__category-badge");
        builder.AddAttribute(218, CssScope);
        builder.AddContent(219, _story.Category);
        builder.CloseElement();
        builder.AddMarkupContent(220, "\n");
        builder.OpenElement(221, "span");
        builder.AddAttribute(222, "class", "story-detail__age-badge os-badge");
        builder.AddAttribute(223, CssScope);
        builder.AddContent(224, AgeBadgeLabel);
        builder.CloseElement();
        builder.AddMarkupContent(225, "\n");
        builder.OpenElement(226, "span");
        builder.AddAttribute(227, "class", "story-detail__chapters-chip");
        builder.AddAttribute(228, CssScope);
        // The chapter count shown here is the number of loaded chapters, not a field of the story
        // summary.
        builder.AddContent(229, _chapters.Count);
        builder.AddContent(230, " ");
        builder.AddContent(231, L["StoryDetail_ChaptersUnit"].Value);
        builder.CloseElement();
        // The word-count and read-time chips appear together, and only when the total is positive.
        // The read-time chip shows the word-count text as its tooltip.
        if (_totalWordCount > 0)
        {
            var wordCountText = string.Format(
                L["StoryDetail_WordCountChip"].Value,
                _totalWordCount.ToString("N0", CultureInfo.CurrentUICulture));
            builder.OpenElement(232, "span");
            builder.AddAttribute(233, "class", "story-detail__chapters-chip");
            builder.AddAttribute(234, CssScope);
            builder.AddContent(235, wordCountText);
            builder.CloseElement();
            builder.AddMarkupContent(236, "\n");
            builder.OpenElement(237, "span");
            builder.AddAttribute(238, "class", "story-detail__chapters-chip");
            builder.AddAttribute(239, "title", wordCountText);
            builder.AddAttribute(240, CssScope);
            builder.AddContent(241, _readTimeLabel);
            builder.CloseElement();
        }
        // Only an explicit true shows the AI chip.
        if (_story.IsAiGenerated == true)
        {
            builder.OpenElement(242, "span");
            builder.AddAttribute(243, "class", "story-detail__ai-chip");
            builder.AddAttribute(244, "data-testid", "story-detail-ai-badge");
            builder.AddAttribute(245, "title", L["StoryDetail_AiGeneratedTitle"].Value);
            builder.AddAttribute(246, CssScope);
            builder.AddMarkupContent(247, "\n🤖 ");
            builder.AddContent(248, L["StoryDetail_AiGeneratedBadge"].Value);
            builder.CloseElement();
        }
        // The audio chip appears when the story reports audio. It switches to the synthetic-voice
        // variant only when the fetched audio record exists and NarrationDisclosure says its
        // provider needs disclosure; offline, _audio is null, so the plain headphone chip is used.
        if (_story.HasAudio)
        {
            if (_audio is not null && NarrationDisclosure.RequiresSyntheticVoiceDisclosure(_audio.Provider))
            {
                builder.OpenElement(249, "span");
                builder.AddAttribute(250, "class", "story-detail__audio-chip story-detail__audio-chip--ai");
                builder.AddAttribute(251, "data-testid", "story-detail-ai-audio-badge");
                builder.AddAttribute(252, "title", L["StoryDetails_AudioBadgeAiTitle"].Value);
                builder.AddAttribute(253, CssScope);
                builder.AddMarkupContent(254, "🤖 ");
                builder.AddContent(255, L["StoryDetails_AudioBadgeAi"].Value);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(256, "span");
                builder.AddAttribute(257, "class", "story-detail__audio-chip");
                builder.AddAttribute(258, CssScope);
                builder.AddMarkupContent(259, "🎧 ");
                builder.AddContent(260, L["StoryDetails_AudioBadge"].Value);
                builder.CloseElement();
            }
        }
        // Listen time appears only when FormatListenTime produced a label, which needs Ready audio
        // with a positive total ready duration.
        if (_listenTimeLabel != null)
        {
            builder.OpenElement(261, "span");
            builder.AddAttribute(262, "class", "story-detail__chapters-chip");
            builder.AddAttribute(263, CssScope);
            builder.AddMarkupContent(264, "🎧 ");
            builder.AddContent(265, _listenTimeLabel);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(266, "\n\n");

        // The released part count is the loaded chapter count. Subscribing needs the serial
        // feature flag and a signed-in viewer.
        builder.OpenComponent<SerialSummary>(267);
        builder.AddComponentParameter(268, "IsSerialized", _story.IsSerialized);
        builder.AddComponentParameter(269, "ReleasedPartCount", _chapters.Count);
        builder.AddComponentParameter(270, "NextInstallmentExpectedAt", _story.NextInstallmentExpectedAt);
        builder.AddComponentParameter(271, "IsComplete", _story.IsComplete);
        builder.AddComponentParameter(272, "StoryId", _story.Id);
        builder.AddComponentParameter(273, "SubscriptionsAvailable", Flags.SerializedStories);
        builder.AddComponentParameter(274, "CanSubscribe", AuthState.IsLoggedIn);
        builder.CloseComponent();

        // The version switcher appears only with more than one version, and _versions is empty for
        // numeric-id routes and offline loads.
        if (_versions.Count > 1)
        {
            builder.OpenElement(275, "div");
            builder.AddAttribute(276, "class", "story-detail__versions");
            builder.AddAttribute(277, "data-testid", "story-versions-dropdown");
            builder.AddAttribute(278, CssScope);
            builder.OpenElement(279, "label");
            builder.AddAttribute(280, "for", "story-version-select-v2");
            builder.AddAttribute(281, "class", "story-detail__versions-label");
            builder.AddAttribute(282, CssScope);
            builder.AddContent(283, L["StoryDetail_VersionLabel"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(284, "\n");
            builder.OpenElement(285, "select");
            builder.AddAttribute(286, "id", "story-version-select-v2");
            builder.AddAttribute(287, "class", "os-input story-detail__versions-select");
            // The select's value selects the option for the version currently being viewed.
            builder.AddAttribute(288, "value", _story?.Version.ToString() ?? "1");
            builder.AddAttribute(289, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleVersionChangedAsync));
            builder.AddAttribute(290, "aria-label", L["StoryDetail_VersionSelectorAriaLabel"].Value);
            builder.AddAttribute(291, CssScope);
            foreach (var version in _versions)
            {
                builder.OpenElement(292, "option");
                // Each option's value is the raw version number, which HandleVersionChangedAsync
                // parses back; the latest version gets a localized suffix.
                builder.AddAttribute(293, "value", version.Version);
                builder.AddAttribute(294, CssScope);
                builder.AddContent(295, string.Format(L["StoryDetail_VersionOption"].Value, version.Version));
                builder.AddMarkupContent(296, "\n");
                builder.AddContent(297, version.IsLatestVersion ? L["StoryDetail_VersionOptionLatestSuffix"].Value : string.Empty);
                builder.CloseElement();
            }
            builder.CloseElement();
            // When an older version is being viewed, a link opens the diff from this version to
            // the latest. First requires at least one entry in _versions to be flagged latest.
            if (_story is not null && !_story.IsLatestVersion && _versions.Count > 0)
            {
                var latest = _versions.First(v => v.IsLatestVersion);
                builder.OpenElement(298, "a");
                builder.AddAttribute(299, "class", "story-detail__versions-compare");
                builder.AddAttribute(300, "href", $"/stories/{_story.Slug}/diff?from={_story.Version}&to={latest.Version}");
                builder.AddAttribute(301, "data-testid", "story-compare-with-latest");
                builder.AddAttribute(302, CssScope);
                builder.AddContent(303, string.Format(L["Detail_CompareWithLatest"].Value, latest.Version));
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        // The rating block is left out offline, because both reading and submitting ratings need
        // the origin.
        if (!_isOffline)
        {
            builder.OpenElement(304, "div");
            builder.AddAttribute(305, "class", "story-detail__rating");
            builder.AddAttribute(306, CssScope);
            // Owners and guests get read-only stars.
            var canRate = AuthState.IsLoggedIn && !_isOwner;
            builder.OpenComponent<StarRating>(307);
            // The visitor's own mark takes precedence over the average; the widget receives a
            // double in either case.
            builder.AddComponentParameter(308, "Rating", _myRating ?? _localRating);
            builder.AddComponentParameter(309, "ReviewCount", _ratingCount);
            builder.AddComponentParameter(310, "IsInteractive", canRate);
            builder.AddComponentParameter(311, "OnRatingChanged", EventCallback.Factory.Create<double>(this, HandleRatingChangedAsync));
            builder.CloseComponent();
            // The cumulative chip appears only when there are several versions and the cumulative
            // review count exceeds this version's count, for example 30 across versions against 12
            // here. CumulativeRating is shown with one decimal in the current culture.
            if (_versions.Count > 1 && _story is not null && _story.CumulativeReviewCount > _ratingCount)
            {
                builder.OpenElement(312, "span");
                builder.AddAttribute(313, "class", "story-detail__cumulative-rating");
                builder.AddAttribute(314, "data-testid", "story-cumulative-rating");
                builder.AddAttribute(315, "title", L["StoryDetail_CumulativeRatingTitle"].Value);
                builder.AddAttribute(316, CssScope);
                builder.AddContent(317, string.Format(
                    L["StoryDetail_CumulativeRatingChip"].Value,
                    _story.CumulativeRating.ToString("F1"),
                    _story.CumulativeReviewCount));
                builder.CloseElement();
            }
            // Hints are chosen in priority order: owner notice, then the sign-in prompt, then the
            // visitor's own rating with a clear button, then the tap-to-rate hint.
            if (_isOwner)
            {
                builder.OpenElement(318, "span");
                builder.AddAttribute(319, "class", "story-detail__rating-hint");
                builder.AddAttribute(320, "data-testid", "story-detail-rating-hint");
                builder.AddAttribute(321, CssScope);
                builder.AddContent(322, L["StoryDetail_OwnerCannotRate"].Value);
                builder.CloseElement();
            }
            else if (!AuthState.IsLoggedIn)
            {
                builder.OpenElement(323, "span");
                builder.AddAttribute(324, "class", "story-detail__rating-hint");
                builder.AddAttribute(325, "data-testid", "story-detail-rating-hint");
                builder.AddAttribute(326, CssScope);
                builder.AddContent(327, L["StoryDetail_SignInToRate"].Value);
                builder.CloseElement();
            }
            else if (_myRating is { } myRating)
            {
                builder.OpenElement(328, "span");
                builder.AddAttribute(329, "class", "story-detail__rating-hint");
                builder.AddAttribute(330, "data-testid", "story-detail-rating-hint");
                builder.AddAttribute(331, CssScope);
                builder.AddContent(332, string.Format(L["StoryDetail_YourRating"].Value, myRating));
                builder.CloseElement();
                builder.AddMarkupContent(333, "\n");
                builder.OpenElement(334, "button");
                builder.AddAttribute(335, "class", "story-detail__rating-clear");
                builder.AddAttribute(336, "type", "button");
                builder.AddAttribute(337, "data-testid", "story-detail-clear-rating-btn");
                // The clear button is disabled while a clear request is in flight, matching the
                // _clearingRating guard in HandleClearRatingAsync.
                builder.AddAttribute(338, "disabled", _clearingRating);
                builder.AddAttribute(339, "aria-label", L["StoryDetail_ClearRatingAriaLabel"].Value);
                builder.AddAttribute(340, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleClearRatingAsync));
                builder.AddAttribute(341, CssScope);
                builder.AddContent(342, L["StoryDetail_ClearRating"].Value);
                builder.CloseElement();
            }
            else if (canRate)
            {
                builder.OpenElement(343, "span");
                builder.AddAttribute(344, "class", "story-detail__rating-hint");
                builder.AddAttribute(345, "data-testid", "story-detail-rating-hint");
                builder.AddAttribute(346, CssScope);
                builder.AddContent(347, L["StoryDetail_TapToRate"].Value);
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.OpenElement(348, "div");
        builder.AddAttribute(349, "class", "story-detail__actions");
        builder.AddAttribute(350, CssScope);
        builder.OpenElement(351, "button");
        builder.AddAttribute(352, "class", "os-btn os-btn-primary story-detail__cta-read");
        builder.AddAttribute(353, "type", "button");
        builder.AddAttribute(354, "data-testid", "story-detail-read-cta");
        // Exposes ReadingProgressState on the button as new, in-progress or finished.
        builder.AddAttribute(355, "data-progress-state", ReadingProgressState);
        builder.AddAttribute(356, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, StartReading));
        builder.AddAttribute(357, CssScope);
        builder.AddContent(358, ReadingCtaLabel);
        builder.CloseElement();
        // The resume hint appears only for unfinished progress beyond page 1; for example,
        // LastReadPage 7 shows page 7.
        if (_progress is { IsCompleted: false, LastReadPage: { } lastPage } && lastPage > 1)
        {
            builder.OpenElement(359, "p");
            builder.AddAttribute(360, "class", "story-detail__resume-hint");
            builder.AddAttribute(361, "data-testid", "story-detail-resume-hint");
            builder.AddAttribute(362, CssScope);
            builder.AddContent(363, string.Format(L["StoryDetail_ResumeHint"].Value, lastPage));
            builder.CloseElement();
        }
        // The favourite button is hidden for owners and offline. It stays visible for guests so
        // the handler can send them to sign-in.
        if (!_isOwner && !_isOffline)
        {
            builder.OpenElement(364, "button");
            builder.AddAttribute(365, "class", "os-btn os-btn-outline story-detail__favorite-btn");
            builder.AddAttribute(366, "type", "button");
            builder.AddAttribute(367, "data-testid", "story-detail-favorite-btn");
            builder.AddAttribute(368, "data-favorited", _isFavorited ? "true" : "false");
            builder.AddAttribute(369, "aria-pressed", _isFavorited ? "true" : "false");
            // Disabled while a toggle is pending or when the social gate is off.
            builder.AddAttribute(370, "disabled", _favTogglePending || !SocialGate.SocialEnabled);
            // Tooltip order: guests see the sign-in text, known under-13 accounts see the age
            // notice, and everyone else sees add or remove.
            builder.AddAttribute(371, "title", !AuthState.IsLoggedIn
                ? LP["Favorites_SignInToFavorite"].Value
                : SocialGate.KnownUnder13
                    ? LP["Favorites_AgeRestricted"].Value
                    : _isFavorited ? LP["Favorites_RemoveTitle"].Value : LP["Favorites_AddTitle"].Value);
            builder.AddAttribute(372, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleFavoriteToggleAsync));
            builder.AddAttribute(373, CssScope);
            if (_isFavorited)
            {
                builder.AddMarkupContent(374, "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"currentColor\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\" b-0fynyvticq><path d=\"M20.84 4.61a5.5 5.5 0 0 0-7.78 0L12 5.67l-1.06-1.06a5.5 5.5 0 0 0-7.78 7.78l1.06 1.06L12 21.23l7.78-7.78 1.06-1.06a5.5 5.5 0 0 0 0-7.78z\" b-0fynyvticq></path></svg>\n");
                builder.OpenElement(375, "span");
                builder.AddAttribute(376, CssScope);
                builder.AddContent(377, LP["Favorites_Remove"].Value);
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(378, "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"18\" height=\"18\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\" b-0fynyvticq><path d=\"M20.84 4.61a5.5 5.5 0 0 0-7.78 0L12 5.67l-1.06-1.06a5.5 5.5 0 0 0-7.78 7.78l1.06 1.06L12 21.23l7.78-7.78 1.06-1.06a5.5 5.5 0 0 0 0-7.78z\" b-0fynyvticq></path></svg>\n");
                builder.OpenElement(379, "span");
                builder.AddAttribute(380, CssScope);
                builder.AddContent(381, LP["Favorites_Add"].Value);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        // The online audio record decides the Listen area. Ready plays; Pending or Processing
        // shows a disabled preparing button; Failed shows a disabled button with the error message
        // as its tooltip, plus a retry button for the owner. Any other status renders nothing
        // here.
        if (_audio is not null)
        {
            if (_audio.Status == StoryAudioStatus.Ready)
            {
                builder.OpenElement(382, "button");
                builder.AddAttribute(383, "class", "os-btn os-btn-ghost story-detail__listen-btn");
                builder.AddAttribute(384, "type", "button");
                builder.AddAttribute(385, "data-testid", "story-detail-listen-btn");
                builder.AddAttribute(386, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ListenAsync));
                builder.AddAttribute(387, CssScope);
                builder.AddContent(388, L["StoryDetails_Listen"].Value);
                builder.CloseElement();
            }
            else if (_audio.Status == StoryAudioStatus.Pending || _audio.Status == StoryAudioStatus.Processing)
            {
                builder.OpenElement(389, "button");
                builder.AddAttribute(390, "class", "os-btn os-btn-ghost story-detail__listen-btn");
                builder.AddAttribute(391, "type", "button");
                builder.AddAttribute(392, "disabled");
                builder.AddAttribute(393, CssScope);
                builder.AddContent(394, L["StoryDetails_AudioPreparing"].Value);
                builder.AddMarkupContent(395, "\n<span class=\"story-detail__dot\" b-0fynyvticq></span>");
                builder.CloseElement();
            }
            else if (_audio.Status == StoryAudioStatus.Failed)
            {
                builder.OpenElement(396, "button");
                builder.AddAttribute(397, "class", "os-btn os-btn-ghost story-detail__listen-btn");
                builder.AddAttribute(398, "type", "button");
                builder.AddAttribute(399, "disabled");
                builder.AddAttribute(400, "title", _audio.ErrorMessage ?? string.Empty);
                builder.AddAttribute(401, CssScope);
                builder.AddContent(402, L["StoryDetails_AudioFailed"].Value);
                builder.CloseElement();
                if (_isOwner)
                {
                    builder.OpenElement(403, "button");
                    builder.AddAttribute(404, "class", "os-btn os-btn-ghost story-detail__listen-btn");
                    builder.AddAttribute(405, "type", "button");
                    builder.AddAttribute(406, "disabled", _regenerating);
                    builder.AddAttribute(407, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RetryAudioAsync));
                    builder.AddAttribute(408, CssScope);
                    builder.AddContent(409, L["Detail_AudioTryAgain"].Value);
                    builder.CloseElement();
                }
            }
        }
        else if (_hasOfflineAudio)
        {
            // With no audio record, as on an offline load, a locally stored narration still offers
            // Listen through the same handler.
            builder.OpenElement(410, "button");
            builder.AddAttribute(411, "class", "os-btn os-btn-ghost story-detail__listen-btn");
            builder.AddAttribute(412, "type", "button");
            builder.AddAttribute(413, "data-testid", "story-detail-listen-btn");
            builder.AddAttribute(414, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ListenAsync));
            builder.AddAttribute(415, CssScope);
            builder.AddContent(416, L["StoryDetails_Listen"].Value);
            builder.CloseElement();
        }
        // The download control needs supported downloads, registered strings and a connection.
        // Non-premium users get a button that opens the subscription page; premium users see
        // progress with cancel, a disabled downloaded state, or a start button.
        if (ShowOfflineDownload && !_isOffline)
        {
            // The check against true also covers guests, whose CurrentUser is null.
            if (AuthState.CurrentUser?.IsPremium != true)
            {
                builder.OpenElement(417, "button");
                builder.AddAttribute(418, "class", "os-btn os-btn-outline story-detail__download-btn");
                builder.AddAttribute(419, "type", "button");
                builder.AddAttribute(420, "data-testid", "story-detail-download-btn");
                builder.AddAttribute(421, "data-download-state", "premium-locked");
                builder.AddAttribute(422, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigation.NavigateTo("/subscription")));
                builder.AddAttribute(423, CssScope);
                builder.AddContent(424, DownloadStrings!["Downloads_MakeAvailableOfflinePremium"].Value);
                builder.CloseElement();
            }
            else if (_downloading)
            {
                builder.OpenElement(425, "button");
                builder.AddAttribute(426, "class", "os-btn os-btn-outline story-detail__download-btn");
                builder.AddAttribute(427, "type", "button");
                builder.AddAttribute(428, "data-testid", "story-detail-download-btn");
                builder.AddAttribute(429, "data-download-state", "downloading");
                builder.AddAttribute(430, "disabled");
                builder.AddAttribute(431, CssScope);
                // The progress text formats chapters done and total, for example 3 and 12, from
                // the latest report.
                builder.AddContent(432, string.Format(
                    DownloadStrings!["Downloads_Downloading"].Value,
                    _downloadProgress.ChaptersDone,
                    _downloadProgress.ChaptersTotal));
                builder.CloseElement();
                builder.AddMarkupContent(433, "\n");
                builder.OpenElement(434, "button");
                builder.AddAttribute(435, "class", "os-btn os-btn-ghost story-detail__download-cancel");
                builder.AddAttribute(436, "type", "button");
                builder.AddAttribute(437, "data-testid", "story-detail-download-cancel");
                builder.AddAttribute(438, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelDownload));
                builder.AddAttribute(439, CssScope);
                builder.AddContent(440, DownloadStrings!["Downloads_Cancel"].Value);
                builder.CloseElement();
            }
            else if (_isDownloaded)
            {
                builder.OpenElement(441, "button");
                builder.AddAttribute(442, "class", "os-btn os-btn-outline story-detail__download-btn");
                builder.AddAttribute(443, "type", "button");
                builder.AddAttribute(444, "data-testid", "story-detail-download-btn");
                builder.AddAttribute(445, "data-download-state", "downloaded");
                builder.AddAttribute(446, "disabled");
                builder.AddAttribute(447, CssScope);
                builder.AddContent(448, DownloadStrings!["Downloads_Downloaded"].Value);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(449, "button");
                builder.AddAttribute(450, "class", "os-btn os-btn-outline story-detail__download-btn");
                builder.AddAttribute(451, "type", "button");
                builder.AddAttribute(452, "data-testid", "story-detail-download-btn");
                builder.AddAttribute(453, "data-download-state", "ready");
                builder.AddAttribute(454, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, StartDownloadAsync));
                builder.AddAttribute(455, CssScope);
                builder.AddContent(456, DownloadStrings!["Downloads_MakeAvailableOffline"].Value);
                builder.CloseElement();
            }
        }
        // The own-voice button requires a published story that allows personal narrations, a
        // signed-in reader with an author profile who is not the owner, and the feature flag.
        if (ShowOwnVoiceNarrationCta)
        {
            builder.OpenElement(457, "button");
            builder.AddAttribute(458, "class", "os-btn os-btn-outline story-detail__narrate-own-voice-btn");
            builder.AddAttribute(459, "type", "button");
            builder.AddAttribute(460, "data-testid", "detail-narrate-own-voice-btn");
            builder.AddAttribute(461, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenOwnVoiceNarrationDialog));
            builder.AddAttribute(462, CssScope);
            builder.AddContent(463, L["Detail_NarrateOwnVoiceCta"].Value);
            builder.CloseElement();
        }
        builder.CloseElement();

        // The cellular confirm dialog is in the tree whenever downloads are shown, offline
        // included, and only its IsVisible value toggles.
        if (ShowOfflineDownload)
        {
            builder.OpenComponent<ConfirmDialog>(464);
            builder.AddComponentParameter(465, "IsVisible", _showCellularDialog);
            builder.AddComponentParameter(466, "Title", DownloadStrings!["Downloads_CellularTitle"].Value);
            builder.AddComponentParameter(467, "Message", DownloadStrings!["Downloads_CellularBody"].Value);
            builder.AddComponentParameter(468, "ConfirmText", DownloadStrings!["Downloads_CellularConfirm"].Value);
            builder.AddComponentParameter(469, "CancelText", DownloadStrings!["Downloads_Cancel"].Value);
            builder.AddComponentParameter(470, "OnConfirm", EventCallback.Factory.Create(this, ConfirmCellularDownloadAsync));
            builder.AddComponentParameter(471, "OnCancel", EventCallback.Factory.Create(this, CancelCellularDialog));
            builder.CloseComponent();
        }
        // The dialog is mounted only alongside the own-voice button, and its visibility follows
        // _showOwnVoiceDialog.
        if (ShowOwnVoiceNarrationCta)
        {
            builder.OpenComponent<OwnVoiceNarrationDialog>(472);
            builder.AddComponentParameter(473, "IsVisible", _showOwnVoiceDialog);
            builder.AddComponentParameter(474, "StoryId", StoryId);
            builder.AddComponentParameter(475, "StoryTitle", _story.Title);
            builder.AddComponentParameter(476, "OnQueued", EventCallback.Factory.Create<int>(this, OnOwnVoiceNarrationQueued));
            builder.AddComponentParameter(477, "OnClosed", EventCallback.Factory.Create(this, () => { _showOwnVoiceDialog = false; }));
            builder.CloseComponent();
        }
        // The share buttons use the slug-based absolute story URL and the 140-character
        // description.
        builder.OpenComponent<ShareButtons>(478);
        builder.AddComponentParameter(479, "Url", ShareUrls.BuildStoryUrl(_story.Slug));
        builder.AddComponentParameter(480, "Title", _story.Title);
        builder.AddComponentParameter(481, "Description", ShareDescription);
        builder.CloseComponent();
        // The insights link is shown to the owner only.
        if (_isOwner)
        {
            builder.OpenElement(482, "a");
            builder.AddAttribute(483, "class", "os-btn os-btn-outline story-detail__insights-btn");
            builder.AddAttribute(484, "data-testid", "story-detail-insights-link");
            builder.AddAttribute(485, "href", AuthorInsightsHref);
            builder.AddAttribute(486, CssScope);
            builder.AddMarkupContent(487, "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"16\" height=\"16\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\" b-0fynyvticq><path d=\"M3 3v18h18\" b-0fynyvticq></path>\n<path d=\"M7 14l4-4 4 4 5-5\" b-0fynyvticq></path></svg>\n");
            builder.AddContent(488, L["StoryDetail_ViewInsights"].Value);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(489, "\n\n<hr class=\"os-divider\" b-0fynyvticq>\n\n");
        builder.OpenElement(490, "section");
        builder.AddAttribute(491, "class", "story-detail__section");
        builder.AddAttribute(492, "aria-labelledby", "description-heading");
        builder.AddAttribute(493, CssScope);
        builder.OpenElement(494, "h2");
        builder.AddAttribute(495, "class", "story-detail__section-title");
        builder.AddAttribute(496, "id", "description-heading");
        builder.AddAttribute(497, CssScope);
        builder.AddContent(498, L["StoryDetail_AboutThisStory"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(499, "\n");
        builder.OpenElement(500, "p");
        builder.AddAttribute(501, "class", "story-detail__description");
        builder.AddAttribute(502, CssScope);
        builder.AddContent(503, _story.Description);
        builder.CloseElement();
        builder.CloseElement();

        // The chapter-one section renders only when the excerpt has paragraphs, and its heading
        // uses the title of the first stored chapter.
        if (_chapterOneExcerpt.Paragraphs.Count > 0)
        {
            builder.OpenElement(504, "section");
            builder.AddAttribute(505, "class", "story-detail__section story-detail__chapter-one");
            builder.AddAttribute(506, "aria-labelledby", "chapter-one-heading");
            builder.AddAttribute(507, "data-testid", "story-detail-chapter-one-prose");
            builder.AddAttribute(508, CssScope);
            builder.OpenElement(509, "div");
            builder.AddAttribute(510, "class", "story-detail__chapter-one-page");
            builder.AddAttribute(511, CssScope);
            builder.OpenElement(512, "header");
            builder.AddAttribute(513, "class", "story-detail__chapter-one-header");
            builder.AddAttribute(514, CssScope);
            builder.OpenElement(515, "span");
            builder.AddAttribute(516, "class", "story-detail__chapter-one-eyebrow");
            builder.AddAttribute(517, CssScope);
            builder.AddContent(518, LC["Component_Chapter"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(519, "\n");
            builder.OpenElement(520, "h2");
            builder.AddAttribute(521, "class", "story-detail__chapter-one-title");
            builder.AddAttribute(522, "id", "chapter-one-heading");
            builder.AddAttribute(523, CssScope);
            builder.AddContent(524, _chapters[0].Title);
            builder.CloseElement();
            builder.AddMarkupContent(525, "\n<span class=\"story-detail__chapter-one-ornament\" aria-hidden=\"true\" b-0fynyvticq></span>");
            builder.CloseElement();
            builder.AddMarkupContent(526, "\n");
            builder.OpenElement(527, "div");
            builder.AddAttribute(528, "class", "story-detail__chapter-one-prose");
            builder.AddAttribute(529, CssScope);
            foreach (var paragraph in _chapterOneExcerpt.Paragraphs)
            {
                // Single newlines inside a paragraph become br elements. The text goes through
                // AddContent and is therefore HTML-encoded; only the break tags are raw markup.
                var lines = paragraph.Split('\n');
                builder.OpenElement(530, "p");
                builder.AddAttribute(531, "class", "story-detail__chapter-one-paragraph");
                builder.AddAttribute(532, CssScope);
                for (var i = 0; i < lines.Length; i++)
                {
                    builder.AddContent(533, lines[i]);
                    if (i < lines.Length - 1)
                        builder.AddMarkupContent(534, "<br b-0fynyvticq>");
                }
                builder.CloseElement();
            }
            builder.CloseElement();
            // The continue link opens the reader at ContinueAtPage and keeps any pinned version in
            // the path.
            if (_chapterOneExcerpt.ContinueAtPage is { } continuePage)
            {
                builder.OpenElement(535, "a");
                builder.AddAttribute(536, "class", "story-detail__chapter-one-continue");
                builder.AddAttribute(537, "data-testid", "story-detail-chapter-one-continue");
                builder.AddAttribute(538, "href", $"{ReaderPath}/read/{continuePage}");
                builder.AddAttribute(539, CssScope);
                builder.AddContent(540, L["StoryDetail_ChapterOneContinueCta"].Value);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(541, "<hr class=\"os-divider story-detail__chapter-one-divider\" b-0fynyvticq>");
        }

        // The ad slot appears only when AdEligibility allows ads for this story's ad setting,
        // import source and public-domain status under the monetisation flag. Its size is fixed at
        // 300 by 250.
        if (AdEligibility.ShouldServeStoryAds(_story.AdsEnabled, _story.ImportSource, _story.IsPublicDomainReproduction, Flags.ImportedStoriesMonetized))
        {
            builder.OpenComponent<AdBanner>(542);
            builder.AddComponentParameter(543, "Placement", AdPlacement.StoryDetail);
            builder.AddComponentParameter(544, "Width", 300);
            builder.AddComponentParameter(545, "Height", 250);
            builder.AddComponentParameter(546, "StoryId", _story.Id);
            builder.CloseComponent();
        }

        builder.AddMarkupContent(547, "<hr class=\"os-divider\" b-0fynyvticq>\n\n");
        builder.OpenElement(548, "section");
        builder.AddAttribute(549, "class", "story-detail__section");
        builder.AddAttribute(550, "aria-labelledby", "chapters-heading");
        builder.AddAttribute(551, CssScope);
        builder.OpenElement(552, "h2");
        builder.AddAttribute(553, "class", "story-detail__section-title");
        builder.AddAttribute(554, "id", "chapters-heading");
        builder.AddAttribute(555, CssScope);
        // Serialized stories label the list as installments instead of chapters.
        builder.AddContent(556, _story.IsSerialized ? L["StoryDetail_Installments"].Value : L["StoryDetail_Chapters"].Value);
        builder.CloseElement();
        if (_chapters.Count == 0)
        {
            builder.OpenElement(557, "p");
            builder.AddAttribute(558, "class", "story-detail__empty");
            builder.AddAttribute(559, CssScope);
            builder.AddContent(560, L["StoryDetail_NoChapters"].Value);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(561, "ol");
            builder.AddAttribute(562, "class", "story-detail__chapter-list");
            builder.AddAttribute(563, "aria-label", "Chapter list");
            builder.AddAttribute(564, CssScope);
            // Chapters render in stored order, and each link opens the reader at that chapter's
            // precomputed start page.
            foreach (var chapter in _chapters)
            {
                builder.OpenElement(565, "li");
                builder.AddAttribute(566, "class", "story-detail__chapter-item");
                builder.AddAttribute(567, CssScope);
                builder.OpenElement(568, "a");
                builder.AddAttribute(569, "class", "story-detail__chapter-link story-chapter-link");
                builder.AddAttribute(570, "data-testid", "story-chapter-link");
                builder.AddAttribute(571, "href", ChapterHref(chapter));
                builder.AddAttribute(572, "aria-label", "Read " + chapter.Title);
                builder.AddAttribute(573, CssScope);
                builder.OpenElement(574, "span");
                builder.AddAttribute(575, "class", "story-detail__chapter-index");
                builder.AddAttribute(576, CssScope);
                builder.AddContent(577, chapter.OrderIndex);
                builder.CloseElement();
                builder.AddMarkupContent(578, "\n");
                builder.OpenElement(579, "span");
                builder.AddAttribute(580, "class", "story-detail__chapter-title");
                builder.AddAttribute(581, CssScope);
                builder.AddContent(582, chapter.Title);
                builder.CloseElement();
                // A release date is shown only for serialized stories whose chapter has a publish
                // time, as a short date in the UI culture.
                if (_story.IsSerialized && chapter.PublishedAt is { } publishedAt)
                {
                    builder.OpenElement(583, "span");
                    builder.AddAttribute(584, "class", "story-detail__chapter-released");
                    builder.AddAttribute(585, "data-testid", "story-chapter-released-at");
                    builder.AddAttribute(586, CssScope);
                    builder.AddContent(587, L["StoryDetail_ChapterReleasedOn", publishedAt.Date.ToString("d", CultureInfo.CurrentUICulture)].Value);
                    builder.CloseElement();
                }
                builder.AddMarkupContent(588, "<svg class=\"story-detail__chapter-arrow\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" width=\"16\" height=\"16\" aria-hidden=\"true\" b-0fynyvticq><path d=\"M8.59 16.59 13.17 12 8.59 7.41 10 6l6 6-6 6z\" fill=\"currentColor\" b-0fynyvticq></path></svg>");
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(589, "\n\n<hr class=\"os-divider\" b-0fynyvticq>");

        // The attribution block is flag-gated and receives the whole story.
        if (Flags.ImportedAttributionShown)
        {
            builder.OpenComponent<RohtextAttribution>(590);
            builder.AddComponentParameter(591, "Story", _story);
            builder.CloseComponent();
        }

        // Comments need the origin, so the whole section is left out offline. While online, live
        // activity events refresh it.
        if (!_isOffline)
        {
            builder.OpenElement(592, "section");
            builder.AddAttribute(593, "class", "story-detail__section");
            builder.AddAttribute(594, "aria-labelledby", "comments-heading");
            builder.AddAttribute(595, CssScope);
            builder.OpenElement(596, "h2");
            builder.AddAttribute(597, "class", "story-detail__section-title");
            builder.AddAttribute(598, "id", "comments-heading");
            builder.AddAttribute(599, CssScope);
            builder.AddContent(600, L["StoryDetail_Comments"].Value);
            // The count covers every loaded entry, including replies and tombstoned comments still
            // in the list.
            if (_comments.Count > 0)
            {
                builder.OpenElement(601, "span");
                builder.AddAttribute(602, "class", "story-detail__comment-count");
                builder.AddAttribute(603, CssScope);
                builder.AddContent(604, "(");
                builder.AddContent(605, _comments.Count);
                builder.AddContent(606, ")");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(607, "\n\n");
            builder.OpenComponent<CommentSection>(608);
            builder.AddComponentParameter(609, "Comments", (IReadOnlyList<CommentDto>)_comments);
            // Commenting needs sign-in and an enabled social gate. SocialRestricted flags
            // signed-in accounts known to be under 13.
            builder.AddComponentParameter(610, "CanComment", AuthState.IsLoggedIn && SocialGate.SocialEnabled);
            builder.AddComponentParameter(611, "SocialRestricted", AuthState.IsLoggedIn && SocialGate.KnownUnder13);
            builder.AddComponentParameter(612, "CurrentUserAuthorId", _currentUserAuthorId);
            builder.AddComponentParameter(613, "CurrentUserIsStaff", _currentUserIsStaff);
            builder.AddComponentParameter(614, "CurrentUserName", AuthState.CurrentUser?.Name);
            builder.AddComponentParameter(615, "CurrentUserAvatarUrl", AuthState.CurrentUser?.AvatarUrl);
            builder.AddComponentParameter(616, "OnAddComment", EventCallback.Factory.Create<CreateCommentDto>(this, HandleAddComment));
            builder.AddComponentParameter(617, "OnEditComment", EventCallback.Factory.Create<(int, string)>(this, HandleEditComment));
            builder.AddComponentParameter(618, "OnDeleteComment", EventCallback.Factory.Create<int>(this, HandleDeleteComment));
            builder.AddComponentParameter(619, "OnToggleLike", EventCallback.Factory.Create<int>(this, HandleToggleLike));
            builder.CloseComponent();
            if (!AuthState.IsLoggedIn)
            {
                builder.OpenElement(620, "div");
                builder.AddAttribute(621, "class", "story-detail__login-prompt-wrap");
                builder.AddAttribute(622, CssScope);
                builder.OpenComponent<LoginPrompt>(623);
                builder.AddComponentParameter(624, "Message", L["StoryDetail_SignInToComment"].Value);
                builder.CloseComponent();
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        // Recommendation row of up to 8 stories, shown online only.
        if (_story is not null && !_isOffline)
        {
            builder.OpenComponent<RecommendationRow>(625);
            builder.AddComponentParameter(626, "Mode", "readers-also");
            builder.AddComponentParameter(627, "StoryId", (int?)_story.Id);
            builder.AddComponentParameter(628, "Title", HomeL["Home_ReadersAlsoEnjoyed"].Value);
            builder.AddComponentParameter(629, "Take", 8);
            builder.CloseComponent();
        }

        // The admin section needs the deletion feature flag and an Admin or Developer role. Both
        // delete callbacks clear the story, so the page falls back to not-found.
        if (Flags.AuthorStoryDeletionEnabled && IsAdminOrDeveloper && _story is not null)
        {
            builder.OpenElement(630, "section");
            builder.AddAttribute(631, "class", "story-detail__admin-actions");
            builder.AddAttribute(632, "aria-label", "Admin actions");
            builder.AddAttribute(633, CssScope);
            builder.OpenElement(634, "button");
            builder.AddAttribute(635, "type", "button");
            builder.AddAttribute(636, "class", "os-btn os-btn-danger os-btn-sm");
            builder.AddAttribute(637, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _adminDeleteDialogVisible = true; }));
            builder.AddAttribute(638, "data-testid", "story-detail-admin-delete-btn");
            builder.AddAttribute(639, CssScope);
            builder.AddContent(640, L["Detail_AdminDelete"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(641, "\n");
            builder.OpenComponent<StoryDeleteDialog>(642);
            builder.AddComponentParameter(643, "StoryId", _story.Id);
            builder.AddComponentParameter(644, "StoryTitle", _story.Title);
            builder.AddComponentParameter(645, "IsVisible", _adminDeleteDialogVisible);
            builder.AddComponentParameter(646, "IsAdminMode", true);
            builder.AddComponentParameter(647, "OnDeleted", EventCallback.Factory.Create<DateTime?>(this, HandleAdminDeletedAsync));
            builder.AddComponentParameter(648, "OnDeletedImmediate", EventCallback.Factory.Create(this, HandleAdminDeletedImmediateAsync));
            builder.AddComponentParameter(649, "OnClosed", EventCallback.Factory.Create(this, () => { _adminDeleteDialogVisible = false; }));
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>Age-rating and AI-disclosure meta tags rendered inside the Open Graph head content.</summary>
    private void RenderStoryMetaTags(RenderTreeBuilder builder)
    {
        // Nothing is emitted until a story is loaded.
        if (_story is null)
            return;

        builder.OpenElement(14, "meta");
        builder.AddAttribute(15, "name", "age-de-meta-label");
        builder.AddAttribute(16, "content", AgeDeMetaLabel.De(_story.MinAge));
        builder.AddAttribute(17, CssScope);
        builder.CloseElement();
        builder.AddMarkupContent(18, "\n");
        builder.OpenElement(19, "meta");
        builder.AddAttribute(20, "name", "rating");
        builder.AddAttribute(21, "content", AgeDeMetaLabel.Generic(_story.MinAge));
        builder.AddAttribute(22, CssScope);
        builder.CloseElement();
        // The extra adult rating tag is added only when AgeDeMetaLabel classifies the minimum age
        // as adult, and its content is a fixed string.
        if (AgeDeMetaLabel.IsAdult(_story.MinAge))
        {
            builder.OpenElement(23, "meta");
            builder.AddAttribute(24, "name", "RATING");
            builder.AddAttribute(25, "content", "RTA-5042-1996-1400-1577-RTA");
            builder.AddAttribute(26, CssScope);
            builder.CloseElement();
        }
        // The AI meta tag is added only for an explicit true.
        if (_story.IsAiGenerated == true)
            builder.AddMarkupContent(27, "<meta name=\"ai-generated\" content=\"true\" b-0fynyvticq>");
    }

    /// <summary>
    /// These synchronous subscriptions are made before the first parameter set, and Dispose removes
    /// both.
    /// </summary>
    protected override void OnInitialized()
    {
        AuthState.OnAuthChanged += HandleAuthChanged;
        LiveNotifications.OnStoryActivity += HandleStoryActivity;
    }

    /// <summary>
    /// The social gate is resolved before the subscription and before OnParametersSetAsync runs the
    /// first load, so the loaded page already reflects it.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await SocialGate.EnsureResolvedAsync();
        SocialGate.Changed += HandleSocialGateChanged;
    }

    /// <summary>
    /// Gate changes may be raised outside the render context, so the re-render goes through
    /// InvokeAsync.
    /// </summary>
    private void HandleSocialGateChanged() { InvokeAsync(StateHasChanged); }

    /// <summary>
    /// Runs on every parameter change, such as switching versions or stories on the same component
    /// instance, and shows the spinner each time.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        await LoadAsync(showSkeleton: true);
    }

    /// <summary>
    /// Loads everything the page renders in one pass. The story comes first, the age-gate probe can
    /// end the load early, cover and chapter-derived data follow, and origin-only fetches run only
    /// when online. Origin calls are awaited one after another, and any exception propagates after
    /// the finally block clears _isLoading.
    /// </summary>
    private async Task LoadAsync(bool showSkeleton = true)
    {
        // A background refresh keeps the current content on screen instead of switching to the
        // spinner.
        if (showSkeleton)
            _isLoading = true;
        // Per-load flags are reset first so values from an earlier story or version cannot carry
        // into this render.
        _storyDeletionDaysRemaining = null;
        _isOffline = false;
        _ageGate = null;

        _ = AuthState.IsLoggedIn;
        try
        {
            // Origin-first via the shared reader-like loader; cache/bundle only when the origin is
            // unreachable.
            var result = await StoryLoader.LoadAsync(
                string.IsNullOrWhiteSpace(Slug) ? (int?)Id : null,
                Slug,
                VersionNumber);
            _story = result.Story;
            _isOffline = result.WasOffline;
            // FromCache feeds the cover policy and is tracked separately from WasOffline.
            _servedFromCache = result.FromCache;
            // No story while online: ask the cheap age-gate probe. When the story is gated for this
            // viewer, render the gate inline before any chapter/comment/audio fetches run; otherwise
            // it's a real not-found.
            if (_story is null && !_isOffline)
            {
                // The probe is keyed the same way as the load: by id only when no slug is given.
                _ageGate = await ApiClient.GetStoryAgeGateAsync(
                    string.IsNullOrWhiteSpace(Slug) ? (int?)Id : null, Slug);
                // Returning here skips every later assignment, so chapters, comments and related
                // fields keep their previous values; the gate screen does not read them.
                if (_ageGate is not null)
                    return;
                // Signals not-found to the navigation manager. The page's own not-found markup
                // also renders, because _story stays null.
                Navigation.NotFound();
                return;
            }
            // Runs before the offline branch, so a cached story gets its local cover even without
            // a connection.
            await ResolveOfflineCoverAsync(result);
            // Ratings start from the story's own aggregate. For signed-in non-owners, the per-user
            // fetch further down overwrites all three values.
            _localRating = _story?.Rating ?? 0;
            _ratingCount = _story?.ReviewCount ?? 0;
            _myRating = null; // refreshed below if signed-in
            // A story without chapters yields an empty array rather than null, so the later Count
            // and Sum calls need no null check.
            _chapters = _story?.Chapters ?? Array.Empty<ChapterDto>();
            // Compute the start-page directory once per load so each chapter's reader link
            // resolves in O(1).
            _chapterStartPages = ReaderPagination.ComputeChapterStartPages(BuildReaderChapters());
            // Chapter 1 prose excerpt, only when released so locked chapters are never pre-rendered.
            _chapterOneExcerpt = _chapters.Count > 0 && _chapters[0].IsReleased
                ? ChapterProseExcerpt.Build(
                    ReaderPagination.Paginate(BuildReaderChapters()),
                    (await AdsRuntimeConfigState.GetAsync()).ChapterOneProsePageCount)
                : ChapterProseExcerpt.Result.Empty;
            // Download state is read on offline loads too, so a cached story still knows whether
            // audio is stored locally for the Listen button.
            await ResolveDownloadStateAsync();

            // Offline there is no origin for versions/comments/audio/favourites/ratings — show the
            // cached story and skip every origin-only fetch (each would just throw).
            if (_isOffline)
            {
                // Offline, every origin-derived field is cleared, so ownership, favourite state
                // and comments from an earlier online load do not survive.
                _versions = Array.Empty<GarreLor.Shared.DTOs.StoryVersionSummaryDto>();
                _comments = new List<CommentDto>();
                _audio = null;
                _progress = null;
                _isOwner = false;
                _currentUserAuthorId = null;
                _currentUserIsStaff = false;
                _isFavorited = false;
            }
            else
            {
                // Only fetch versions when a slug identifies the story (it filters by slug).
                _versions = !string.IsNullOrWhiteSpace(Slug)
                    ? await ApiClient.GetStoryVersionsAsync(Slug)
                    : Array.Empty<GarreLor.Shared.DTOs.StoryVersionSummaryDto>();
                // Comments are copied into a mutable list because the handlers call FindIndex on
                // it and rebuild it.
                _comments = _story is not null
                    ? [.. await ApiClient.GetCommentsAsync(_story.Id)]
                    : [];
                _audio = _story is not null ? await ApiClient.GetStoryAudioAsync(_story.Id) : null;
                _progress = _story is not null
                    ? await ReadingProgress.GetForStoryAsync(_story.Id)
                    : null;
                // Reset owner-state by default — flipped to true below only on a clean comparison.
                _isOwner = false;
                _currentUserAuthorId = null;
                _currentUserIsStaff = false;
                if (_story is not null && AuthState.IsLoggedIn)
                {
                    // Resolve the current user's author id; ownership is a match with `_story.AuthorId`.
                    var subject = AuthState.CurrentUser?.Sub;
                    // Without a subject claim, the reader is treated as neither the owner nor an
                    // author.
                    if (!string.IsNullOrEmpty(subject))
                    {
                        var ownAuthor = await ApiClient.GetAuthorByUserIdAsync(subject);
                        // Ownership holds only when an author record exists for the user and its
                        // id equals the story's author id.
                        _isOwner = ownAuthor is not null && ownAuthor.Id == _story.AuthorId;
                        _currentUserAuthorId = ownAuthor?.Id;
                    }

                    var roles = AuthState.CurrentUser?.Roles;
                    // Developer, Admin or Moderator each count as staff for comment moderation.
                    _currentUserIsStaff = roles is not null && (
                        roles.Contains("Developer") ||
                        roles.Contains("Admin") ||
                        roles.Contains("Moderator"));

                    // Hydrate the visitor's own rating on page mount so the
                    // star widget renders their tap as filled.
                    if (!_isOwner)
                    {
                        // Owners skip both fetches because the page offers them neither rating nor
                        // favouriting.
                        var mine = await ApiClient.GetMyRatingAsync(_story.Id);
                        // A null answer keeps the story's own aggregate loaded above.
                        if (mine is not null)
                        {
                            _myRating = mine.MyRating;
                            _localRating = (double)mine.Average;
                            _ratingCount = mine.RatingCount;
                        }

                        // Hydrate the Favourites button state so the toggle renders in
                        // the correct "saved vs not saved" appearance on first paint.
                        var favState = await ApiClient.GetMyFavoriteStateAsync(_story.Id);
                        // A missing favourite state counts as not favourited.
                        _isFavorited = favState?.IsFavorited == true;
                    }
                }
                else if (_story is not null)
                {
                    _isFavorited = false;
                }

                if (_story is not null)
                {
                    // The page joins a live-notification group only when the story changed,
                    // leaving the previous group first. Join and leave are not awaited, so their
                    // failures are not observed here.
                    if (_joinedStoryId != _story.Id)
                    {
                        if (_joinedStoryId is { } previousId)
                            _ = LiveNotifications.LeaveStoryAsync(previousId);
                        _joinedStoryId = _story.Id;
                        _ = LiveNotifications.JoinStoryAsync(_story.Id);
                    }
                }
            }

            // Hero reading metrics. Computed once per load; the markup consumes the cached fields.
            // Works offline too — chapter word counts are part of the cached story payload.
            _totalWordCount = _chapters.Sum(c => c.WordCount);
            // Labels are formatted once per load, so a culture change appears after the next load,
            // not on a plain re-render.
            _readTimeLabel = FormatReadTime(_totalWordCount);
            _listenTimeLabel = FormatListenTime(_audio);

            // Days until permanent purge for the "Last chance" strap, driven by the
            // story's GraceEndsUtc.
            if (_story is not null
                && _story.DeletedAtUtc.HasValue
                && _story.GraceEndsUtc.HasValue)
            {
                // Ceiling counts a partial day as a whole one: 2.1 days left becomes 3, and 0.2
                // becomes 1. A grace end already in the past gives a negative number, which
                // Math.Max clamps to 0 and the strap shows as today.
                var daysRemaining = (int)Math.Ceiling((_story.GraceEndsUtc.Value - DateTime.UtcNow).TotalDays);
                _storyDeletionDaysRemaining = Math.Max(0, daysRemaining);
            }
        }
        finally
        {
            _isLoading = false;
        }
    }

    /// <summary>
    /// Releases the previously staged cover, then — for a story served from the cache — resolves a
    /// locally stored cover URL and remembers which story it belongs to.
    /// </summary>
    private async Task ResolveOfflineCoverAsync(GarreLor.App.Shared.Services.Offline.StoryLoadResult result)
    {
        // The previous staged cover is released before anything else, so a reload never leaves the
        // old cover staged.
        if (_offlineCoverStoryId is { } prevStoryId)
        {
            await CoverStore.ReleaseAsync(prevStoryId);
            _offlineCoverStoryId = null;
        }

        // Clear any stale local URL; an origin load uses the story's own cover.
        _offlineCoverUrl = null;
        if (result.FromCache && result.Story is { } cached)
        {
            // A null or empty result leaves the story on the remote-cover path governed by
            // OfflineCoverPolicy, and nothing is recorded for release.
            _offlineCoverUrl = await CoverStore.TryResolveAsync(cached.Id);
            if (!string.IsNullOrEmpty(_offlineCoverUrl))
                _offlineCoverStoryId = cached.Id;
        }
    }

    /// <summary>
    /// Reloads without the spinner so ownership, ratings, favourites and comment permissions follow
    /// the new sign-in state.
    /// </summary>
    private void HandleAuthChanged()
    {
        // Auth changes can arrive off the render context, so the reload and re-render go through
        // InvokeAsync.
        _ = InvokeAsync(async () =>
        {
            await LoadAsync(showSkeleton: false);
            StateHasChanged();
        });
    }

    private string? FormatReadTime(int wordCount)
    {
        var minutes = GarreLor.App.Shared.Services.StoryLengthStats.EstimatedReadMinutes(wordCount);
        // Zero or negative estimates, such as for a story with no words, give null.
        if (minutes <= 0)
            return null;
        return string.Format(CultureInfo.CurrentUICulture, L["StoryDetail_ReadTimeChip"].Value, minutes);
    }

    private string? FormatListenTime(StoryAudioDto? audio)
    {
        // Only a Ready audio record counts; pending, processing, failed or missing audio gives no
        // label.
        if (audio is null || audio.Status != StoryAudioStatus.Ready)
            return null;
        // Each track is reduced to its ready flag and duration before summing, so StoryLengthStats
        // decides which durations count.
        var seconds = GarreLor.App.Shared.Services.StoryLengthStats.TotalReadyAudioSeconds(
            audio.Tracks.Select(t => new GarreLor.App.Shared.Services.StoryLengthStats.TrackInfo(
                t.Status == StoryAudioTrackStatus.Ready,
                t.DurationSeconds)));
        if (seconds <= 0d)
            return null;
        // Under a minute, the seconds template is used with 0 as the minutes argument and the
        // rounded seconds; for example, 42.6 seconds formats as 0 and 43.
        if (seconds < 60d)
            return string.Format(CultureInfo.CurrentUICulture, L["StoryDetail_ListenTimeWithSeconds"].Value, 0, (int)Math.Round(seconds));
        // A minute or more goes through EstimatedListenMinutes into the minutes-only template.
        var minutes = GarreLor.App.Shared.Services.StoryLengthStats.EstimatedListenMinutes(seconds);
        return string.Format(CultureInfo.CurrentUICulture, L["StoryDetail_ListenTimeChip"].Value, minutes);
    }

    /// <summary>
    /// Records a read-click analytics event before navigating to the reader. Failures are
    /// swallowed — never block navigation on a beacon.
    /// </summary>
    private async Task EmitReadOnClickAsync()
    {
        if (_story is null)
            return;
        try
        {
            // Awaited before navigation, so a slow JS call delays opening the reader by as long as
            // it takes.
            await JS.InvokeVoidAsync("garrelorAnalytics.recordEvent", "read_on_click", new { story_id = _story.Id });
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Picks the reader page. New and finished readers start at page 1. In-progress readers resume
    /// at their saved chapter and character offset when a chapter id is stored, otherwise at their
    /// saved page when it is beyond page 1.
    /// </summary>
    private async Task StartReading()
    {
        await EmitReadOnClickAsync();
        int targetPage;
        if (_progress is { IsCompleted: false } progress)
        {
            // Resolving the chapter and offset against the current pagination keeps the resume
            // point on the same text if page numbers have shifted; the stored page number is only
            // a fallback.
            if (progress.LastReadChapterId is { } cId)
                targetPage = ReaderPagination.ResolveOffsetToPage(BuildReaderChapters(), cId, _progress.LastReadCharacterOffset);
            else if (progress.LastReadPage is { } lastRead && lastRead > 1)
                targetPage = lastRead;
            else
                targetPage = 1;
        }
        else
            targetPage = 1;
        // ReaderPath keeps a pinned version, so a reader on version 2 opens a path such as
        // /stories/slug/v/2/read/5.
        Navigation.NavigateTo($"{ReaderPath}/read/{targetPage}");
    }

    /// <summary>
    /// Play the narration through the shared host player (global bar + full-screen player),
    /// so it keeps going across page navigation instead of dying with a page-local element.
    /// </summary>
    private async Task ListenAsync() => await Player.LoadAndPlayAsync(StoryId);

    /// <summary>
    /// Owner-only retry of a failed narration. When the request is accepted the audio state is
    /// re-fetched so the button reflects the new job.
    /// </summary>
    private async Task RetryAudioAsync()
    {
        // With no audio record, or a retry already running, there is nothing to do.
        if (_audio is null || _regenerating)
            return;
        _regenerating = true;
        try
        {
            _ = AuthState.IsLoggedIn;
            // Retries with the voice of the failed record. The status is fetched again only when
            // the request is accepted; otherwise the Failed state stays on screen.
            if (await ApiClient.RegenerateAudioForStoryAsync(StoryId, _audio.VoiceName))
                _audio = await ApiClient.GetStoryAudioAsync(StoryId);
        }
        finally
        {
            // Cleared even when the call throws, so the retry button becomes enabled again.
            _regenerating = false;
        }
    }

    private bool ShowOwnVoiceNarrationCta =>
        _story is { AllowPersonalNarrations: true, IsPublished: true }
        && _currentUserAuthorId is not null
        && !_isOwner
        && Flags.OwnVoiceNarrationEnabled;

    private void OpenOwnVoiceNarrationDialog()
    {
        _ = AuthState.IsLoggedIn;
        _showOwnVoiceDialog = true;
    }

    private void OnOwnVoiceNarrationQueued(int personalNarrationId)
    {
        _showOwnVoiceDialog = false;
        // Closes the dialog before confirming with a system toast whose id includes the queued
        // narration id.
        Toast.Show(new ToastNotification(
            $"own-voice-narration-{personalNarrationId}-{DateTime.UtcNow.Ticks}",
            L["Detail_OwnVoiceNarrationQueuedToastTitle"],
            L["Detail_OwnVoiceNarrationQueuedToastBody"],
            null,
            "system"));
    }

    private async Task HandleAgeGateSignIn()
    {
        // On the Web form factor, sign-in is a full page load to the server login page with a
        // return URL back to this story; other form factors use the auth state's own login flow.
        if (FormFactor.GetFormFactor() == "Web")
        {
            // ToBaseRelativePath drops the base URI, and the leading slash makes the result
            // app-root relative. EscapeDataString encodes it as a single query value.
            var returnUrl = "/" + Navigation.ToBaseRelativePath(Navigation.Uri);
            Navigation.NavigateTo("/Account/Login?returnUrl=" + Uri.EscapeDataString(returnUrl), forceLoad: true);
        }
        else
        {
            await AuthState.LoginAsync();
        }
    }

    private void HandleAgeGateAddBirthDate()
    {
        var returnUrl = "/" + Navigation.ToBaseRelativePath(Navigation.Uri);
        // Sends the viewer to account settings with a return URL to this story, without the forced
        // reload used for web sign-in.
        Navigation.NavigateTo("/profile/account?returnUrl=" + Uri.EscapeDataString(returnUrl));
    }

    private void NavigateToAuthor()
    {
        if (_story is null) return;
        // Targets the same author URL that AuthorHref builds: the slug when present, otherwise the
        // numeric id.
        var target = !string.IsNullOrWhiteSpace(_story.AuthorSlug)
            ? $"/authors/{_story.AuthorSlug}"
            : $"/authors/{_story.AuthorId}";
        Navigation.NavigateTo(target);
    }

    /// <summary>
    /// Owner-only story insights link (<c>/stories/{Slug}/insights</c>).
    /// </summary>
    private string AuthorInsightsHref => _story is not null
        ? $"/stories/{_story.Slug}/insights"
        : "#";

    /// <summary>
    /// Slug-based author link. The numeric <see cref="StoryDetailDto.AuthorId"/>
    /// fallback handles content where the author lacks a slug.
    /// </summary>
    private string AuthorHref => _story is not null
        ? string.IsNullOrWhiteSpace(_story.AuthorSlug)
            ? $"/authors/{_story.AuthorId}"
            : $"/authors/{_story.AuthorSlug}"
        : "#";

    /// <summary>
    /// Ages 0, 6, 12, 16 and 18 map to their own labels. Any other value, and a missing story, show
    /// the 18 label.
    /// </summary>
    private string AgeBadgeLabel => _story?.MinAge switch
    {
        0 => L["Publish_AgeRating_0"],
        6 => L["Publish_AgeRating_6"],
        12 => L["Publish_AgeRating_12"],
        16 => L["Publish_AgeRating_16"],
        18 => L["Publish_AgeRating_18"],
        _ => L["Publish_AgeRating_18"],
    };

    private void ReadChapter(ChapterDto chapter)
    {
        // Chapter cards deep-link into the reader at the paginated page that
        // contains the chapter's opening.
        Navigation.NavigateTo(ChapterHref(chapter));
    }

    /// <summary>
    /// Builds the reader URL (<c>{ReaderPath}/read/{page}</c>) for a chapter card on this
    /// version's table of contents.
    /// </summary>
    private string ChapterHref(ChapterDto chapter)
    {
        // The start page comes from the per-load paginator directory.
        return $"{ReaderPath}/read/{_chapterStartPages.GetValueOrDefault(chapter.Id, 1)}";
    }

    private Task HandleVersionChangedAsync(ChangeEventArgs e)
    {
        // Blazor's <select @onchange> arrives with the chosen option's `value` in
        // e.Value. We resolve it back to the underlying version number, then route
        // with the slug in the path. Latest collapses the URL back to the canonical
        // /stories/{slug} form (no /v/<n> suffix).
        if (string.IsNullOrWhiteSpace(Slug))
            return Task.CompletedTask; // numeric-only routes don't expose the version switcher
        // A missing or non-numeric value is ignored.
        if (!int.TryParse(e.Value?.ToString(), out var targetVersion))
            return Task.CompletedTask;

        // A version that is not in _versions counts as not latest and therefore gets a /v/ URL.
        var isLatest = _versions.FirstOrDefault(v => v.Version == targetVersion)?.IsLatestVersion == true;
        // For example, with version 3 as the latest, choosing 2 navigates to /stories/slug/v/2,
        // while choosing 3 goes back to /stories/slug.
        var url = isLatest
            ? $"/stories/{Uri.EscapeDataString(Slug)}"
            : $"/stories/{Uri.EscapeDataString(Slug)}/v/{targetVersion}";
        // Both URL forms route to this component, so the navigation sets new parameters and
        // OnParametersSetAsync reloads the page.
        Navigation.NavigateTo(url);
        return Task.CompletedTask;
    }

    private async Task HandleRatingChangedAsync(double rating)
    {
        // Ignored for owners, for guests and before a story exists, matching the cases where the
        // widget is not interactive.
        if (_story is null || _isOwner || !AuthState.IsLoggedIn)
            return;

        // The widget value is rounded and clamped to a whole star count from 1 to 5: 4.6 becomes
        // 5, and 0.2 rounds to 0 and is raised to 1. Default rounding goes to even, so 2.5 becomes
        // 2.
        var intValue = (int)Math.Clamp(Math.Round(rating), 1d, 5d);
        Logger.LogInformation(
            "Rating submit clicked storyId={StoryId} value={Value} signedIn={SignedIn}",
            _story.Id,
            intValue,
            AuthState.IsLoggedIn);
        // Optimistic UI: commit the user's tap locally before the POST resolves.
        var previousMyRating = _myRating;
        // All three values are saved so that a failed submit restores the average and count as
        // well as the visitor's mark.
        var previousAverage = _localRating;
        var previousCount = _ratingCount;
        _myRating = intValue;
        // Rendered before the request so the star fill changes right away.
        await InvokeAsync(StateHasChanged);

        // A null result means the submit failed. Exceptions from this call are not caught here.
        var updated = await ApiClient.SubmitRatingAsync(_story.Id, intValue);
        if (updated is not null)
        {
            // The server's answer replaces the optimistic mark and refreshes the aggregate shown
            // beside the stars.
            _myRating = updated.MyRating;
            _localRating = (double)updated.Average;
            _ratingCount = updated.RatingCount;
            await InvokeAsync(StateHasChanged);
        }
        else
        {
            _myRating = previousMyRating;
            _localRating = previousAverage;
            _ratingCount = previousCount;
            await InvokeAsync(StateHasChanged);
            Logger.LogError(
                "Rating submit returned null for signed-in user storyId={StoryId} value={Value} — see preceding GarreLorApiClient log for HTTP status. Optimistic UI rolled back; server-side row was NOT persisted.",
                _story.Id,
                intValue);
            Toast.Show(new ToastNotification(
                $"rating-failed-{_story.Id}-{DateTime.UtcNow.Ticks}",
                L["StoryDetail_Rating_Toast_FailedTitle"],
                L["StoryDetail_Rating_Toast_FailedBody"],
                null,
                "error"));
        }
    }

    private async Task HandleFavoriteToggleAsync()
    {
        if (_story is null || _favTogglePending)
            return;

        // Owners don't see this button; this is a defensive guard for programmatic calls.
        if (_isOwner)
            return;

        // Sign-in state is captured before the await, so a null result can be attributed to a
        // guest click rather than a failure even if auth changes mid-request.
        var wasLoggedInAtStart = AuthState.IsLoggedIn;
        _favTogglePending = true;
        var previous = _isFavorited;
        // Flipped before the request; every failure path below restores the previous value.
        _isFavorited = !previous; // optimistic
        StateHasChanged();

        Logger.LogInformation(
            "Favorite toggle clicked storyId={StoryId} from={From} signedIn={SignedIn}",
            _story.Id,
            previous,
            wasLoggedInAtStart);

        try
        {
            // The state before the click picks the call: a favourited story is removed, otherwise
            // it is added.
            StoryFavoriteStateDto? resulting = previous
                ? await ApiClient.RemoveFavoriteAsync(_story.Id)
                : await ApiClient.AddFavoriteAsync(_story.Id);

            if (resulting is not null)
            {
                _isFavorited = resulting.IsFavorited;
                // Only a successful add counts as a positive event for the review prompt, and that
                // signal is not awaited.
                if (!previous)
                    _ = ReviewPrompt.SignalPositiveEventAsync(ReviewTrigger.HighRatingOrFavourite);
            }
            else
            {
                _isFavorited = previous;
                // A guest click is sent to sign-in with this story as the return path, instead of
                // getting an error toast.
                if (!wasLoggedInAtStart)
                {
                    // Anonymous click: send the visitor to sign-in and back to this story.
                    Logger.LogInformation(
                        "Favorite API returned null for storyId={StoryId} on anonymous click — routing to sign-in",
                        _story.Id);
                    // StoryPath is slug-based once the story has loaded, so the return path
                    // matches the canonical URL.
                    Navigation.NavigateTo("/signin?returnUrl=" + Uri.EscapeDataString(StoryPath));
                }
                else
                {
                    Logger.LogError(
                        "Favorite API returned null for signed-in user storyId={StoryId} — see preceding GarreLorApiClient log for HTTP status and bearer-token diagnostic. UI rolled back to previous state.",
                        _story.Id);
                    Toast.Show(new ToastNotification(
                        $"favorite-failed-{_story.Id}-{DateTime.UtcNow.Ticks}",
                        LP["Favorites_Toast_FailedTitle"],
                        LP["Favorites_Toast_FailedBody"],
                        null,
                        "error"));
                }
            }
        }
        catch (Exception ex)
        {
            _isFavorited = previous;
            Logger.LogError(ex, "Favorite toggle threw for storyId={StoryId}", _story.Id);
            Toast.Show(new ToastNotification(
                $"favorite-failed-{_story.Id}-{DateTime.UtcNow.Ticks}",
                LP["Favorites_Toast_FailedTitle"],
                LP["Favorites_Toast_FailedBody"],
                null,
                "error"));
        }
        finally
        {
            // Always cleared and re-rendered, so the button is enabled again however the request
            // ended.
            _favTogglePending = false;
            StateHasChanged();
        }
    }

    private async Task HandleClearRatingAsync()
    {
        // The guards match when the clear button is shown, plus the in-flight flag that prevents a
        // second DELETE.
        if (_story is null || _isOwner || !AuthState.IsLoggedIn || _myRating is null || _clearingRating)
            return;

        // Only the visitor's own mark is saved for rollback, because the average and count stay
        // untouched until the server answers.
        var previousRating = _myRating;
        _clearingRating = true;
        Logger.LogInformation(
            "Clear rating clicked storyId={StoryId} previousRating={PreviousRating}",
            _story.Id,
            previousRating);

        try
        {
            // Optimistic UI: remove the visitor's own tap immediately.
            _myRating = null;
            await InvokeAsync(StateHasChanged);

            // The response carries the refreshed aggregate, so the average/count update
            // needs no second request.
            var refreshed = await ApiClient.DeleteMyRatingAsync(_story.Id);
            if (refreshed is not null)
            {
                // The server's answer supplies the visitor's mark and the recomputed average and
                // count.
                _myRating = refreshed.MyRating;
                _localRating = (double)refreshed.Average;
                _ratingCount = refreshed.RatingCount;
            }
            else
            {
                // Rollback restores only the mark, since the aggregate was never changed locally.
                _myRating = previousRating;
                Logger.LogError(
                    "Clear rating returned null for signed-in user storyId={StoryId} previousRating={PreviousRating} — see preceding GarreLorApiClient log for HTTP status and bearer-token diagnostic. UI rolled back.",
                    _story.Id,
                    previousRating);
                Toast.Show(new ToastNotification(
                    $"rating-clear-failed-{_story.Id}-{DateTime.UtcNow.Ticks}",
                    L["StoryDetail_RatingClear_Toast_FailedTitle"],
                    L["StoryDetail_RatingClear_Toast_FailedBody"],
                    null,
                    "error"));
            }
        }
        catch (Exception ex)
        {
            _myRating = previousRating;
            Logger.LogError(
                ex,
                "Clear rating threw for storyId={StoryId} previousRating={PreviousRating}",
                _story.Id,
                previousRating);
            Toast.Show(new ToastNotification(
                $"rating-clear-failed-{_story.Id}-{DateTime.UtcNow.Ticks}",
                L["StoryDetail_RatingClear_Toast_FailedTitle"],
                L["StoryDetail_RatingClear_Toast_FailedBody"],
                null,
                "error"));
        }
        finally
        {
            _clearingRating = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    private async Task HandleAddComment(CreateCommentDto dto)
    {
        // Captured before the request so the null branch can tell a guest attempt apart from a
        // signed-in failure.
        var wasLoggedInAtStart = AuthState.IsLoggedIn;
        Logger.LogInformation(
            "Comment submit clicked storyId={StoryId} parentId={ParentId} length={Length} signedIn={SignedIn}",
            StoryId,
            dto.ParentCommentId,
            dto.Text?.Length ?? 0,
            wasLoggedInAtStart);
        // Nothing is added optimistically; the list changes only when the server returns the
        // created comment.
        var created = await ApiClient.AddCommentAsync(StoryId, dto);
        if (created is null)
        {
            // Anonymous submissions hit this branch by design (the POST endpoint requires
            // sign-in). Signed-in null is a real failure — log at Error and tell the user.
            if (wasLoggedInAtStart)
            {
                Logger.LogError(
                    "Comment submit returned null for signed-in user storyId={StoryId} parentId={ParentId} — see preceding GarreLorApiClient log for HTTP status. New comment was NOT inserted into the visible list.",
                    StoryId,
                    dto.ParentCommentId);
                Toast.Show(new ToastNotification(
                    $"comment-add-failed-{StoryId}-{DateTime.UtcNow.Ticks}",
                    L["StoryDetail_Comment_Toast_FailedTitle"],
                    L["StoryDetail_Comment_Toast_FailedBody"],
                    null,
                    "error"));
            }
            else
            {
                Logger.LogInformation(
                    "Comment submit returned null for anonymous user storyId={StoryId} — expected, post-only endpoints require [Authorize].",
                    StoryId);
            }
            return;
        }

        // Surface the new row without waiting for a page reload: the list is newest-first,
        // so a top-level comment goes to the front; replies are appended.
        _comments = created.ParentCommentId is null
            ? [created, .. _comments]
            : [.. _comments, created];
        StateHasChanged();
    }

    private async Task HandleEditComment((int CommentId, string Text) args)
    {
        var wasLoggedInAtStart = AuthState.IsLoggedIn;
        Logger.LogInformation(
            "Comment edit clicked storyId={StoryId} commentId={CommentId} length={Length} signedIn={SignedIn} isStaff={IsStaff}",
            StoryId,
            args.CommentId,
            args.Text?.Length ?? 0,
            wasLoggedInAtStart,
            _currentUserIsStaff);

        // A null text is sent as an empty string.
        var updated = await ApiClient.UpdateCommentAsync(StoryId, args.CommentId, new UpdateCommentDto(args.Text ?? string.Empty));
        if (updated is null)
        {
            if (wasLoggedInAtStart)
            {
                Logger.LogError(
                    "Comment edit returned null for signed-in user storyId={StoryId} commentId={CommentId} isStaff={IsStaff} — see preceding GarreLorApiClient log for HTTP status. UI did not update.",
                    StoryId,
                    args.CommentId,
                    _currentUserIsStaff);
                Toast.Show(new ToastNotification(
                    $"comment-edit-failed-{args.CommentId}-{DateTime.UtcNow.Ticks}",
                    L["StoryDetail_CommentEdit_Toast_FailedTitle"],
                    L["StoryDetail_CommentEdit_Toast_FailedBody"],
                    null,
                    "error"));
            }
            return;
        }

        // Only a comment already in the loaded list is replaced. If it is no longer there, for
        // example after a live refresh, the edit is saved on the server but shown only after the
        // next fetch.
        var index = _comments.FindIndex(c => c.Id == args.CommentId);
        if (index >= 0)
        {
            var updatedList = new List<CommentDto>(_comments);
            updatedList[index] = updated;
            _comments = updatedList;
            StateHasChanged();
        }
    }

    private async Task HandleToggleLike(int commentId)
    {
        var wasLoggedInAtStart = AuthState.IsLoggedIn;
        Logger.LogInformation(
            "Comment like toggle clicked storyId={StoryId} commentId={CommentId} signedIn={SignedIn}",
            StoryId,
            commentId,
            wasLoggedInAtStart);

        // There is no optimistic flip; the UI changes only once the server answers.
        var result = await ApiClient.ToggleCommentLikeAsync(StoryId, commentId);
        if (result is null)
        {
            if (wasLoggedInAtStart)
            {
                Logger.LogError(
                    "Comment like toggle returned null for signed-in user storyId={StoryId} commentId={CommentId} — see preceding GarreLorApiClient log for HTTP status. UI did not flip.",
                    StoryId,
                    commentId);
                Toast.Show(new ToastNotification(
                    $"comment-like-failed-{commentId}-{DateTime.UtcNow.Ticks}",
                    L["StoryDetail_CommentLike_Toast_FailedTitle"],
                    L["StoryDetail_CommentLike_Toast_FailedBody"],
                    null,
                    "error"));
            }
            return;
        }

        var index = _comments.FindIndex(c => c.Id == commentId);
        if (index >= 0)
        {
            // The server's like state and count are applied to a copy through a record
            // with-expression, keeping every other field.
            var updated = _comments[index] with { IsLikedByMe = result.IsLiked, Likes = result.Likes };
            var updatedList = new List<CommentDto>(_comments);
            updatedList[index] = updated;
            _comments = updatedList;
            StateHasChanged();
        }
    }

    private async Task HandleDeleteComment(int commentId)
    {
        var wasLoggedInAtStart = AuthState.IsLoggedIn;
        Logger.LogInformation(
            "Comment delete clicked storyId={StoryId} commentId={CommentId} signedIn={SignedIn} isStaff={IsStaff}",
            StoryId,
            commentId,
            wasLoggedInAtStart,
            _currentUserIsStaff);

        // The result separates failure, hard delete and the tombstone case; only Failed is
        // reported, and only to signed-in users.
        var result = await ApiClient.DeleteCommentAsync(StoryId, commentId);
        if (result == CommentDeleteResult.Failed)
        {
            if (wasLoggedInAtStart)
            {
                Logger.LogError(
                    "Comment delete failed for signed-in user storyId={StoryId} commentId={CommentId} isStaff={IsStaff} — see preceding GarreLorApiClient log for HTTP status. UI did not update.",
                    StoryId,
                    commentId,
                    _currentUserIsStaff);
                Toast.Show(new ToastNotification(
                    $"comment-delete-failed-{commentId}-{DateTime.UtcNow.Ticks}",
                    L["StoryDetail_CommentDelete_Toast_FailedTitle"],
                    L["StoryDetail_CommentDelete_Toast_FailedBody"],
                    null,
                    "error"));
            }
            return;
        }

        // Hard delete drops the row; a tombstoned comment stays in place as a deleted placeholder.
        if (result == CommentDeleteResult.HardDeleted)
        {
            _comments = _comments.Where(c => c.Id != commentId).ToList();
        }
        else
        {
            var index = _comments.FindIndex(c => c.Id == commentId);
            if (index >= 0)
            {
                var original = _comments[index];
                // The tombstone keeps the row in place with blank text, marked deleted and no
                // longer marked edited.
                var updated = original with { Text = string.Empty, IsDeleted = true, IsEdited = false };
                var updatedList = new List<CommentDto>(_comments);
                updatedList[index] = updated;
                _comments = updatedList;
            }
        }
        StateHasChanged();
    }

    private void HandleStoryActivity(StoryActivityDto activity)
    {
        // Events for other stories, or arriving before a story is loaded, are ignored.
        if (_story is null || activity.StoryId != _story.Id)
            return;
        // Only new comments and replies trigger a fetch, which runs without being awaited.
        if (activity.EventType is "story.commented" or "comment.replied")
            _ = RefreshCommentsAsync();
    }

    private async Task RefreshCommentsAsync()
    {
        if (_story is null)
            return;
        try
        {
            // Replaces the whole list with the server's copy, dropping local-only changes. The
            // re-render goes through InvokeAsync because the event may arrive outside the render
            // context.
            var comments = await ApiClient.GetCommentsAsync(_story.Id);
            _comments = [.. comments];
            await InvokeAsync(StateHasChanged);
        }
        catch
        {
            // best-effort refresh
        }
    }

    private Task HandleAdminDeletedAsync(DateTime? deletedAt)
    {
        // Clearing _story makes the next render show the not-found screen.
        _adminDeleteDialogVisible = false;
        _story = null;
        StateHasChanged();
        return Task.CompletedTask;
    }

    private Task HandleAdminDeletedImmediateAsync()
    {
        // An immediate delete ends the same way, with the dialog closed and the page on the
        // not-found screen.
        _adminDeleteDialogVisible = false;
        _story = null;
        StateHasChanged();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Refreshes <see cref="_isDownloaded"/> / <see cref="_hasOfflineAudio"/> from the offline stores.
    /// Any failure resets both to <c>false</c>.
    /// </summary>
    private async Task ResolveDownloadStateAsync()
    {
        if (_story is null)
        {
            _isDownloaded = false;
            _hasOfflineAudio = false;
            return;
        }

        try
        {
            // Without an audio store, the flag is false and no store is queried.
            _hasOfflineAudio = OfflineAudio is not null
                && await OfflineAudio.HasAudioAsync(_story.Id);
            // Read the cache's own source flag, not a mere presence probe: only a user download
            // counts as "Downloaded".
            var source = ServiceProvider.GetService<IOfflineStoryCache>() is { } cache
                ? await cache.TryGetSourceAsync(_story.Id)
                : null;
            // A missing cache service gives a null source, which is not Explicit.
            // ShowOfflineDownload is also required, so a host without the download UI never
            // reports Downloaded.
            _isDownloaded = ShowOfflineDownload && source == OfflineCacheSource.Explicit;
        }
        catch
        {
            _isDownloaded = false;
            _hasOfflineAudio = false;
        }
    }

    /// <summary>
    /// The first attempt never allows metered data; consent comes only through the cellular dialog.
    /// </summary>
    private Task StartDownloadAsync() => RunDownloadAsync(allowMetered: false);

    private async Task RunDownloadAsync(bool allowMetered)
    {
        // The optional services are resolved once into locals, because the properties re-resolve
        // on every access; the same instances then serve the whole download.
        var manager = DownloadManager;
        var strings = DownloadStrings;
        // _downloading blocks re-entry. A missing manager or missing strings means no download UI
        // exists to start from.
        if (_story is null || _downloading || manager is null || strings is null)
            return;
        _ = AuthState.IsLoggedIn;

        _downloading = true;
        // Progress starts at zero of the story's ChapterCount, so the button shows a total before
        // the first report arrives.
        _downloadProgress = new GarreLor.App.Shared.Services.Offline.DownloadProgress(0, _story.ChapterCount);
        _downloadCts = new CancellationTokenSource();
        StateHasChanged();

        // Progress<T> posts its callback through the synchronization context captured at
        // construction, when there is one. The handler still re-renders through InvokeAsync.
        var progress = new Progress<GarreLor.App.Shared.Services.Offline.DownloadProgress>(p =>
        {
            _downloadProgress = p;
            _ = InvokeAsync(StateHasChanged);
        });

        GarreLor.App.Shared.Services.Offline.DownloadOutcome outcome;
        try
        {
            outcome = await manager.DownloadAsync(
                _story.Id,
                new GarreLor.App.Shared.Services.Offline.DownloadOptions(allowMetered),
                progress,
                _downloadCts.Token);
        }
        catch (OperationCanceledException)
        {
            // Cancellation from the cancel button or from disposal maps to Cancelled, which the
            // switch below handles without any message.
            outcome = GarreLor.App.Shared.Services.Offline.DownloadOutcome.Cancelled;
        }
        finally
        {
            // The finally block runs before the outcome is handled, so the progress state ends and
            // the token source is released on every path.
            _downloading = false;
            _downloadCts?.Dispose();
            _downloadCts = null;
        }

        switch (outcome)
        {
            case GarreLor.App.Shared.Services.Offline.DownloadOutcome.Completed:
                // Completed marks the story as downloaded without checking the cache again.
                _isDownloaded = true;
                break;
            case GarreLor.App.Shared.Services.Offline.DownloadOutcome.NeedsUnmeteredNetwork:
                // Don't download over a paid connection without explicit consent.
                _showCellularDialog = true;
                break;
            case GarreLor.App.Shared.Services.Offline.DownloadOutcome.OutOfSpace:
                Toast.Show(new ToastNotification(
                    $"download-space-{_story.Id}-{DateTime.UtcNow.Ticks}",
                    strings["Downloads_OutOfSpaceTitle"],
                    strings["Downloads_OutOfSpaceBody"],
                    null,
                    "error"));
                break;
            case GarreLor.App.Shared.Services.Offline.DownloadOutcome.NotPremium:
                // Downloads are a premium feature; send the user to the subscription page.
                Navigation.NavigateTo("/subscription");
                break;
            case GarreLor.App.Shared.Services.Offline.DownloadOutcome.Failed:
                Toast.Show(new ToastNotification(
                    $"download-failed-{_story.Id}-{DateTime.UtcNow.Ticks}",
                    strings["Downloads_FailedTitle"],
                    strings["Downloads_FailedBody"],
                    null,
                    "error"));
                break;
        }

        StateHasChanged();
    }

    /// <summary>
    /// Only requests cancellation; RunDownloadAsync disposes the source once the manager returns or
    /// throws.
    /// </summary>
    private void CancelDownload() => _downloadCts?.Cancel();

    private async Task ConfirmCellularDownloadAsync()
    {
        // The dialog closes first, then the whole download starts again with metered use allowed.
        _showCellularDialog = false;
        await RunDownloadAsync(allowMetered: true);
    }

    private void CancelCellularDialog() => _showCellularDialog = false;

    /// <summary>
    /// DisposeAsync calls this first. It unsubscribes all three handlers, cancels a running
    /// download and leaves the live group. A second call finds the token source and joined id
    /// already null and has nothing left to do.
    /// </summary>
    public void Dispose()
    {
        AuthState.OnAuthChanged -= HandleAuthChanged;
        LiveNotifications.OnStoryActivity -= HandleStoryActivity;
        SocialGate.Changed -= HandleSocialGateChanged;
        // Disposed mid-flight (navigated away during a download): cancel so no further
        // chapters are fetched, then release the CTS.
        _downloadCts?.Cancel();
        _downloadCts?.Dispose();
        _downloadCts = null;
        if (_joinedStoryId is { } joined)
        {
            // Leave is not awaited, because Dispose is synchronous.
            _ = LiveNotifications.LeaveStoryAsync(joined);
            _joinedStoryId = null;
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The heartbeat starts once, after the first render in which a story is loaded. JS
        // failures are ignored so analytics never breaks the page.
        if (_dwellHeartbeatStarted)
            return;

        // Start the dwell heartbeat on the story detail page for engagement analytics.
        if (_story is null)
            return;
        _dwellHeartbeatStarted = true;

        try
        {
            // The returned JS object is kept so DisposeAsync can stop this heartbeat. The
            // heartbeat carries the id of the first story loaded in this component.
            _dwellHeartbeatHandle = await JS.InvokeAsync<IJSObjectReference>(
                "garrelorAnalytics.startDwellHeartbeat",
                new { story_id = _story.Id });
        }
        catch
        {
            // JS runtime may be unavailable during prerender; analytics is non-blocking.
        }
    }

    public async ValueTask DisposeAsync()
    {
        // Synchronous cleanup runs first, then the JS and cover cleanup that has to be awaited.
        Dispose();
        // Stop the dwell heartbeat and release the staged offline cover.
        if (_dwellHeartbeatHandle is not null)
        {
            try
            {
                // Stop is called before the reference is disposed; errors from either call are
                // swallowed.
                await _dwellHeartbeatHandle.InvokeVoidAsync("stop");
                await _dwellHeartbeatHandle.DisposeAsync();
            }
            catch
            {
                // best-effort
            }
            _dwellHeartbeatHandle = null;
        }

        // Releases the cover staged by the last load, the same release that
        // ResolveOfflineCoverAsync performs at the start of a new load.
        if (_offlineCoverStoryId is { } prevStoryId)
        {
            await CoverStore.ReleaseAsync(prevStoryId);
            _offlineCoverStoryId = null;
        }
    }
}
