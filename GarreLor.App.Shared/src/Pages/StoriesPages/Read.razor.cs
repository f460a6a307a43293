using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Layout;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.App.Shared.Services.Ga4;
using GarreLor.App.Shared.Services.Offline;
using GarreLor.Ads.Abstractions;
using GarreLor.Shared.Ads;
using GarreLor.Shared.Configuration;
using GarreLor.Shared.DTOs;
using GarreLor.Shared.DTOs.Reader;
using GarreLor.Shared.Reader;

namespace GarreLor.App.Shared.Pages.StoriesPages;

/// <summary>
/// Reader page. Routes accept a numeric id, a slug, or a slug with a
/// version number.
/// </summary>
[Layout(typeof(ReaderLayout))]
[Route("/stories/{Id:int}/read/{Page:int}")]
[Route("/stories/{Slug}/read/{Page:int}")]
[Route("/stories/{Slug}/v/{VersionNumber:int}/read/{Page:int}")]
public class Read : ComponentBase, IAsyncDisposable
{
    [Parameter] public int Id { get; set; }
    [Parameter] public string? Slug { get; set; }
    [Parameter] public int? VersionNumber { get; set; }
    [SupplyParameterFromQuery(Name = "gift")] public string? Gift { get; set; }
    [Parameter] public int Page { get; set; } = 1;
    [CascadingParameter] private ReaderLayout? Layout { get; set; }
    [Inject] private IConversionTracker ConversionTracker { get; set; } = default!;
    [Inject] private IGa4EventTracker Ga4 { get; set; } = default!;
    [Inject] private IStringLocalizer<StoriesResource> L { get; set; } = default!;
    [Inject] private IFeatureFlags Flags { get; set; } = default!;
    [Inject] private IGarreLorApiClient ApiClient { get; set; } = default!;
    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private ILogger<Read> Logger { get; set; } = default!;
    [Inject] private ICultureService CultureService { get; set; } = default!;
    [Inject] private IShareUrlService ShareUrls { get; set; } = default!;
    [Inject] private IPushPromptCoordinator PushPrompt { get; set; } = default!;
    [Inject] private IReviewPromptCoordinator ReviewPrompt { get; set; } = default!;
    [Inject] private IReadingProgressService ReadingProgress { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;
    [Inject] private OfflineStoryLoader StoryLoader { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;

    // Scoped-CSS attribute shared with the page's isolated stylesheet.
    private const string CssScope = "b-20ikwbeiag";

    private StoryDetailDto? _story;
    private ReaderOrnamentation? _ornamentation;
    private StoryReader? _storyReaderRef;
    private IReadOnlyList<ReaderChapter> _chapters = Array.Empty<ReaderChapter>();
    private bool _isLoading = true;
    private bool _isOffline;

    // Story id of the last load; a different id resets the per-session guards.
    private int? _previouslyLoadedStoryId;
    // Slug/id + version + gift of the last load; an unchanged key reuses the loaded story.
    private string? _loadedStoryKey;

    // Set by StoryReader once pagination completes; used to detect
    // the last page and emit a single ReportProgress(isCompleted=true)
    // at that moment so the Library card hits 100%.
    private int _totalPages;
    private bool _finishedReadingSignalled; // one-shot per reader session

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<OpenGraphTags>(0);
        builder.AddComponentParameter(1, "Stylesheets", PageStylesheetSets.Reader);
        builder.AddComponentParameter(2, "RobotsDirective", _story is not null
            ? AdEligibility.ComposeStoryRobotsDirective(false,
                _story.ImportSource,
                _story.IsPublicDomainReproduction,
                Flags.ImportedStoriesIndexable,
                _story.IsThinContent)
            : null);
        builder.AddComponentParameter(3, "Title", _story?.Title ?? L["StoryDetail_MetaTitleFallback"].Value);
        builder.AddComponentParameter(4, "Description", MetaDescription);
        builder.AddComponentParameter(5, "ImageUrl", _story?.OgImageUrl ?? _story?.CoverUrl);
        builder.AddComponentParameter(6, "PageUrl", StoryPageUrl);
        builder.AddComponentParameter(7, "Type", "article");
        builder.AddComponentParameter(8, "Locale", OgLocale);
        builder.AddComponentParameter(9, "ArticleAuthor", _story?.AuthorName);
        builder.AddComponentParameter(10, "ArticlePublishedTime", _story?.PublishedDate);
        builder.AddComponentParameter(11, "ArticleSection", _story?.Category);
        builder.AddAttribute(12, "ChildContent", (RenderFragment)(head =>
        {
            if (_story is null) return;

            head.OpenElement(13, "meta");
            head.AddAttribute(14, "name", "age-de-meta-label");
            head.AddAttribute(15, "content", AgeDeMetaLabel.De(_story.MinAge));
            head.AddAttribute(16, CssScope);
            head.CloseElement();

            head.OpenElement(18, "meta");
            head.AddAttribute(19, "name", "rating");
            head.AddAttribute(20, "content", AgeDeMetaLabel.Generic(_story.MinAge));
            head.AddAttribute(21, CssScope);
            head.CloseElement();

            // The extra RATING meta tag is emitted only for stories that AgeDeMetaLabel classes as
            // adult.
            if (AgeDeMetaLabel.IsAdult(_story.MinAge))
            {
                head.OpenElement(22, "meta");
                head.AddAttribute(23, "name", "RATING");
                head.AddAttribute(24, "content", "RTA-5042-1996-1400-1577-RTA");
                head.AddAttribute(25, CssScope);
                head.CloseElement();
            }
        }));
        builder.CloseComponent();

        builder.OpenElement(27, "div");
        builder.AddAttribute(28, "class", "story-read-page");
        builder.AddAttribute(29, CssScope);

        if (_isLoading)
        {
            builder.AddMarkupContent(30,
                "<div class=\"story-read-page__loading\" role=\"status\" aria-label=\"Loading\" b-20ikwbeiag>" +
                "<div class=\"os-spinner\" b-20ikwbeiag></div></div>");
        }
        else if (_story is null && _isOffline)
        {
            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "story-read-page__offline");
            builder.AddAttribute(33, "role", "alert");
            builder.AddAttribute(34, "data-testid", "story-read-offline");
            builder.AddAttribute(35, CssScope);

            builder.OpenElement(36, "p");
            builder.AddAttribute(37, CssScope);
            builder.AddContent(38, L["StoryRead_OfflineTitle"].Value);
            builder.CloseElement();

            builder.OpenElement(40, "p");
            builder.AddAttribute(41, "class", "story-read-page__offline-body");
            builder.AddAttribute(42, CssScope);
            builder.AddContent(43, L["StoryRead_OfflineBody"].Value);
            builder.CloseElement();

            builder.OpenElement(45, "button");
            builder.AddAttribute(46, "class", "os-btn os-btn-outline");
            builder.AddAttribute(47, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigation.NavigateTo("/home")));
            builder.AddAttribute(48, CssScope);
            builder.AddContent(49, L["StoryRead_BackToHome"].Value);
            builder.CloseElement();

            builder.CloseElement();
        }
        else if (_story is null)
        {
            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "story-read-page__not-found");
            builder.AddAttribute(52, "role", "alert");
            builder.AddAttribute(53, "data-testid", "story-read-not-found");
            builder.AddAttribute(54, CssScope);

