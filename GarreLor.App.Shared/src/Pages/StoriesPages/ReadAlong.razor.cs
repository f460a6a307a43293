/*
 * Renders a premium transcript page that follows the chapter the shared audio player is playing
 * and highlights the sentence at the current playback position. Setting parameters fetches the
 * story for the route by slug, or else by id or the player's story id. When nothing comes back,
 * the page redirects or reports not found. The first interactive render rebuilds the chapter's
 * plain text into sentence ranges and paragraphs and sets the first highlight. After that, each
 * subscribed player change either rebuilds for a new chapter or recomputes the active sentence
 * index and passes it to a browser script, skipping quick repeats; disposal unsubscribes and
 * clears that script's highlight.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.JSInterop;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using GarreLor.Shared.Configuration;
using GarreLor.Shared.DTOs;
using GarreLor.Shared.Text;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Layout;
using GarreLor.App.Shared.Pages.Stories;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;

namespace GarreLor.App.Shared.Pages.StoriesPages;

/// <summary>
/// Premium read-along transcript (slug or id). Play the story from its detail page; open this
/// route while audio is playing for a transcript of the current chapter with a highlight on the
/// sentence being heard.
///
/// One story's audio is player-wide at a time; the transcript follows the chapter that is
/// currently playing.
/// </summary>
[Route("/stories/{Slug}/listen")]
[Route("/stories/{Id:int}/listen")]
[Layout(typeof(ReaderLayout))]
public class ReadAlong : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Bare attribute added to each element this page renders itself, and written inline in the
    /// icon markup, so the page's scoped styles match; it must stay identical across all of them.
    /// </summary>
    private const string CssScope = "b-hznkla8xkt";

    /// <summary>
    /// Story for the current route; null until fetched, after a failed or empty fetch, and again
    /// when the route key changes so FetchStoryAsync fetches anew.
    /// </summary>
    private StoryDetailDto? _story;
    /// <summary>
    /// Chapter id of the track the transcript was last built for; HandleChanged rebuilds whenever
    /// the playing track's chapter id differs, including null against a value.
    /// </summary>
    private int? _renderedChapterId;
    private string? _chapterTitle;
    /// <summary>
    /// Set only in OnInitialized for non-premium users; it selects the upsell branch and makes
    /// OnAfterRenderAsync and DisposeAsync skip all transcript and interop work.
    /// </summary>
    private bool _showPremiumUpsell;
    /// <summary>
    /// Becomes true in OnAfterRenderAsync, which runs only for interactive renders; DisposeAsync
    /// uses it to avoid JS interop when the page never got that far.
    /// </summary>
    private bool _interactive;
    /// <summary>
    /// Route key the cached _story belongs to, compared with RouteKey on every parameter set.
    /// </summary>
    private string? _loadedForRouteKey;
    /// <summary>
    /// True when the last fetch threw, which keeps OnParametersSetAsync from treating a transport
    /// failure as a missing story.
    /// </summary>
    private bool _fetchFaulted;
    private List<ParagraphItem> _paragraphs = new List<ParagraphItem>();
    /// <summary>
    /// Plain chapter text; sentence ranges index into it, and its length feeds the whole-chapter
    /// highlight estimate.
    /// </summary>
    private string _plain = string.Empty;
    private IReadOnlyList<SentenceRange> _sentences = Array.Empty<SentenceRange>();
    /// <summary>
    /// Last sentence index sent to the browser, or -1 so the next UpdateHighlightAsync sends even a
    /// repeated index.
    /// </summary>
    private int _lastIdx = -1;
    /// <summary>
    /// Time of the last setActive call, used to drop repeats of the same index within 200 ms.
    /// </summary>
    private DateTime _lastJsCallAt = DateTime.MinValue;

    [Parameter] public string Slug { get; set; } = default!;
    [Parameter] public int Id { get; set; }

    [CascadingParameter] private ReaderLayout? Layout { get; set; }
    [Inject] private IFeatureFlags Flags { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;
    [Inject] private IAudioPlayerState Player { get; set; } = default!;
    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private IGarreLorApiClient ApiClient { get; set; } = default!;
    [Inject] private IShareUrlService ShareUrls { get; set; } = default!;
    [Inject] private IStringLocalizer<ComponentsResource> L { get; set; } = default!;
    [Inject] private ILogger<ReadAlong> Logger { get; set; } = default!;

    /// <summary>
    /// Sequence numbers are literals tied to each source position, and loop iterations reuse the
    /// same ones; the renderer relies on them to match old and new output, so a newly added element
    /// needs its own unused number.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<OpenGraphTags>(0);
        builder.AddComponentParameter(1, "Stylesheets", PageStylesheetSets.Reader);
        builder.AddComponentParameter(2, "RobotsDirective", "noindex,follow");
        builder.AddComponentParameter(3, "Title", MetaTitle);
        builder.AddComponentParameter(4, "Description", MetaDescription);
        // The Open Graph image prefers the story's dedicated image, then its cover; both are null
        // before the story loads.
        builder.AddComponentParameter(5, "ImageUrl", _story?.OgImageUrl ?? _story?.CoverUrl);
        builder.AddComponentParameter(6, "PageUrl", ListenPageUrl);
        builder.CloseComponent();
        builder.AddMarkupContent(7, "\r\n\r\n");

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "read-along-page");
        builder.AddAttribute(10, "data-testid", "read-along-page");
        builder.AddAttribute(11, CssScope);

        // Three exclusive bodies: the upsell, an empty state while the player has no audio, and
        // the transcript. CurrentAudio is read at render time, so a later render with audio loaded
        // switches to the transcript.
        if (_showPremiumUpsell)
        {
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "read-along-page__premium");
            builder.AddAttribute(14, "data-testid", "read-along-upsell");
            builder.AddAttribute(15, CssScope);
            // Static icon markup; it is passed as raw content, so the scope attribute is written
            // into it by hand.
            builder.AddMarkupContent(16,
                "<svg class=\"read-along-page__premium-icon\" width=\"48\" height=\"48\" viewBox=\"0 0 24 24\" fill=\"currentColor\" aria-hidden=\"true\" b-hznkla8xkt><path d=\"M18 8h-1V6c0-2.76-2.24-5-5-5S7 3.24 7 6v2H6c-1.1 0-2 .9-2 2v10c0 1.1.9 2 2 2h12c1.1 0 2-.9 2-2V10c0-1.1-.9-2-2-2zm-6 9c-1.1 0-2-.9-2-2s.9-2 2-2 2 .9 2 2-.9 2-2 2zm3.1-9H8.9V6c0-1.71 1.39-3.1 3.1-3.1 1.71 0 3.1 1.39 3.1 3.1v2z\" b-hznkla8xkt></path></svg>\r\n            ");

            builder.OpenElement(17, "h2");
            builder.AddAttribute(18, "class", "read-along-page__premium-title");
            builder.AddAttribute(19, CssScope);
            builder.AddContent(20, L["ReadAlong_PremiumTitle"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(21, "\r\n            ");

            builder.OpenElement(22, "p");
            builder.AddAttribute(23, "class", "read-along-page__premium-body");
            builder.AddAttribute(24, CssScope);
            builder.AddContent(25, L["ReadAlong_PremiumBody"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(26, "\r\n            ");

            builder.OpenElement(27, "button");
            builder.AddAttribute(28, "type", "button");
            builder.AddAttribute(29, "class", "read-along-page__premium-cta");
            builder.AddAttribute(30, "data-testid", "read-along-upsell-cta");
            // The callback is bound to this component as receiver, so the component re-renders
            // after NavigateToSubscription runs.
            builder.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NavigateToSubscription));
            builder.AddAttribute(32, CssScope);
            builder.AddContent(33, L["ReadAlong_PremiumCta"].Value);
            builder.CloseElement();

            builder.CloseElement();
        }
        else if (Player.CurrentAudio is null)
        {
            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "read-along-page__empty");
            builder.AddAttribute(36, "data-testid", "read-along-empty");
            builder.AddAttribute(37, CssScope);
            builder.OpenElement(38, "p");
            builder.AddAttribute(39, CssScope);
            builder.AddContent(40, L["ReadAlong_EmptyState"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(41, "div");
            builder.AddAttribute(42, "class", "read-along-page__content");
            builder.AddAttribute(43, "data-testid", "read-along-content");
            builder.AddAttribute(44, CssScope);

            // The title comes from the resolved chapter and stays null until RebuildSentences
            // finds one, so the heading is left out during prerender or when no chapter matched.
            if (_chapterTitle is not null)
            {
                builder.OpenElement(45, "h2");
                builder.AddAttribute(46, "class", "read-along-page__chapter-title");
                builder.AddAttribute(47, "data-testid", "read-along-chapter-title");
                builder.AddAttribute(48, CssScope);
                builder.AddContent(49, _chapterTitle);
                builder.CloseElement();
            }

            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "read-along-page__text");
            builder.AddAttribute(52, CssScope);
            foreach (var paragraph in _paragraphs)
            {
                // The separator is drawn before the paragraph it precedes, as flagged by
                // BuildParagraphs.
                if (paragraph.SceneBreakBefore)
                {
                    builder.OpenElement(53, "div");
                    builder.AddAttribute(54, "class", "read-along-page__scene-break");
                    builder.AddAttribute(55, "role", "separator");
                    builder.AddAttribute(56, "aria-label", L["Component_SceneBreak"].Value);
                    builder.AddAttribute(57, "data-testid", "read-along-scene-break");
                    builder.AddAttribute(58, CssScope);
                    builder.AddContent(59, "***");
                    builder.CloseElement();
                }

                builder.OpenElement(60, "p");
                builder.AddAttribute(61, "class", "read-along-page__para");
                builder.AddAttribute(62, CssScope);
                foreach (var sentence in paragraph.Sentences)
                {
                    builder.OpenElement(63, "span");
                    builder.AddAttribute(64, "class", "read-along__s");
                    // data-s carries the sentence's position in _sentences, the numbering whose
                    // indices UpdateHighlightAsync passes to garreLorReadAlong.setActive.
                    builder.AddAttribute(65, "data-s", sentence.GlobalIndex);
                    builder.AddAttribute(66, CssScope);
                    builder.AddContent(67, sentence.Text);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
        }

        // The player renders in every branch, including the upsell, with its own read-along button
        // turned off.
        builder.OpenComponent<GlobalAudioPlayer>(68);
        builder.AddComponentParameter(69, "ShowReadAlongButton", false);
        builder.CloseComponent();

        builder.CloseElement();
    }

    /// <summary>
    /// Chooses between a redirect, the upsell and a player subscription; only the last path
    /// subscribes to player changes.
    /// </summary>
    protected override void OnInitialized()
    {
        Logger.LogInformation(
            "ReadAlong: OnInitialized slug={Slug} id={Id} flagEnabled={Flag} isPremium={Premium} hasCurrentAudio={HasAudio} storyId={StoryId} chapterIndex={ChapterIndex}",
            Slug, Id, Flags.ReadAlongEnabled, AuthState.CurrentUser?.IsPremium ?? false,
            Player.CurrentAudio is not null, Player.CurrentAudio?.StoryId, Player.CurrentChapterIndex);

        // Feature off: send them back to the story page.
        if (!Flags.ReadAlongEnabled)
        {
            // The back path prefers the slug and uses the numeric id only when there is no slug.
            var backPath = !string.IsNullOrWhiteSpace(Slug) ? $"/stories/{Slug}" : $"/stories/{Id}";
            Logger.LogInformation("ReadAlong: flag disabled — redirecting to {Path}", backPath);
            // replace: true swaps the history entry, so Back does not return to this disabled
            // route.
            Nav.NavigateTo(backPath, forceLoad: false, replace: true);
            return;
        }

        // Premium-only.
        if (!(AuthState.CurrentUser?.IsPremium ?? false))
        {
            Logger.LogInformation("ReadAlong: not premium — showing upsell.");
            // Returning here skips the player subscription, which DisposeAsync mirrors by
            // returning early when the upsell is shown.
            _showPremiumUpsell = true;
            return;
        }

        // CurrentAudio may be null during prerender; the empty state only sticks if it stays null
        // once the page is interactive.
        if (Player.CurrentAudio is null)
        {
            Logger.LogInformation(
                "ReadAlong: CurrentAudio is null in this render pass (normal during prerender; empty state if it persists interactively).");
        }

        // HandleChanged drives chapter rebuilds and highlight updates for the life of the page;
        // DisposeAsync removes it.
        Player.OnChanged += HandleChanged;
    }

    private void NavigateToSubscription() => Nav.NavigateTo("/subscription", forceLoad: false);

    /// <summary>
    /// The prefix keeps a slug such as "12" (slug:12) apart from id 12 (id:12), so switching
    /// between the two route forms still refetches.
    /// </summary>
    private string RouteKey => !string.IsNullOrWhiteSpace(Slug) ? "slug:" + Slug : $"id:{Id}";

    protected override async Task OnParametersSetAsync()
    {
        // With the flag off, OnInitialized has already started a redirect, so nothing is fetched.
        if (!Flags.ReadAlongEnabled) return;

        // A new route drops the previously fetched story.
        if (_loadedForRouteKey != RouteKey)
        {
            _story = null;
            _loadedForRouteKey = RouteKey;
        }

        // Returns at once when _story is already cached for this route key.
        await FetchStoryAsync();

        // No story for the route: if the age gate knows it, go to the detail page; otherwise not found.
        if (_story is null && !_fetchFaulted && (!string.IsNullOrWhiteSpace(Slug) || Id > 0))
        {
            // Reached only when the fetch returned null without throwing and the route has a slug
            // or a positive id; a route with neither falls through to SyncLayoutTitle, which does
            // nothing without a story. The id is sent only when there is no slug.
            var probe = await ApiClient.GetStoryAgeGateAsync(
                id: string.IsNullOrWhiteSpace(Slug) ? Id : null,
                slug: Slug);
            var fallback = !string.IsNullOrWhiteSpace(Slug) ? $"/stories/{Slug}" : $"/stories/{Id}";
            // Either outcome returns before SyncLayoutTitle; the redirect replaces the history
            // entry so Back skips this route.
            if (probe is not null)
                Nav.NavigateTo(fallback, forceLoad: false, replace: true);
            else
                Nav.NotFound();
            return;
        }
        SyncLayoutTitle();
    }

    // Push the story title to ReaderLayout.
    private void SyncLayoutTitle()
    {
        // Layout is null when no ReaderLayout cascades to this page, and there is no title before
        // a successful fetch.
        if (Layout is null || _story is null) return;
        
        Layout.Title = _story.Title;
        Layout.NotifyStateChanged();
    }

    /// <summary>
    /// Once the story is loaded, the URL uses its slug even on an id route; before that it follows
    /// the route form.
    /// </summary>
    private string? ListenPageUrl => ShareUrls.BuildAbsoluteUrl(
        _story is not null
            ? $"/stories/{_story.Slug}/listen"
            : !string.IsNullOrWhiteSpace(Slug)
                ? $"/stories/{Slug}/listen"
                : $"/stories/{Id}/listen");

    /// <summary>
    /// Both meta texts fall back to fixed strings while no story is loaded, such as after a failed
    /// fetch.
    /// </summary>
    private string? MetaTitle => _story is not null
        ? L["ReadAlong_MetaTitleFormat", _story.Title].Value
        : L["ReadAlong_MetaTitleFallback"].Value;

    private string? MetaDescription => _story is not null
        ? L["ReadAlong_MetaDescriptionFormat", _story.Title, _story.AuthorName].Value
        : L["ReadAlong_MetaDescriptionFallback"].Value;

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // This render is interactive.
        _interactive = true;

        // Upsell and flag-off pages have no transcript, so no highlight work runs; _interactive is
        // still set above.
        if (_showPremiumUpsell || !Flags.ReadAlongEnabled) return;

        // Later renders need nothing here because HandleChanged does its own rebuild and
        // highlight; only the first interactive render seeds the transcript.
        if (!firstRender) return;

        Logger.LogInformation(
            "ReadAlong: OnAfterRender(firstRender) hasCurrentAudio={HasAudio} position={Position:0.00}",
            Player.CurrentAudio is not null, Player.Position);

        // Nothing playing: leave the empty state; the page updates when Player.OnChanged fires.
        if (Player.CurrentAudio is null)
        {
            Logger.LogInformation(
                "ReadAlong: nothing playing — rendering empty state, no highlight.");
            return;
        }

        // The fetch is usually a no-op because OnParametersSetAsync already cached the story; the
        // sentence rebuild is what this first interactive render needs.
        await EnsureStoryLoadedAsync();

        // An empty list means no chapter was resolved or its text gave no sentences, so there is
        // nothing to mark.
        if (_sentences.Count == 0)
        {
            Logger.LogWarning(
                "ReadAlong: no sentences after story load (hasStory={HasStory} chapters={Chapters}) — highlight cannot run.",
                _story is not null, _story?.Chapters?.Count ?? 0);
            return;
        }

        // Sets the initial highlight without waiting for the next player change.
        await UpdateHighlightAsync();
    }

    // Fetches the story for this route once; the page uses its own story chapters rather than
    // the player's snapshot.
    private async Task FetchStoryAsync()
    {
        // The cached story is kept across calls; OnParametersSetAsync nulls it when the route
        // changes.
        if (_story is not null) return;

        _ = AuthState.IsLoggedIn;
        // Without a route id, the player's current story id is used, and 0 when there is none; a
        // slug route ignores this value.
        var id = Id > 0 ? Id : Player.CurrentAudio?.StoryId ?? 0;
        try
        {
            // Reset before each attempt, so only the latest fetch's outcome counts.
            _fetchFaulted = false;
            _story = !string.IsNullOrWhiteSpace(Slug)
                ? await ApiClient.GetStoryBySlugAsync(Slug)
                : await ApiClient.GetStoryAsync(id);
        }
        catch (Exception ex)
        {
            // A transport failure is not a definitive "no such story", so the not-found path is skipped.
            Logger.LogWarning(ex, "ReadAlong: story-detail fetch threw (slug={Slug} id={Id}).", Slug, id);
            _story = null;
            _fetchFaulted = true;
        }

        Logger.LogInformation(
            "ReadAlong: story-detail load done hasStory={HasStory} chapters={Chapters} (slug={Slug} id={Id}).",
            _story is not null, _story?.Chapters?.Count ?? 0, Slug, id);
    }

    /// <summary>
    /// Fetch first so the chapters are known, rebuild the sentences from them, then request a
    /// render so the spans show the new text.
    /// </summary>
    private async Task EnsureStoryLoadedAsync()
    {
        await FetchStoryAsync();
        RebuildSentences();
        StateHasChanged();
    }

    // Sentences are built from the chapter of the current track, taken from the fetched story or,
    // if it has no chapters, from the player's story.
    private void RebuildSentences()
    {
        // ElementAtOrDefault gives null for an index outside the track list, negative included, so
        // a stale chapter index yields no track instead of an exception.
        var track = Player.CurrentAudio?.Tracks.ElementAtOrDefault(Player.CurrentChapterIndex);
        // Chapters come from the fetched story when it has at least one, otherwise from the
        // player's story; Count > 0 on a null list is a lifted comparison that is false.
        var chapter = ReadAlongChapterResolver.Resolve(_story?.Chapters?.Count > 0 ? _story.Chapters : Player.CurrentStory?.Chapters, track?.ChapterId);
        // A returned chapter whose id differs from the track's counts as a fallback; both flags
        // are used only in the log below.
        var exactChapterMatch = chapter is not null && chapter.Id == track?.ChapterId;
        var singleChapterFallback = chapter is not null && !exactChapterMatch;
        // Text only from the chapter the sentences and highlight use.
        _plain = HtmlPlaintext.Strip(chapter?.Content ?? string.Empty);
        _sentences = SentenceSplitter.SplitWithRanges(_plain);

        _chapterTitle = chapter?.Title;
        // Keyed on the playing track's chapter id, which HandleChanged compares against.
        _renderedChapterId = track?.ChapterId;
        _lastIdx = -1; // force the first UpdateHighlight to re-set .active
        // Paragraphs are rebuilt after the sentences because they are cut from the sentence ranges
        // and _plain.
        BuildParagraphs();

        Logger.LogInformation(
            "ReadAlong: RebuildSentences chapterIndex={ChapterIndex} trackChapterId={TrackChapterId} matchedChapter={Matched} exactMatch={ExactMatch} singleChapterFallback={Fallback} segments={Segments} plainLen={PlainLen} sentences={Sentences} paragraphs={Paragraphs}",
            Player.CurrentChapterIndex, track?.ChapterId, chapter is not null, exactChapterMatch, singleChapterFallback,
            track?.Segments?.Count ?? 0, _plain.Length, _sentences.Count, _paragraphs.Count);
        if (chapter is null)
        {
            Logger.LogWarning(
                "ReadAlong: no chapter matched track.ChapterId={TrackChapterId} (fetched story chapters={FetchedChapters}, player chapters={PlayerChapters}) — text will be empty.",
                track?.ChapterId, _story?.Chapters?.Count ?? 0, Player.CurrentStory?.Chapters?.Count ?? 0);
        }
    }

    // Groups sentences into paragraphs at line breaks between them; a "***" in the gap marks a
    // scene break before the next paragraph.
    private void BuildParagraphs()
    {
        // Always replaced, so an empty sentence list leaves no paragraphs from an earlier chapter.
        _paragraphs = new List<ParagraphItem>();
        if (_sentences.Count == 0) return;

        var current = new List<SentenceItem>();
        // A "***" anywhere before the first sentence marks the first paragraph as following a
        // scene break.
        var pendingScene = _sentences[0].Start > 0
            && _plain.IndexOf("***", 0, _sentences[0].Start, StringComparison.Ordinal) >= 0;

        for (var i = 0; i < _sentences.Count; i++)
        {
            // The global index i is kept per sentence, so grouping into paragraphs does not change
            // the numbering the highlight uses.
            current.Add(new SentenceItem(i, _sentences[i].Text));

            var sep = false;
            var sepSc = false;
            if (i < _sentences.Count - 1)
            {
                // The gap runs from this sentence's End to the next sentence's Start. For example,
                // End 5 and Start 12 search the seven characters from offset 5: a newline there
                // ends the paragraph, and a "***" as well makes the next paragraph start with a
                // scene break.
                var gapStart = _sentences[i].End;
                var gapEnd = _sentences[i + 1].Start;
                // Out-of-range, empty or inverted gaps are not searched, since IndexOf would throw
                // on bad bounds; such gaps never split a paragraph.
                if (gapStart >= 0 && gapEnd <= _plain.Length && gapStart < gapEnd)
                {
                    // A single newline in the gap is enough to split; a blank line is not
                    // required.
                    sep = _plain.IndexOf('\n', gapStart, gapEnd - gapStart) >= 0;
                    // A scene break counts only together with a newline, so "***" in a gap without
                    // a line break is ignored.
                    sepSc = sep && _plain.IndexOf("***", gapStart, gapEnd - gapStart, StringComparison.Ordinal) >= 0;
                }
            }

            if (sep)
            {
                // pendingScene belongs to the paragraph just closed; this gap's scene flag is
                // carried to the next one.
                _paragraphs.Add(new ParagraphItem(current, pendingScene));
                current = new List<SentenceItem>();
                pendingScene = sepSc;
            }
        }

        // The last sentence has no gap after it, so the remaining sentences form the final
        // paragraph.
        if (current.Count > 0)
            _paragraphs.Add(new ParagraphItem(current, pendingScene));
    }

    /// <summary>
    /// Player events may fire outside the renderer's context; InvokeAsync runs the rebuild and
    /// highlight on it.
    /// </summary>
    private void HandleChanged() => InvokeAsync(async () =>
    {
        var track = Player.CurrentAudio?.Tracks.ElementAtOrDefault(Player.CurrentChapterIndex);
        // A change includes the track vanishing: null against the last id triggers a rebuild to
        // empty text.
        if (track?.ChapterId != _renderedChapterId)
        {
            Logger.LogInformation("ReadAlong: chapter changed {Old} -> {New}; rebuilding.",
                _renderedChapterId, track?.ChapterId);
            RebuildSentences();
            StateHasChanged(); // re-render with the new chapter's text
            // Clears the old chapter's highlight after the render request; interop errors here are
            // ignored, and the update below still runs.
            try { await JS.InvokeVoidAsync("garreLorReadAlong.clear"); } catch { }
            _lastIdx = -1;
        }
        await UpdateHighlightAsync();
    });

    private async Task UpdateHighlightAsync()
    {
        // There is nothing to highlight without audio or sentences, as when no chapter matched.
        if (Player.CurrentAudio is null || _sentences.Count == 0)
        {
            Logger.LogDebug(
                "ReadAlong: UpdateHighlight skipped — hasCurrentAudio={HasAudio} sentences={Sentences}.",
                Player.CurrentAudio is not null, _sentences.Count);
            return;
        }

        // Per-segment timings when the track has them; otherwise prorate over the whole chapter.
        var track = Player.CurrentAudio.Tracks.ElementAtOrDefault(Player.CurrentChapterIndex);
        string mode;
        int idx;
        // Segment mode needs a non-empty list; segments are sorted by Index and reduced to
        // character span and duration tuples for the highlighter.
        if (track is not null && track.Segments is not null && track.Segments.Count > 0)
        {
            mode = "segments";
            var td = track.Segments.OrderBy(s => s.Index)
                .Select(s => (S: s.CharStart, E: s.CharEnd, D: s.DurationSeconds)).ToList();
            idx = ReadAlongHighlighter.ActiveSentenceIndex(Player.Position, td, _sentences);
        }
        else
        {
            mode = "whole-chapter";
            // Duration prefers the track's own positive total, else the player's duration.
            var dur = track is not null && track.TotalDurationSeconds > 0 ? track.TotalDurationSeconds : Player.Duration;
            idx = ReadAlongHighlighter.ActiveSentenceIndexWholeChapter(
                Player.Position, dur, _plain.Length, _sentences);
        }

        // Index changes log at Information and repeats at Debug, keeping frequent position ticks
        // quiet.
        var level = idx != _lastIdx ? LogLevel.Information : LogLevel.Debug;
        Logger.Log(level,
            "ReadAlong: UpdateHighlight mode={Mode} position={Position:0.00} dur={Dur:0.00} segs={Segs} plainLen={PlainLen} sentences={Sentences} -> idx={Idx} (lastIdx={LastIdx})",
            mode, Player.Position, track?.TotalDurationSeconds ?? Player.Duration, track?.Segments?.Count ?? 0,
            _plain.Length, _sentences.Count, idx, _lastIdx);

        // A negative index leaves the previous highlight in place and does not touch _lastIdx.
        if (idx < 0)
        {
            Logger.LogWarning("ReadAlong: highlighter returned idx<0 (mode={Mode}, position={Position:0.00}) — no highlight.",
                mode, Player.Position);
            return;
        }

        // Skip repeating the same index within 200 ms.
        var now = DateTime.UtcNow;
        // Only repeated indices are throttled. With ticks every 100 ms on one sentence, the call
        // at 0 ms is sent, the one at 100 ms is skipped and the one at 200 ms is sent again; a new
        // index is always sent at once.
        if (idx == _lastIdx && (now - _lastJsCallAt).TotalMilliseconds < 200) return;

        // Both are stored before the call, so a failing interop call still counts for throttling.
        _lastIdx = idx;
        _lastJsCallAt = now;
        try
        {
            await JS.InvokeVoidAsync("garreLorReadAlong.setActive", idx);
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "ReadAlong: garreLorReadAlong.setActive({Idx}) interop failed.", idx);
        }
    }

    public async ValueTask DisposeAsync()
    {
        // Upsell pages never subscribed and never ran interop, so there is nothing to undo.
        if (_showPremiumUpsell) return;

        Player.OnChanged -= HandleChanged;
        if (!_interactive) return; // never rendered interactively; nothing to clear.

        try
        {
            // The same clear call HandleChanged makes on a chapter change, made here at teardown.
            await JS.InvokeVoidAsync("garreLorReadAlong.clear");
        }
        catch (JSDisconnectedException)
        {
            // Client is disconnected — nothing to clear.
        }
        catch (InvalidOperationException)
        {
            // JS interop unavailable — safe to ignore.
        }
    }

    #region inner type

    /// <summary>
    /// A sentence's text with its index in _sentences, rendered as the data-s value.
    /// </summary>
    private readonly record struct SentenceItem(int GlobalIndex, string Text);

    /// <summary>
    /// A run of sentences between line-break gaps, flagged when a scene break comes before it.
    /// </summary>
    private sealed record ParagraphItem(List<SentenceItem> Sentences, bool SceneBreakBefore);

    #endregion
}