            builder.OpenElement(55, "p");
            builder.AddAttribute(56, CssScope);
            builder.AddContent(57, L["StoryRead_NotFound"].Value);
            builder.CloseElement();

            builder.OpenElement(59, "button");
            builder.AddAttribute(60, "class", "os-btn os-btn-outline");
            builder.AddAttribute(61, "onclick",
                EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigation.NavigateTo("/home")));
            builder.AddAttribute(62, CssScope);
            builder.AddContent(63, L["StoryRead_BackToHome"].Value);
            builder.CloseElement();

            builder.CloseElement();
        }
        else
        {
            if (Flags.AuthorTerminationNoticeEnabled && _story?.ScheduledUnavailableAt is DateTime availableUntil)
            {
                builder.OpenElement(64, "div");
                builder.AddAttribute(65, "class", "story-termination-banner");
                builder.AddAttribute(66, "role", "status");
                builder.AddAttribute(67, CssScope);
                builder.AddContent(68, L["Story_AvailableUntilBanner",
                    availableUntil.ToString("d", CultureInfo.CurrentUICulture)].Value);
                builder.CloseElement();
            }

            if (_story?.IsAiGenerated == true)
            {
                builder.OpenElement(69, "div");
                builder.AddAttribute(70, "class", "story-read-page__ai-notice");
                builder.AddAttribute(71, "role", "note");
                builder.AddAttribute(72, "data-testid", "story-read-ai-notice");
                builder.AddAttribute(73, CssScope);
                builder.AddMarkupContent(74, "🤖 ");
                builder.AddContent(75, L["StoryRead_AiGeneratedNotice"].Value);
                builder.CloseElement();
            }

            builder.OpenComponent<StoryReader>(76);
            builder.AddComponentParameter(77, "Chapters", _chapters);
            builder.AddComponentParameter(78, "CurrentPage", Page);
            builder.AddComponentParameter(79, "OnPageChanged",
                EventCallback.Factory.Create<int>(this, HandlePageChanged));
            builder.AddComponentParameter(80, "OnTotalPagesChanged",
                EventCallback.Factory.Create<int>(this, HandleTotalPagesChanged));
            builder.AddComponentParameter(81, "OnPageWordCountsChanged",
                EventCallback.Factory.Create<IReadOnlyList<int>>(this, HandlePageWordCountsChanged));
            builder.AddComponentParameter(82, "OnPageChapterIdsChanged",
                EventCallback.Factory.Create<IReadOnlyList<int?>>(this, HandlePageChapterIdsChanged));
            builder.AddComponentParameter(83, "OnCurrentChapterChanged",
                EventCallback.Factory.Create<int?>(this, HandleCurrentChapterChanged));
            builder.AddComponentParameter(84, "OnActivePageContextChanged",
                EventCallback.Factory.Create<ReaderPageContext>(this, HandleActivePageContextChanged));
            builder.AddComponentParameter(85, "OnTextSelected",
                EventCallback.Factory.Create<SelectedTextInfo>(this, HandleTextSelected));
            // AdsEnabled and the rails below share ShouldServeAds, so inline ads and rails are
            // always turned on or off together.
            builder.AddComponentParameter(86, "AdsEnabled", ShouldServeAds);
            builder.AddComponentParameter(87, "StoryId", _story?.Id ?? 0);
            builder.AddComponentParameter(88, "Ornamentation", _ornamentation);
            builder.AddComponentReferenceCapture(89, value => _storyReaderRef = (StoryReader)value);
            builder.CloseComponent();

            if (ShouldServeAds)
            {
                builder.OpenElement(90, "aside");
                builder.AddAttribute(91, "class", "story-read-page__rail story-read-page__rail--left");
                builder.AddAttribute(92, "aria-hidden", "false");
                builder.AddAttribute(93, CssScope);
                builder.OpenComponent<AdBanner>(94);
                builder.AddComponentParameter(95, "Placement", AdPlacement.ReaderSidebarLeft);
                builder.AddComponentParameter(96, "Width", 160);
                builder.AddComponentParameter(97, "Height", 600);
                builder.AddComponentParameter(98, "StoryId", _story?.Id ?? 0);
                builder.CloseComponent();
                builder.CloseElement();

                builder.OpenElement(100, "aside");
                builder.AddAttribute(101, "class", "story-read-page__rail story-read-page__rail--right");
                builder.AddAttribute(102, "aria-hidden", "false");
                builder.AddAttribute(103, CssScope);
                builder.OpenComponent<AdBanner>(104);
                builder.AddComponentParameter(105, "Placement", AdPlacement.ReaderSidebarRight);
                builder.AddComponentParameter(106, "Width", 160);
                builder.AddComponentParameter(107, "Height", 600);
                builder.AddComponentParameter(108, "StoryId", _story?.Id ?? 0);
                builder.CloseComponent();
                builder.CloseElement();
            }
        }

        builder.CloseElement();
    }

    // Ads stay on until a story is loaded; after that the story's own eligibility decides.
    private bool ShouldServeAds =>
        _story is null
        || AdEligibility.ShouldServeStoryAds(
            _story.AdsEnabled,
            _story.ImportSource,
            _story.IsPublicDomainReproduction,
            Flags.ImportedStoriesMonetized);

    /// <summary>
    /// Parts are joined with the unit-separator character so that values cannot run together into a
    /// false match.
    /// </summary>
    private string StoryLoadKey => string.Join('\u001f',
        !string.IsNullOrWhiteSpace(Slug) ? Slug : Id.ToString(CultureInfo.InvariantCulture),
        VersionNumber?.ToString(CultureInfo.InvariantCulture) ?? string.Empty,
        Gift ?? string.Empty);

    private string OgLocale
    {
        get
        {
            var locale = CultureService.CurrentCulture.Replace('-', '_');
            // An empty culture name falls back to en_US, since the Open Graph locale tag needs a
            // value.
            return string.IsNullOrEmpty(locale) ? "en_US" : locale;
        }
    }

    private string MetaDescription
    {
        get
        {
            if (_story is null)
                return L["StoryDetail_MetaDescriptionGenericFallback"].Value;

            if (string.IsNullOrWhiteSpace(_story.Description))
                return L["StoryDetail_MetaDescriptionFallback", _story.Title, _story.AuthorName, _story.Category].Value;

            var description = _story.Description.Trim();
            // Descriptions of 160 chars or fewer are returned trimmed but otherwise whole, without
            // an ellipsis.
            if (description.Length <= 160) return description;

            // Worked example: a 200-char description is cut to its first 160 chars, and the cut
            // moves back to the last space when that space sits past index 80. If the last space
            // is at 70, the hard cut at 160 stays. Trailing punctuation is then trimmed and an
            // ellipsis appended.
            var cut = description.Substring(0, 160);
            var lastSpace = cut.LastIndexOf(' ');
            return (lastSpace > 80 ? cut.Substring(0, lastSpace) : cut).TrimEnd(',', '.', ';', ':') + "…";
        }
    }

    private string StoryPath
    {
        get
        {
            if (_story is not null) return "/stories/" + _story.Slug;
            return string.IsNullOrWhiteSpace(Slug) ? $"/stories/{Id}" : "/stories/" + Slug;
        }
    }

    private string StoryPageUrl =>
        _story is null ? ShareUrls.BuildAbsoluteUrl(StoryPath) : ShareUrls.BuildStoryUrl(_story.Slug);

    protected override async Task OnParametersSetAsync()
    {
        _ = AuthState.IsLoggedIn;

        // Same story, version and gift as the last load: keep the loaded state.
        if (_story is not null && _loadedStoryKey == StoryLoadKey) return;

        // The loading flag is cleared in the finally block even when the load throws or navigates
        // away, so the spinner never sticks.
        _isLoading = true;
        _isOffline = false;
        try
        {
            var result = await StoryLoader.LoadAsync(
                string.IsNullOrWhiteSpace(Slug) ? Id : (int?)null,
                Slug,
                VersionNumber);
            _story = result.Story;
            _isOffline = result.WasOffline;

            // A null story that was not caused by being offline is either age-gated or missing. An
            // offline miss instead falls through to the offline message.
            if (_story is null && !_isOffline)
            {
                // An age-gated story is hidden from the reader; send the visitor
                // to the story page, which shows the gate.
                var ageGate = await ApiClient.GetStoryAgeGateAsync(
                    string.IsNullOrWhiteSpace(Slug) ? Id : (int?)null,
                    Slug);
                if (ageGate is not null)
                {
                    // replace: true keeps the blocked reader URL out of history, so Back does not
                    // return to a redirect loop.
                    Navigation.NavigateTo(StoryPath, forceLoad: false, replace: true);
                    return;
                }

                Navigation.NotFound();
                return;
            }

            if (_story is not null)
            {
                // Per-story guards and caches reset only when the story id changes. A version or
                // gift change on the same story keeps the analytics state and the paragraph
                // mappers.
                if (_previouslyLoadedStoryId != _story.Id)
                {
                    _totalPages = 0;
                    _previouslyLoadedStoryId = _story.Id;
                    _finishedReadingSignalled = false;
                    _paragraphMappers.Clear();
                    _previouslyReportedPage = null;
                    _ga4ViewedStoryId = null;
                }

                // Chapters must be built before the layout sync and before the customization load,
                // since both read the freshly loaded story.
                BuildChapters();
                // The key is stored only after a successful load with a story, so a not-found or
                // offline result retries on the next parameter set.
                _loadedStoryKey = StoryLoadKey;
                SyncLayout();
                await LoadCustomizationAsync();
            }
        }
        finally
        {
            _isLoading = false;
        }
    }

    // Quote → inline panel forwarding. The quote button fires
    // OnTextSelected; Read pipes the request into the layout's
    // inline CommentsPanel via OpenComments + SetPendingQuoteOnPanel,
    // resolving the click's page-local offset to a chapter-absolute
    // range via the cached ParagraphPageMapper.
    private void HandleTextSelected(SelectedTextInfo info)
    {
        if (Layout is null) return;
        var ctx = Layout.PageContext;
        // A page context without a chapter id, such as the synthetic description-only chapter,
        // cannot anchor a quote, so nothing opens.
        if (ctx?.ChapterId is not int chapterId) return;

        // Open first so the panel re-creates with a fresh isOpen=true.
        // SetPendingQuoteOnPanel then applies the chip to the existing
        // panel instance.
        Layout.OpenComments();

        var mapper = GetParagraphMapper(chapterId);
        // Without annotations there are no paragraph hashes to anchor a quote, so the comments
        // panel opens with no pending chip.
        if (mapper is null || !mapper.HasAnnotations) return;

        // Convert the page-local selection to a chapter-absolute offset
        // and snap to the paragraph the click landed in. Selections that
        // span a paragraph boundary are clamped to the paragraph's end.
        var chapterStart = ctx.PageStartOffset + info.PageStart;
        // A chapter offset that falls outside any annotated paragraph drops the quote; the panel
        // stays open, since OpenComments has already run.
        if (!mapper.TryMapChapterOffset(chapterStart, out var paragraphHash, out var paragraphStart)) return;

        var range = mapper.RangeFor(paragraphHash);
        if (range is null) return;

        // The page-local selection length is added to the chapter-absolute start, capped at the
        // paragraph's end, and then made paragraph-relative by subtracting range.Start. For
        // example, chapterStart 1200 with a 40-char selection in a paragraph spanning 1000–1220
        // gives min(1240, 1220) - 1000 = 220.
        var paragraphEndUnclamped = Math.Min(
            chapterStart + (info.PageEnd - info.PageStart),
            range.End) - range.Start;
        var (paragraphEnd, serverText) = ClampQuoteToServerMax(
            paragraphStart, paragraphEndUnclamped, info.Text);

        Layout.SetPendingQuoteOnPanel(new PendingQuote(
            ParagraphId: paragraphHash,
            Start: paragraphStart,
            End: paragraphEnd,
            QuoteText: serverText));
    }

    // Mirrors the server's quote length cap; clamping here keeps the chip
    // and the POST body in sync.
    internal const int MaxQuoteLength = 300;

    // Clamp the highlight end by BOTH the paragraph end AND the 300-char quote limit,
    // keeping End-Start == ServerText.Length invariant for the POST body.
    internal static (int Clamped, string ServerText) ClampQuoteToServerMax(
        int paragraphStart,
        int paragraphEndUnclamped,
        string selectedText)
    {
        // Worked example: paragraphStart 50 with an unclamped end of 500 gives paragraphEnd 350
        // (50 + 300), so serverLength is 300 and the selected text is cut to its first 300 chars.
        var paragraphEnd = Math.Min(paragraphEndUnclamped, paragraphStart + MaxQuoteLength);
        // An end before the start yields length 0 rather than a negative Substring length, so
        // ServerText becomes empty.
        var serverLength = Math.Max(0, paragraphEnd - paragraphStart);
        // A selection shorter than serverLength is kept whole, so ServerText can then be shorter
        // than End-Start.
        var serverText = serverLength < selectedText.Length
            ? selectedText.Substring(0, serverLength)
            : selectedText;
        return (paragraphEnd, serverText);
    }

    // Last reported page — emit page_read_complete only when the value
    // actually changes. null means "first report" (no leftPage to ship).
    private int? _previouslyReportedPage;
    // Per-page-index word count from StoryReader. Index 0 = first page.
    // Empty until the first OnPageWordCountsChanged fires.
    private IReadOnlyList<int> _pageWordCounts = Array.Empty<int>();
    private IReadOnlyList<int?> _pageChapterIds = Array.Empty<int?>();
    // UTC timestamp the user entered the current Page, captured at the
    // first report and on every page navigation. Consumed in
    // EmitPageReadAnalyticsAsync as the leftPage's dwell_ms. Initialised
    // to construction time so a reader who skips the OnPage flow
    // still ships a non-zero dwell.
    private DateTime _pageEnteredAtUtc = DateTime.UtcNow;

    // Paragraph mapper cache: built lazily per chapter from _story.Chapters
    // and cleared when a different story loads.
    private readonly Dictionary<int, ParagraphPageMapper> _paragraphMappers = new();

    private ParagraphPageMapper? GetParagraphMapper(int chapterId)
    {
        // Mappers are cached per chapter id and built on first use. The cache is cleared only when
        // a different story id loads.
        if (_paragraphMappers.TryGetValue(chapterId, out var cached)) return cached;
        var chapter = _story?.Chapters.FirstOrDefault(c => c.Id == chapterId);
        if (chapter is null) return null;
        var mapper = ParagraphPageMapper.Build(chapter.Content);
        _paragraphMappers[chapterId] = mapper;
        return mapper;
    }

    private void HandlePageWordCountsChanged(IReadOnlyList<int> counts)
    {
        _pageWordCounts = counts;
    }

    private void HandlePageChapterIdsChanged(IReadOnlyList<int?> ids)
    {
        _pageChapterIds = ids;
    }

    private async Task EmitPageReadAnalyticsAsync(int newPage, bool isCompleted)
    {
        if (_story is null) return;

        // First emit of a session: no leftPage balance to ship, but seed
        // the page-entered timestamp so the next call computes a real
        // dwell. Without seeding, the first page's dwell would be over-
        // reported by the full session age.
        if (_previouslyReportedPage is null)
        {
            _previouslyReportedPage = newPage;
            _pageEnteredAtUtc       = DateTime.UtcNow;
            return;
        }

        // Skip non-completion calls that didn't move pages so repeated
        // OnPage reports don't spam page_read_complete.
        if (_previouslyReportedPage == newPage && !isCompleted) return;

        var leftPage = _previouslyReportedPage.Value;
        // dwell_ms = now - entry-into-current-page. Cap at int.MaxValue
        // defensively; a reader who left a tab open overnight could push
        // the raw delta over the int range.
        var dwellMs = (int)Math.Min(int.MaxValue,
            Math.Max(0, (DateTime.UtcNow - _pageEnteredAtUtc).TotalMilliseconds));
        // Pages are 1-based while the word-count list is 0-based. A page outside the list, or any
        // page before the counts arrive, ships a null word count.
        var wordCount = (leftPage >= 1 && leftPage <= _pageWordCounts.Count)
            ? _pageWordCounts[leftPage - 1]
            : (int?)null;
        var chapterId = (leftPage >= 1 && leftPage <= _pageChapterIds.Count)
            ? _pageChapterIds[leftPage - 1]
            : (int?)null;
        // chapterId flows through so dwell analytics can be scoped per chapter.
        try
        {
            await JS.InvokeVoidAsync(
                "garrelorAnalytics.recordEvent",
                "page_read_complete",
                new
                {
                    storyId = _story.Id,
                    chapterId,
                    page = leftPage,
                    dwellMs,
                    wordCount
                });
            // Reader-completion terminal event. Story-level (no pageNumber)
            // since completion is per-story not per-page; the last
            // page_read_complete above already conveys the final position.
            if (isCompleted)
            {
                await JS.InvokeVoidAsync(
                    "garrelorAnalytics.recordEvent",
                    "story_finished",
                    new { storyId = _story.Id, dwellMs });
                Logger.LogInformation(
                    "Analytics story_finished emitted storyId={StoryId} page={Page}",
                    _story.Id, leftPage);
            }
        }
        catch (Exception ex)
        {
            // Analytics is best-effort observability — never crash the page.
            Logger.LogDebug(ex, "page_read_complete JS interop failed; skipping.");
        }

        // Fire GA4 story_complete alongside the local analytics emit.
        if (isCompleted)
        {
            // This call sits outside the try block, so a failure from Ga4 propagates and the page
            // and timestamp updates below are skipped.
            await Ga4.TrackStoryCompleteAsync(_story.Id, _story.Category, _story.Language, dedupeKey: null);
        }

        // The next dwell is measured from this moment, for the page just entered.
        _previouslyReportedPage = newPage;
        _pageEnteredAtUtc       = DateTime.UtcNow;
    }

    // _ga4StartedStoryId suppresses repeat story_start emits when
    // OnTotalPagesChanged fires multiple times for the same story.
    private int? _ga4StartedStoryId;

    // Emit story_start once per story, after the first paginated
    // page is ready (OnTotalPagesChanged).
    private async Task EmitGa4StoryStartAsync()
    {
        // The _story! dereference assumes a loaded story. Both callers check _story first.
        if (_story is not null && _ga4StartedStoryId == _story.Id) return;
        _ga4StartedStoryId = _story!.Id;
        await Ga4.TrackStoryStartAsync(
            _story.Id,
            _story.Category,
            _story.Language,
            dedupeKey: null);
    }

    // Engaged-view arming. The reader only counts as an engaged view once
    // the client-side script reports it. _engagedViewArmedStoryId records that
    // JS tracking was armed for the loaded story; _ga4ViewedStoryId records
    // that GA4 story_view has actually been emitted for the session.
    private int? _engagedViewArmedStoryId;
    private int? _ga4ViewedStoryId;
    private DotNetObjectReference<Read>? _engagedViewRef;

    // Arm the client-side engaged-view observer once the loaded story's
    // DOM is present. _engagedViewArmedStoryId gates this to once per
    // loaded story.
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // This runs after every render. The per-story guard keeps arm to one call per loaded
        // story, and a new story id arms again with the same reference.
        if (_story is null || _engagedViewArmedStoryId == _story.Id) return;
        _engagedViewArmedStoryId = _story.Id;

        // One DotNetObjectReference is reused across stories and released in DisposeAsync.
        _engagedViewRef ??= DotNetObjectReference.Create(this);
        try
        {
            await JS.InvokeVoidAsync(
                "garreLorEngagedView.arm",
                _engagedViewRef,
                _story.Id);
        }
        catch (JSException ex)
        {
            // The arm call failed at runtime; the engaged-view signal is lost
            // this session.
            Logger.LogDebug(ex,
                "garreLorEngagedView.arm unavailable for story {StoryId}; story_view will not be reported.",
                _story.Id);
        }
        catch (InvalidOperationException)
        {
            // JS interop is unavailable outside a live browser session (e.g.
            // prerender or teardown). Nothing to arm.
        }
        catch (JSDisconnectedException)
        {
            // The Blazor circuit dropped before the arm call resolved.
        }
        catch (OperationCanceledException)
        {
            // The circuit went away mid-call; same fallback as above.
        }
    }

    // JS calls this once when the reader has actually engaged with the story.
    // _ga4ViewedStoryId keeps the emit once-per-session even if the JS observer
    // somehow reports twice.
    [JSInvokable]
    public Task OnEngagedViewFromJs(int storyId)
    {
        return JsCallbackGuard.RunAsync(Logger, nameof(OnEngagedViewFromJs), async () =>
        {
            // Callbacks for a story other than the one now loaded are ignored, so a late report
            // from the previous story emits nothing.
            if (_story is null || _story.Id != storyId) return;
            await EmitGa4StoryViewAsync();
        });
    }

    // Emit story_view once after the engaged-view signal arrives.
    // _ga4ViewedStoryId guards against repeat emits if the JS callback fires
    // more than once for the same story session.
    private async Task EmitGa4StoryViewAsync()
    {
        // The guard is reset only when a different story id loads, so at most one story_view is
        // sent per story per page session.
        if (_story is not null && _ga4ViewedStoryId == _story.Id) return;
        _ga4ViewedStoryId = _story!.Id;
        await Ga4.TrackStoryViewAsync(
            _story.Id,
            _story.Category,
            _story.Language,
            dedupeKey: null);
    }

    public async ValueTask DisposeAsync()
    {
        // Disarm is sent only if arm was attempted at least once. All failures are swallowed
        // because teardown may run after the circuit is gone.
        if (_engagedViewArmedStoryId is not null)
        {
            try { await JS.InvokeVoidAsync("garreLorEngagedView.disarm"); }
            catch { /* the circuit may already be gone */ }
        }
        _engagedViewRef?.Dispose();
    }

    // ViewContent via ConversionTracker: fires once per story when the reader's
    // pagination is ready (OnTotalPagesChanged).
    private int? _metaViewContentStoryId;
    private async Task EmitMetaViewContentAsync()
    {
        if (_story is not null && _metaViewContentStoryId == _story.Id) return;
        _metaViewContentStoryId = _story!.Id;
        await ConversionTracker.TrackContentAsync(
            "ViewContent",
            ConversionContent.ForStory(_story.Id));
    }

    /// <summary>
    /// Loads the reader decoration for the current story. A present <c>?gift=</c> always wins:
    /// customization is switched off and the gift's placements are used when the gift belongs
    /// to this story. Without a gift, a logged-in reader with the feature enabled gets the
    /// story's saved customization.
    /// </summary>
    private async Task LoadCustomizationAsync()
    {
        if (_story is null) return;
        try
        {
            // Any non-blank gift takes the gift path. A gift for another story, or one the API
            // does not return, yields no decoration, with no fallback to saved customization.
            if (!string.IsNullOrWhiteSpace(Gift))
            {
                // A gift link forces CanCustomize false, even for a logged-in reader.
                if (Layout is not null) Layout.CanCustomize = false;

                _ = AuthState.IsLoggedIn;
                var gifted = await ApiClient.GetReaderGiftAsync(Gift);
                _ornamentation = gifted is not null && gifted.StoryId == _story.Id
                    ? ResolveOrnamentation(gifted.Placements)
                    : null;
                return;
            }

            _ = AuthState.IsLoggedIn;
            var customizationEnabled = AuthState.IsLoggedIn && Flags.ReaderCustomizationEnabled;

            // Let the layout know whether the reader panel should render at all
            // (anonymous/feature-off → panel hidden).
            if (Layout is not null) Layout.CanCustomize = customizationEnabled;

            if (!customizationEnabled)
            {
                _ornamentation = null;
                return;
            }

            var customization = await ApiClient.GetStoryCustomizationAsync(_story.Id);
            // A customization with no placements resolves to no decoration rather than an empty
            // ornamentation.
            _ornamentation = customization is not null && customization.Placements is { Count: > 0 } placements
                ? ResolveOrnamentation(placements)
                : null;
        }
        finally
        {
            // The layout is notified even when the API call throws, so CanCustomize changes still
            // render.
            Layout?.NotifyStateChanged();
        }
    }

    // Inline-panel save callback. Recomputes _ornamentation from the
    // saved placements without a full page reload.
    private Task HandlePlacementsChangedFromPanel(
        System.Collections.Generic.IReadOnlyList<GarreLor.Shared.DTOs.Reader.OrnamentPlacementDto> placements)
    {
        _ornamentation = ResolveOrnamentation(placements);
        StateHasChanged();
        return Task.CompletedTask;
    }

    internal ReaderOrnamentation? ResolveOrnamentation(
        System.Collections.Generic.IReadOnlyList<GarreLor.Shared.DTOs.Reader.OrnamentPlacementDto> placements)
    {
        string? border = null, foreground = null, background = null, dedication = null, dedicationText = null, skin = null;
        string? dedicationFontId = null, dedicationSizeId = null, dedicationColorId = null, dedicationModeId = null;

        foreach (var p in placements)
        {
            // Unknown slot names are logged and skipped, so one bad row does not drop the rest.
            if (!Enum.TryParse<GarreLor.Shared.Reader.OrnamentSlot>(p.Slot, out var slot))
            {
                Logger.LogWarning(
                    "ResolveOrnamentation dropped a placement with unknown slot {Slot} (ornament {OrnamentId}).",
                    p.Slot, p.OrnamentId);
                continue;
            }

            // The theme axis stores a reader-skin id, not an ornament, so it gets
            // its own skin-catalogue check before the generic slot check.
            if (slot == GarreLor.Shared.Reader.OrnamentSlot.Skin)
            {
                if (GarreLor.Shared.Reader.ReaderSkinCatalogue.IsValid(p.OrnamentId))
                    skin = p.OrnamentId;
                else
                    Logger.LogWarning(
                        "ResolveOrnamentation dropped unknown skin id {OrnamentId} (slot {Slot}).",
                        p.OrnamentId, p.Slot);
                continue;
            }

            // Defensive re-validation: a stored or stale placement can carry an id that is
            // no longer in the catalogue for its slot. Drop the placement — the frame falls
            // back to its plain default — instead of letting an unknown id reach rendering.
            if (!GarreLor.Shared.Reader.ReaderOrnamentCatalogue.IsValidForSlot(p.OrnamentId, slot))
            {
                Logger.LogWarning(
                    "ResolveOrnamentation dropped ornament id {OrnamentId} — unknown or not valid for slot {Slot}.",
                    p.OrnamentId, p.Slot);
                continue;
            }

            // When several rows share a slot, the last valid one wins.
            switch (slot)
            {
                case GarreLor.Shared.Reader.OrnamentSlot.Frame:       border = p.OrnamentId; break;
                case GarreLor.Shared.Reader.OrnamentSlot.Header:   foreground = p.OrnamentId; break;
                case GarreLor.Shared.Reader.OrnamentSlot.Corners:   background = p.OrnamentId; break;
                case GarreLor.Shared.Reader.OrnamentSlot.Dedication:
                    dedication = p.OrnamentId;
                    // The dedication copy and its style ride on the same placement row.
                    dedicationText = p.Text;
                    dedicationFontId = ValidStyleIdOrNull(
                        p.FontId, GarreLor.Shared.Reader.DedicationStyleCatalogue.IsValidFont, "font");
                    dedicationSizeId = ValidStyleIdOrNull(
                        p.SizeId, GarreLor.Shared.Reader.DedicationStyleCatalogue.IsValidSize, "size");
                    dedicationColorId = ValidStyleIdOrNull(
                        p.ColorId, GarreLor.Shared.Reader.DedicationStyleCatalogue.IsValidColor, "color");
                    dedicationModeId = ValidStyleIdOrNull(
                        p.ModeId, GarreLor.Shared.Reader.DedicationStyleCatalogue.IsValidMode, "mode");
                    break;
            }
        }

        // Nothing resolved means "no decoration".
        if (border is null && foreground is null && background is null
            && dedication is null && dedicationText is null && skin is null)
        {
            return null;
        }

        return new ReaderOrnamentation(
            border, foreground, background, dedication, dedicationText,
            skin,
            GarreLor.App.Shared.Components.DedicationStyleCss.FontFamily(dedicationFontId),
            GarreLor.App.Shared.Components.DedicationStyleCss.SizeRem(dedicationSizeId),
            GarreLor.App.Shared.Components.DedicationStyleCss.ColorVar(dedicationColorId),
            GarreLor.App.Shared.Components.DedicationStyleCss.Mode(dedicationModeId));
    }

    /// <summary>
    /// Defensive re-validation: dedication font/size/color/mode ids come from storage and are
    /// only trusted after a catalogue membership check — an unknown id logs and reverts to the
    /// bare default (an absent id) rather than stamping an arbitrary name onto the reader's
    /// class list.
    /// </summary>
    private string? ValidStyleIdOrNull(string? id, Func<string?, bool> isValid, string option)
    {
        if (isValid(id)) return id;
        Logger.LogWarning(
            "ResolveOrnamentation dropped unknown dedication {Option} id {StyleId}; using the default.",
            option, id);
        return null;
    }

    // Convert the loaded Chapter set into the ReaderChapter array that
    // StoryReader consumes. A story with no chapters still needs one
    // ReaderChapter so the reader has something to paginate; it falls
    // back to the story's Description.
    private void BuildChapters()
    {
        if (_story is null) return;
        var src = _story.Chapters;
        // A chapterless story becomes a single untitled chapter with a null id made from the
        // description. Quotes then cannot attach, because the page context has no chapter id.
        if (src.Count == 0)
        {
            // Short-story path: wrap the description into a single
            // synthetic chapter so StoryReader has something to paginate.
            _chapters = new[] { new ReaderChapter(ChapterId: null, Title: null, Content: _story.Description) };
            return;
        }

        // Chapters are ordered by OrderIndex here; the layout receives the unsorted
        // _story.Chapters.
        _chapters = src
            .OrderBy(c => c.OrderIndex)
            .Select(c => new ReaderChapter(c.Id, c.Title, c.Content))
            .ToArray();
    }

    // Push the loaded story into the reader layout. _backHref drives the
    // reader's header back-navigation and is built from StoryPath.
    private void SyncLayout()
    {
        if (Layout is null || _story is null) return;
        Layout.Title = _story.Title;
        Layout._backHref = StoryPath;
        Layout.Chapters = _story.Chapters;
        Layout.StoryAuthorId = _story.AuthorId;
        Layout.IsSerialized = _story.IsSerialized;
        Layout.NavigateToInstalmentHandler = HandleNavigateToInstalmentPage;
        Layout.QuoteFocusHandler = HandleQuoteFocusFromLayout;
        Layout.QuoteBlurHandler = HandleQuoteBlurFromLayout;
        Layout.StoryId = _story.Id;
        Layout.StorySlug = _story.Slug;
        Layout.CurrentPage = Page;
        // Save the reader-inline panel's placements back into the view.
        Layout.PlacementsChangedHandler = HandlePlacementsChangedFromPanel;
        Layout.NotifyStateChanged();
    }

    // Forward quote-highlight requests from the inline panel into the
    // StoryReader's JS interop surface.
    private Task HandleQuoteFocusFromLayout(QuoteHighlightRequest request)
        => _storyReaderRef?.HighlightAsync(request.PageLocalStart, request.PageLocalEnd)
           ?? Task.CompletedTask;

    private Task HandleQuoteBlurFromLayout()
        => _storyReaderRef?.ClearHighlightAsync() ?? Task.CompletedTask;

    private void HandlePageChanged(int newPage)
    {
        // Update the URL in place (replace: true) so the address bar stays
        // bookmarkable. forceLoad: false keeps the SPA navigation.
        Navigation.NavigateTo(
            $"{ReadPathPrefix}/read/{newPage}",
            forceLoad: false,
            replace: true);
        // Sync the layout's TOC highlight via CurrentPage.
        if (Layout is not null)
        {
            Layout.CurrentPage = newPage;
            Layout.NotifyStateChanged();
        }

        // Page-progress write through the reading-progress service.
        _ = ReportProgressAsync(newPage);
    }

    // Wires the table of contents' chapter-row activation into this reader's
    // own Page parameter. Unlike HandlePageChanged above, this is a real
    // navigation (the user asked to leave the current page), so back/forward
    // history is preserved (replace: false).
    private void HandleNavigateToInstalmentPage(int page)
    {
        Navigation.NavigateTo($"{ReadPathPrefix}/read/{page}", forceLoad: false, replace: false);
    }

    private void HandleCurrentChapterChanged(int? chapterId)
    {
        if (Layout is not null)
        {
            Layout.CurrentChapterId = chapterId;
            Layout.NotifyStateChanged();
        }
    }

    private void HandleActivePageContextChanged(ReaderPageContext ctx)
    {
        if (Layout is not null)
        {
            Layout.PageContext = ctx;
            Layout.NotifyStateChanged();
        }
    }

    // Keep the version segment in reader URLs of a versioned route.
    private string ReadPathPrefix
    {
        get
        {
            // The version segment is kept only once a story has loaded, because it needs the story
            // slug. Before that, the unversioned story path is used.
            if (VersionNumber is { } version && _story is not null)
                return $"/stories/{_story.Slug}/v/{version}";
            return StoryPath;
        }
    }

    // StoryReader owns the authoritative TotalPages count and feeds it
    // back through OnTotalPagesChanged so the layout's TOC panel can
    // render the full page list.
    private async Task HandleTotalPagesChanged(int total)
    {
        _totalPages = total;
        if (Layout is not null)
        {
            Layout.TotalPages = total;
            Layout.NotifyStateChanged();
        }
        // Seed the first reported page and its entry timestamp once
        // pagination is ready, so the first analytics emit ships a real dwell.
        if (_story is not null && _previouslyReportedPage is null && total > 0)
        {
            _previouslyReportedPage = Page;
            _pageEnteredAtUtc = DateTime.UtcNow;
        }
        // Emit story_start + ViewContent once the reader is ready (total > 0).
        // Both are once-per-story guards keyed to _story.Id.
        if (_story is not null && total > 0)
        {
            await EmitGa4StoryStartAsync();
            await EmitMetaViewContentAsync();
        }
    }

    private async Task ReportProgressAsync(int page)
    {
        // Until StoryReader reports a page count, no progress is written, which also avoids
        // dividing by zero.
        if (_story is null || _totalPages <= 0)
        {
            Logger.LogDebug(
                "ReportProgressAsync skipped — story={Story} totalPages={TotalPages} page={Page}",
                _story?.Id, _totalPages, page);
            return;
        }
        // Worked example: page 7 of 9 gives round(77.8) = 78 percent, and page 9 of 9 gives 100.
        // The clamp keeps a page past the reported total from going over 100.
        var percent = Math.Clamp((int)Math.Round(page * 100d / _totalPages), 0, 100);
        // Completed when the page reaches TotalPages AND percent hits
        // 100. TotalPages < 2 is excluded so a one-page story doesn't
        // complete on the first landing.
        var isCompleted = page >= _totalPages && percent == 100 && _totalPages >= 2;
        Logger.LogInformation(
            "ReportProgressAsync storyId={StoryId} page={Page} totalPages={TotalPages} percent={Percent} completed={Completed}",
            _story.Id, page, _totalPages, percent, isCompleted);
        // chapterId + pageStartOffset thread through so the resume position
        // can be found per chapter. Both are null until the layout has a
        // PageContext.
        var resumeChapterId = Layout?.PageContext?.ChapterId;
        var resumeOffset    = Layout?.PageContext?.PageStartOffset;
        await ReadingProgress.ReportAsync(
            _story.Id,
            percent,
            isCompleted,
            page: page,
            chapterId: resumeChapterId,
            characterOffset: resumeOffset);
        // _finishedReadingSignalled is reset only when a different story id loads, so re-reaching
        // the last page in the same session does not signal again.
        if (isCompleted && !_finishedReadingSignalled)
        {
            _finishedReadingSignalled = true;
            // Fire-and-forget — never holds up the progress write or the prompt.
            _ = ReviewPrompt.SignalPositiveEventAsync(ReviewTrigger.FinishedReading);
            // Web push opt-in: finishing a story is a deliberate moment.
            PushPrompt.SignalDeliberateMoment(PushPromptMoment.FinishedReading);
        }

        // Analytics run after the progress write, so a slow or failing JS call does not delay
        // saving the resume position.
        await EmitPageReadAnalyticsAsync(page, isCompleted);
    }

}
