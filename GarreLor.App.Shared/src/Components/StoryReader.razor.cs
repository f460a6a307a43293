using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Ads.Abstractions;
using GarreLor.Shared.Content;

namespace GarreLor.App.Shared.Components;

public class StoryReader : ComponentBase, System.IAsyncDisposable
{
    private bool _dedicationLeafDismissed;

    [Inject] private IStringLocalizer<ComponentsResource> L { get; set; } = default!;
    [Inject] private ILogger<StoryReader> Logger { get; set; } = default!;
    [Inject] private IReaderSettingsService ReaderSettings { get; set; } = default!;

    [Parameter] public IReadOnlyList<ReaderChapter> Chapters { get; set; } = Array.Empty<ReaderChapter>();
    [Parameter] public int CurrentPage { get; set; } = 1;
    [Parameter] public EventCallback<int> OnPageChanged { get; set; }
    [Parameter] public EventCallback<int> OnTotalPagesChanged { get; set; }
    /// <summary>Emits per-page <c>WordCount</c> values for the page-comment
    /// aggregation. Same shape as <see cref="OnTotalPagesChanged"/> — fires
    /// after every pagination pass.</summary>
    [Parameter] public EventCallback<IReadOnlyList<int>> OnPageWordCountsChanged { get; set; }

    /// <summary>Emits per-page <c>ChapterId</c> values — the id of the
    /// chapter each page belongs to (nullable: untitled prologue). The active
    /// page's value is the per-page comment anchor, aggregated server-side.
    /// Chapter-coverage audit coupling — see ReaderPagination.</summary>
    [Parameter] public EventCallback<IReadOnlyList<int?>> OnPageChapterIdsChanged { get; set; }

    /// <summary>Emits the chapter associated with the currently-active
    /// reader page (or null when the active page has no chapter id).
    /// Fires on initial pagination AND on every
    /// SetPage call. Drives the "Komentiraj poglavlje" anchor — see
    /// docs/COMMENTS.md.</summary>
    [Parameter] public EventCallback<int?> OnCurrentChapterChanged { get; set; }

    /// <summary>Emits the active page's chapter id + global start offset +
    /// length whenever the reader flips pages. Drives the per-page
    /// (<c>PageRange</c>) comment composer. Fires alongside
    /// <see cref="OnCurrentChapterChanged"/> on the same transitions.
    /// See <c>docs/COMMENTS.md</c>.</summary>
    [Parameter] public EventCallback<ReaderPageContext> OnActivePageContextChanged { get; set; }

    /// <summary>Emits the current selection (coordinates relative to the active
    /// page's content, tagged with <c>ActivePage</c> by the page). The reader
    /// shows the "Označi odlomak" pill; the page owns selection state.</summary>
    [Parameter] public EventCallback<SelectedTextInfo> OnTextSelected { get; set; }

    /// <summary>Disables the JSInterop-based swipe, keyboard and selection
    /// handlers, which depend on a live JS realm, and the reader interstitial.
    /// Set to <c>true</c> when hosting the reader inside a
    /// non-interactive prerender context (e.g. the admin panel's live
    /// preview) where pagination still has to run for chapter sections but
    /// JS isn't available.</summary>
    [Parameter] public bool PreviewMode { get; set; }

    [Parameter] public int StoryId { get; set; }

    [Parameter] public ReaderOrnamentation? Ornamentation { get; set; }

    [Parameter] public bool AdsEnabled { get; set; } = true;

    [Inject] public IOrnamentInlineSvgProvider OrnamentSvgProvider { get; set; } = default!;

    [Inject] private IJSRuntime JS { get; set; } = default!;

    private readonly List<ReaderPage> _pages = new();
    private int _activePage = 1;

    // Normalization anomalies already warned about, per chapter (see LogNormalization).
    private readonly HashSet<int> _markupLoggedChapters = new();
    private readonly HashSet<int> _whitespaceLoggedChapters = new();

    /// <summary>Hash of the chapters payload from the last pagination pass.
    /// The chapters collection is structurally identical between parameter
    /// roundtrips most of the time, so we hash its (title, content-length,
    /// content) triplet and skip pagination when the hash matches the last run.
    /// Title and content are baked into the hash rather than tracked by
    /// reference identity: the parent re-builds the chapters list on every
    /// hydrate, so reference equality would never hold.</summary>
    private int _previousChaptersHash;

    // The CurrentPage value last taken over as the active page.
    private int _adoptedCurrentPage;

    private DotNetObjectReference<StoryReader>? _selfRef;
    private bool _jsRegistered;

    /// <summary>
    /// Loaded lazily after the first render, and only when there are pages, because it needs the
    /// captured content element.
    /// </summary>
    private const string SelectionModulePath = "./_content/GarreLor.App.Shared/js/readerSelection.js";
    private ElementReference _contentEl;
    private IJSObjectReference? _selectionModule;
    private bool _selectionRegistered;
    private bool _selectionLoadAttempted;

    private const int PagesBetweenInterstitials = 3;

    // Scoped-CSS attribute shared with StoryReader.razor.css.
    private const string CssScope = "b-3p44o332mg";

    /// <summary>
    /// Cuts a 200x200 frame graphic into a 3x3 grid with a 44-unit border and a 112-unit middle (44
    /// + 112 + 44 = 200). The centre cell is left out so the frame never covers the text.
    /// </summary>
    private static readonly (string Modifier, string ViewBox)[] FrameSlices =
    {
        ("tl", "0 0 44 44"),
        ("top", "44 0 112 44"),
        ("tr", "156 0 44 44"),
        ("left", "0 44 44 112"),
        ("right", "156 44 44 112"),
        ("bl", "0 156 44 44"),
        ("bottom", "44 156 112 44"),
        ("br", "156 156 44 44"),
    };

    /// <summary>
    /// The same corner markup is rendered four times. CSS places and mirrors each copy by its
    /// position modifier.
    /// </summary>
    private static readonly string[] CornerPositions = { "top-left", "top-right", "bottom-left", "bottom-right" };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "story-reader");
        builder.AddAttribute(2, "data-testid", "story-reader");
        builder.AddAttribute(3, "aria-label", L["Component_StoryReader"].Value);
        builder.AddAttribute(4, CssScope);
        if (_pages.Count == 0)
        {
            builder.OpenElement(5, "p");
            builder.AddAttribute(6, "class", "story-reader__empty");
            builder.AddAttribute(7, "data-testid", "reader-empty");
            builder.AddAttribute(8, CssScope);
            builder.AddContent(9, L["Component_NoContent"].Value);
            builder.CloseElement();
        }
        else
        {
            RenderActivePage(builder);
            RenderNavigation(builder);
        }
        builder.CloseElement();

        // The interstitial sits outside the reader div so it can overlay the whole screen. It is
        // never rendered in preview, where there is no JS realm.
        if (!PreviewMode)
        {
            builder.OpenComponent<AdInterstitial>(180);
            builder.AddComponentParameter(181, "IsOpen", _adOpen);
            builder.AddComponentParameter(182, "Placement", AdPlacement.ReaderInterstitial);
            builder.AddComponentParameter(183, "StoryId", StoryId);
            builder.AddComponentParameter(184, "OnClosed", EventCallback.Factory.Create(this, HandleAdClosedAsync));
            builder.CloseComponent();
        }
    }

    private void RenderActivePage(RenderTreeBuilder builder)
    {
        // Safe to index because OnParametersSetAsync clamps _activePage to 1.._pages.Count, and
        // GoNext/GoPrev only move within that range.
        var page = _pages[_activePage - 1];
        var frame = OrnamentSvg(Ornamentation?.FrameId);
        var corner = OrnamentSvg(Ornamentation?.CornerId);
        var header = OrnamentSvg(Ornamentation?.HeaderId);
        var dedicationMotif = OrnamentSvg(Ornamentation?.DedicationMotifId);
        var skinId = Ornamentation?.SkinId;
        var pageClass = "story-reader__page os-card"
            + (skinId is not null ? " story-reader__page--skin-" + skinId : "")
            + (frame.HasValue ? " story-reader__page--has-frame" : "")
            + (corner.HasValue ? " story-reader__page--has-corners" : "");

        builder.OpenElement(10, "article");
        builder.AddAttribute(11, "class", pageClass);
        builder.AddAttribute(12, "data-testid", "reader-page");
        builder.AddAttribute(13, "role", "region");
        builder.AddAttribute(14, "aria-live", "polite");
        builder.AddAttribute(15, "aria-label", L["Component_PageIndicator", _activePage, _pages.Count].Value);
        builder.AddAttribute(16, CssScope);

        // The frame needs both the full markup, which sets the has-frame class, and the id, which
        // the per-slice lookups use.
        if (frame.HasValue && Ornamentation?.FrameId is { } frameId)
        {
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "story-reader__ornament-frame");
            builder.AddAttribute(19, "aria-hidden", "true");
            builder.AddAttribute(20, CssScope);
            foreach (var (modifier, viewBox) in FrameSlices)
            {
                builder.OpenElement(21, "div");
                builder.AddAttribute(22, "class", "story-reader__frame-slice story-reader__frame-slice--" + modifier);
                builder.AddAttribute(23, CssScope);
                // A slice whose viewBox lookup fails renders an empty cell, so the grid of eight
                // slices keeps its shape.
                builder.AddContent(24, FrameSlice(frameId, viewBox));
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        if (corner is { } cornerMarkup)
        {
            foreach (var position in CornerPositions)
            {
                builder.OpenElement(60, "div");
                builder.AddAttribute(61, "class", "story-reader__ornament-corner story-reader__ornament-corner--" + position);
                builder.AddAttribute(62, "aria-hidden", "true");
                builder.AddAttribute(63, CssScope);
                builder.AddContent(64, cornerMarkup);
                builder.CloseElement();
            }
        }

        // Only the first page of a titled chapter carries ChapterTitle, so the header appears once
        // per chapter.
        if (!string.IsNullOrEmpty(page.ChapterTitle))
        {
            builder.OpenElement(83, "header");
            builder.AddAttribute(84, "class", "story-reader__chapter-header");
            builder.AddAttribute(85, "data-testid", "reader-chapter-header");
            builder.AddAttribute(86, CssScope);

            builder.OpenElement(87, "span");
            builder.AddAttribute(88, "class", "story-reader__chapter-eyebrow");
            builder.AddAttribute(89, "data-testid", "reader-chapter-eyebrow");
            builder.AddAttribute(90, CssScope);
            builder.AddContent(91, L["Component_Chapter"].Value);
            builder.CloseElement();

            builder.OpenElement(93, "h2");
            builder.AddAttribute(94, "class", "story-reader__chapter-title");
            builder.AddAttribute(95, "data-testid", "reader-chapter-title");
            builder.AddAttribute(96, "style", ReaderStyle);
            builder.AddAttribute(97, CssScope);
            builder.AddContent(98, page.ChapterTitle);
            builder.CloseElement();

            builder.AddMarkupContent(99, $"<span class=\"story-reader__chapter-ornament\" aria-hidden=\"true\" {CssScope}></span>");

            if (header is { } headerMarkup)
            {
                builder.OpenElement(100, "span");
                builder.AddAttribute(101, "class", "story-reader__ornament-header");
                builder.AddAttribute(102, "aria-hidden", "true");
                builder.AddAttribute(103, CssScope);
                builder.AddContent(104, headerMarkup);
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.OpenElement(105, "div");
        builder.AddAttribute(106, "class", "story-reader__content");
        builder.AddAttribute(107, "data-testid", "reader-content");
        builder.AddAttribute(108, "style", ReaderStyle);
        builder.AddAttribute(109, CssScope);
        // Captured for the JS selection and highlight calls. It exists only when pages exist,
        // because this branch is skipped on empty content.
        builder.AddElementReferenceCapture(110, element => _contentEl = element);
        // Scene-break markers become styled spans. The text itself is unchanged, so page-local
        // offsets still match the raw slice.
        builder.AddContent(111, RenderPageText(page.Text));
        builder.CloseElement();

        // Footer dedication: rendered under the page text.
        if (Ornamentation is { DedicationMode: DedicationRenderMode.Footer } ornamentation
            && (dedicationMotif.HasValue || ornamentation.DedicationText is not null))
        {
            builder.OpenElement(112, "div");
            builder.AddAttribute(113, "class", "story-reader__ornament-dedication");
            builder.AddAttribute(114, CssScope);
            builder.AddMarkupContent(115, $"<span class=\"story-reader__dedication-rule\" aria-hidden=\"true\" {CssScope}></span>");
            if (dedicationMotif is { } motifMarkup)
            {
                builder.OpenElement(116, "span");
                builder.AddAttribute(117, "class", "story-reader__ornament-dedication-graphic");
                builder.AddAttribute(118, "aria-hidden", "true");
                builder.AddAttribute(119, CssScope);
                builder.AddContent(120, motifMarkup);
                builder.CloseElement();
            }
            if (ornamentation.DedicationText is { } dedicationText)
            {
                builder.OpenElement(121, "p");
                builder.AddAttribute(122, "class", "story-reader__ornament-dedication-text");
                builder.AddAttribute(123, "style", DedicationTextStyle);
                builder.AddAttribute(124, CssScope);
                builder.AddContent(125, dedicationText);
                builder.CloseElement();
            }
            builder.AddMarkupContent(126, $"<span class=\"story-reader__dedication-rule\" aria-hidden=\"true\" {CssScope}></span>");
            builder.CloseElement();
        }

        // The leaf overlays page 1 until it is dismissed. It sits over real page text and is not a
        // page of its own, so _pages.Count does not include it.
        if (IsDedicationLeafVisible)
        {
            builder.OpenElement(127, "div");
            builder.AddAttribute(128, "class", "story-reader__dedication-leaf");
            builder.AddAttribute(129, "data-testid", "dedication-leaf");
            builder.AddAttribute(130, CssScope);

            builder.OpenElement(131, "div");
            builder.AddAttribute(132, "class", "story-reader__dedication-leaf-inner");
            builder.AddAttribute(133, CssScope);
            if (dedicationMotif is { } leafMotif)
            {
                builder.OpenElement(134, "span");
                builder.AddAttribute(135, "class", "story-reader__dedication-leaf-motif");
                builder.AddAttribute(136, "aria-hidden", "true");
                builder.AddAttribute(137, CssScope);
                builder.AddContent(138, leafMotif);
                builder.CloseElement();
            }
            // The null-forgiving operator holds because IsDedicationLeafVisible requires
            // Ornamentation to be non-null.
            if (Ornamentation!.DedicationText is { } leafText)
            {
                builder.OpenElement(139, "p");
                builder.AddAttribute(140, "class", "story-reader__dedication-leaf-text");
                builder.AddAttribute(141, "style", DedicationLeafTextStyle);
                builder.AddAttribute(142, CssScope);
                builder.AddContent(143, leafText);
                builder.CloseElement();
            }
            builder.OpenElement(144, "button");
            builder.AddAttribute(145, "type", "button");
            builder.AddAttribute(146, "class", "os-btn os-btn-primary story-reader__dedication-leaf-begin");
            builder.AddAttribute(147, "data-testid", "dedication-leaf-begin");
            builder.AddAttribute(148, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DismissDedicationLeaf));
            builder.AddAttribute(149, CssScope);
            builder.AddContent(150, L["Reader_Dedication_Begin"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private void RenderNavigation(RenderTreeBuilder builder)
    {
        builder.OpenElement(151, "nav");
        builder.AddAttribute(152, "class", "story-reader__nav");
        builder.AddAttribute(153, "data-testid", "reader-nav");
        builder.AddAttribute(154, "aria-label", L["Component_PageNavigation"].Value);
        builder.AddAttribute(155, CssScope);

        builder.OpenElement(156, "button");
        builder.AddAttribute(157, "class", "story-reader__nav-btn");
        builder.AddAttribute(158, "data-testid", "reader-prev-page");
        builder.AddAttribute(159, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GoPrev));
        // Page 1 leaves Prev enabled only when a dismissed leaf exists, so GoPrev can bring the
        // leaf back.
        builder.AddAttribute(160, "disabled", _activePage <= 1 && (!HasDedicationLeaf || !_dedicationLeafDismissed));
        builder.AddAttribute(161, "aria-label", L["Component_PreviousPage"].Value);
        builder.AddAttribute(162, CssScope);
        builder.AddMarkupContent(163,
            $"<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" width=\"20\" height=\"20\" aria-hidden=\"true\" {CssScope}>" +
            $"<path d=\"M15.41 16.59 10.83 12l4.58-4.59L14 6l-6 6 6 6z\" fill=\"currentColor\" {CssScope}></path></svg>");
        builder.CloseElement();

        builder.OpenElement(165, "span");
        builder.AddAttribute(166, "class", "story-reader__indicator");
        builder.AddAttribute(167, "data-testid", "reader-page-indicator");
        builder.AddAttribute(168, "aria-current", "page");
        builder.AddAttribute(169, CssScope);
        builder.AddContent(170, L["Component_PageIndicator", _activePage, _pages.Count].Value);
        builder.CloseElement();

        builder.OpenElement(172, "button");
        builder.AddAttribute(173, "class", "story-reader__nav-btn");
        builder.AddAttribute(174, "data-testid", "reader-next-page");
        builder.AddAttribute(175, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GoNext));
        // On the last page Next stays enabled while the leaf is showing. This lets a one-page
        // story still dismiss its leaf.
        builder.AddAttribute(176, "disabled", _activePage >= _pages.Count && !IsDedicationLeafVisible);
        builder.AddAttribute(177, "aria-label", L["Component_NextPage"].Value);
        builder.AddAttribute(178, CssScope);
        builder.AddMarkupContent(179,
            $"<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" width=\"20\" height=\"20\" aria-hidden=\"true\" {CssScope}>" +
            $"<path d=\"M8.59 16.59 13.17 12 8.59 7.41 10 6l6 6-6 6z\" fill=\"currentColor\" {CssScope}></path></svg>");
        builder.CloseElement();

        builder.CloseElement();
    }

    private MarkupString? OrnamentSvg(string? ornamentId)
    {
        // A missing id and an id the provider does not know both count as "no ornament", and the
        // matching has-* class is left off.
        if (ornamentId is null || !OrnamentSvgProvider.TryGetMarkup(ornamentId, out var markup))
        {
            return null;
        }
        return markup;
    }

    private MarkupString? FrameSlice(string frameId, string viewBox)
    {
        if (!OrnamentSvgProvider.TryGetMarkup(frameId, viewBox, out var markup))
        {
            return null;
        }
        return markup;
    }

    /// <summary>
    /// Page mode needs at least a motif or a text; with neither there is nothing to show, and no
    /// leaf step is inserted.
    /// </summary>
    private bool HasDedicationLeaf =>
        Ornamentation is { } o
        && o.DedicationMode == DedicationRenderMode.Page
        && (o.DedicationMotifId is not null || o.DedicationText is not null);

    private bool IsDedicationLeafVisible => HasDedicationLeaf && _activePage == 1 && !_dedicationLeafDismissed;

    private string DedicationTextStyle =>
        $"font-family: {Ornamentation!.DedicationFontFamily}; font-size: {Ornamentation.DedicationSizeRem}; color: {Ornamentation.DedicationColorVar};";

    /// <summary>
    /// The leaf text is 1.4 times the inline dedication size, e.g. "1.1rem" becomes calc(1.1rem *
    /// 1.4) = 1.54rem.
    /// </summary>
    private string DedicationLeafTextStyle =>
        $"font-family: {Ornamentation!.DedicationFontFamily}; font-size: calc({Ornamentation.DedicationSizeRem} * 1.4); color: {Ornamentation.DedicationColorVar};";

    private void DismissDedicationLeaf() => _dedicationLeafDismissed = true;

    protected override void OnInitialized()
    {
        // Settings changes re-render the reader so the new font and line
        // height apply right away.
        ReaderSettings.OnChanged += HandleReaderSettingsChanged;
    }

    /// <summary>
    /// The settings event may fire outside the renderer's context, so the re-render is marshalled
    /// through InvokeAsync.
    /// </summary>
    private void HandleReaderSettingsChanged() => InvokeAsync(StateHasChanged);

    /// <summary>Reader CSS-variable block bound to the content div's and the
    /// chapter title's <c>style</c> attribute. The reader reads user-tunable values off these
    /// custom properties at paint time. Falls back to defaults when a setting
    /// is missing.</summary>
    private string ReaderStyle
    {
        get
        {
            var s = ReaderSettings.Current;
            // Keep the mapping in sync with the WriterRichEditor app.css block.
            var fontFamily = s.FontFamily switch
            {
                "sans"     => "system-ui, -apple-system, 'Segoe UI', sans-serif",
                "dyslexic" => "'OpenDyslexic', Georgia, serif",
                _          => "Georgia, 'Times New Roman', serif",
            };
            // Unknown or missing values fall back to the defaults, 1.6 for line height and the
            // serif stack for font family.
            var lineHeight = s.LineHeight switch
            {
                "compact" => "1.4",
                "relaxed" => "1.85",
                _         => "1.6",
            };
            // FontSize is emitted as raw pixels, e.g. 18 becomes "--os-reader-font-size: 18px".
            return $"--os-reader-font-family: {fontFamily}; --os-reader-font-size: {s.FontSize}px; --os-reader-line-height: {lineHeight};";
        }
    }

    protected override async Task OnParametersSetAsync()
    {
        var chaptersHash = ComputeChaptersHash();
        // An empty or null Chapters hashes to 0, the field's initial value, so a first empty set
        // skips pagination; _pages is already empty then.
        if (chaptersHash != _previousChaptersHash)
        {
            _previousChaptersHash = chaptersHash;
            // The highlight is cleared before repaginating because its page-local offsets would
            // point into a different page after the split changes.
            await ClearHighlightAsync();
            // Force re-emission of the current chapter on the new paginated content.
            _previousChapterIdEmitted = null;
            _lastPageContextEmitted = null;
            // New content starts again at the dedication leaf.
            _dedicationLeafDismissed = false;

            PaginateContent();
            await OnTotalPagesChanged.InvokeAsync(_pages.Count);
            await OnPageWordCountsChanged.InvokeAsync(
                _pages.Select(p => ReaderTextStats.CountWords(p.Text)).ToList());
            await OnPageChapterIdsChanged.InvokeAsync(
                _pages.Select(p => p.ChapterId).ToList());
        }
        // Clamp runs after pagination so it sees the new page count. Math.Max(1, …) keeps the
        // upper bound at least 1, since Math.Clamp throws when max is less than min. A parent
        // re-render that still passes the CurrentPage from before a page turn keeps the turned-to page.
        if (CurrentPage != _adoptedCurrentPage || _activePage > _pages.Count)
        {
            _adoptedCurrentPage = CurrentPage;
            _activePage = Math.Clamp(CurrentPage, 1, Math.Max(1, _pages.Count));
        }
        // Always re-emit so navigating to a story with a preset ?chapter=
        // surfaces the resolved chapter id to the parent, and re-emit after
        // a repaginate so the anchor stays accurate.
        await EmitCurrentChapterIfChangedAsync();
    }

    /// <summary>Hash the chapters payload by title + content, not by
    /// reference. The parent re-builds the Chapters list on every hydrate
    /// (e.g. after a password change that reloads story content) so reference
    /// equality never holds — but the actual content is almost always
    /// unchanged, and pagination is the expensive bit.</summary>
    private int ComputeChaptersHash()
    {
        // Returns 0 for no chapters; see the note on _previousChaptersHash about the initial
        // value.
        if (Chapters is null || Chapters.Count == 0) return 0;
        var hash = new HashCode();
        foreach (var c in Chapters)
        {
            hash.Add(c.Title);
            // Length and content are both hashed; a null Content contributes 0 for the length and
            // null for the content.
            hash.Add(c.Content?.Length ?? 0);
            hash.Add(c.Content);
        }
        return hash.ToHashCode();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Preview has no JS realm, so no registration is attempted and the dispose path skips
        // unregistering.
        if (PreviewMode) return;
        // BlazorWebView's JSInterop bridge isn't fully online at first-render
        // time on all platforms, so registration failures are swallowed and
        // the reader stays usable through its nav buttons.
        if (firstRender && !_jsRegistered)
        {
            _selfRef = DotNetObjectReference.Create(this);
            try
            {
                await JS.InvokeVoidAsync("garreLorReader.register", _selfRef);
                _jsRegistered = true;
            }
            catch (JSException) { /* JS bridge unavailable */ }
            catch (InvalidOperationException) { /* JS bridge unavailable */ }
        }

        // Without pages _contentEl was never captured, so the selection module is loaded on the
        // first render that has pages.
        if (_pages.Count > 0 && !_selectionLoadAttempted && _selfRef is not null)
        {
            _selectionLoadAttempted = true;
            try
            {
                _selectionModule = await JS.InvokeAsync<IJSObjectReference>("import", SelectionModulePath);
                // The localized pill label is passed in so the JS module does not need the
                // resource strings.
                await _selectionModule.InvokeVoidAsync("register", _selfRef, _contentEl, L["Reader_Selection_CommentPill"].Value);
                _selectionRegistered = true;
            }
            catch (JSException) { /* selection module optional */ }
            catch (InvalidOperationException) { /* selection module optional */ }
            catch (JSDisconnectedException) { /* selection module optional */ }
        }
    }

    /// <summary>
    /// Pages between ad firings on forward page-turns: the runtime config's
    /// value when positive, otherwise <see cref="PagesBetweenInterstitials"/>.
    /// Prev-page navigation doesn't advance the counter.
    /// </summary>
    private int EffectivePagesBetweenInterstitials
    {
        get
        {
            var rc = AdsRuntimeConfigState.Current;
            // A runtime value of zero or less, or no config at all, falls back to the built-in
            // cadence of 3.
            if (rc?.ReaderInterstitialPagesBetween is { } p && p > 0) return p;
            return PagesBetweenInterstitials;
        }
    }

    public async ValueTask DisposeAsync()
    {
        // Unsubscribing first stops a settings change from re-rendering a disposed component.
        ReaderSettings.OnChanged -= HandleReaderSettingsChanged;
        if (_jsRegistered)
        {
            try { await JS.InvokeVoidAsync("garreLorReader.unregister"); }
            catch { /* swallow — JS realm may already be gone */ }
        }
        // Unregister only when register succeeded, but always dispose the module reference once
        // import returned one.
        if (_selectionRegistered && _selectionModule is not null)
        {
            try { await _selectionModule.InvokeVoidAsync("unregister"); }
            catch { /* swallow */ }
        }
        if (_selectionModule is not null)
        {
            try { await _selectionModule.DisposeAsync(); }
            catch { /* swallow */ }
        }
        // Disposed last, because the JS unregister calls above may still refer to it.
        _selfRef?.Dispose();
    }

    private void PaginateContent()
    {
        // Cleared unconditionally, so empty Chapters leaves the reader on its empty-state branch.
        _pages.Clear();
        if (Chapters is null || Chapters.Count == 0) return;

        // Normalize + split each chapter into page slices. The shared
        // ReaderPagination is the single pagination oracle — it also feeds the
        // chapter-coverage audit, which is why it must stay in exact step with
        // this render (chapter-coverage coupling; see ReaderPagination).
        foreach (var pages in ReaderPagination.Paginate(Chapters))
        {
            // This only logs; the slices already use the normalized text, so warnings never change
            // the pages.
            LogNormalization(pages.Chapter, pages.Normalized);
            bool first = true;
            foreach (var slice in pages.Slices)
            {
                _pages.Add(new ReaderPage(
                    // ChapterHeader is rendered above the FIRST page of its chapter
                    // (see BuildRenderTree); subsequent pages of the same chapter continue
                    // the text without repeating the heading.
                    ChapterTitle: (first && pages.HasTitle) ? pages.Chapter.Title : null,
                    Text: slice.Text,
                    ChapterId: pages.Chapter.ChapterId,
                    StartOffset: slice.StartOffset));
                // Only the first slice of a chapter gets the title; slices of untitled chapters
                // never get one.
                first = false;
            }
        }
    }

    /// <summary>The content the readers actually see is corrupt or wasteful in
    /// these cases, and fixing it would mean editing author prose in the DB —
    /// so instead: visible, rate-limited (once per chapter per component) audit
    /// log lines carry both the story and the chapter, and the author fixes it
    /// in the editor. Pagination itself MUST have normalized identically to the
    /// render (the page-comment anchors depend on it), which is why the
    /// normalization stays in the render path and only the warnings live here.
    /// Chapters without an id are not warned about.
    /// Preview mode logs only at debug level: the admin synthesizes ChapterId and
    /// StoryId locally, so a real LogWarning would be both audit noise and
    /// misattributed.</summary>
    private void LogNormalization(ReaderChapter chapter, GarreLor.Shared.Content.ReaderContentConverter.Result normalized)
    {
        if (PreviewMode)
        {
            if (normalized.HadMarkup || normalized.NormalizedWhitespaceCount > 0)
            {
                Logger.LogDebug(
                    "Story reader PREVIEW normalized story {StoryId} chapter {ChapterId}: hadMarkup={HadMarkup} whitespaceFixups={Count}. " +
                    "Preview renders emit no warning — see StoryReader.LogNormalization.",
                    StoryId, chapter.ChapterId, normalized.HadMarkup, normalized.NormalizedWhitespaceCount);
            }
            return;
        }
        // HashSet.Add returns false for a chapter already warned about, which limits the warning
        // to once per chapter per component instance. Chapters with a null id are never warned
        // about.
        if (normalized.HadMarkup && chapter.ChapterId is int markupChapterId && _markupLoggedChapters.Add(markupChapterId))
        {
            Logger.LogWarning(
                "Story reader normalized HTML markup out of story {StoryId} chapter {ChapterId}. " +
                "Chapter content is expected to be plain text for the pre-wrap reader; authored (WYSIWYG) HTML was converted at render time. " +
                "See ReaderContentConverter.",
                StoryId, markupChapterId);
        }
        if (normalized.NormalizedWhitespaceCount > 0 && chapter.ChapterId is int whitespaceChapterId && _whitespaceLoggedChapters.Add(whitespaceChapterId))
        {
            Logger.LogWarning(
                "Story reader rewrote {Count} non-breaking space character(s) in story {StoryId} chapter {ChapterId}. " +
                "These reach the reader as spacing the author never typed and block line wrapping, so pages end short. " +
                "Source is usually a paste into the WYSIWYG editor. Normalization is 1:1, so page-comment anchors are unaffected. " +
                "See ReaderContentConverter.",
                normalized.NormalizedWhitespaceCount, StoryId, whitespaceChapterId);
        }
    }

    /// <summary>One run of chapter text, tagged when it is a ***
    /// scene-break marker line (the reader styles those runs as an ornament).</summary>
    internal readonly record struct PageTextPart(string Text, bool IsSceneBreak);

    /// <summary>
    /// Splits chapter text at <c>***</c> marker lines (the scene-break
    /// convention, <see cref="GarreLor.Shared.Content.SceneBreak.IsMarkerLine"/>)
    /// into one <see cref="PageTextPart"/> per piece, tagging the marker pieces so
    /// the render can style them as a divider. Only the marker lines themselves are
    /// tagged; surrounding prose — including the newlines around the decoration —
    /// stays plain text. Text without a marker (the common case) returns a single
    /// part, so the fast path skips the per-line scan entirely. Called on every
    /// per-page render, hence the char scans instead of <c>Split</c>/<c>Trim</c>,
    /// which would allocate a fresh string per line and per piece.
    /// </summary>
    internal static IReadOnlyList<PageTextPart> PageTextParts(string text)
    {
        // Empty or null text gives an empty list, and the render then adds no text nodes.
        var parts = new List<PageTextPart>();
        if (string.IsNullOrEmpty(text)) return parts;

        // No marker anywhere → plain text, skip the scan. Case-sensitive on purpose:
        // the marker convention is literal '***'.
        if (!text.Contains("***", StringComparison.Ordinal))
        {
            parts.Add(new PageTextPart(text, false));
            return parts;
        }

        int textStart = 0, lineStart = 0;
        // Using <= also visits the empty final line after a trailing '\n'. The loop ends once
        // lineStart passes text.Length, which is lineEnd + 1 when no newline is left.
        while (lineStart <= text.Length)
        {
            int lineEnd = text.IndexOf('\n', lineStart);
            if (lineEnd < 0) lineEnd = text.Length;
            // A trailing '\r' is excluded from the tested line, so CRLF marker lines are still
            // recognised.
            int content = lineEnd > lineStart && text[lineEnd - 1] == '\r' ? lineEnd - 1 : lineEnd;

            if (GarreLor.Shared.Content.SceneBreak.IsMarkerLine(text.AsSpan(lineStart, content - lineStart)))
            {
                // For "a\n***\r\nb" this gives "a\n", then the marker "***", then "\r\nb": the
                // line break after a marker stays in the following plain part.
                if (lineStart > textStart) parts.Add(new PageTextPart(text[textStart..lineStart], false));
                parts.Add(new PageTextPart(text[lineStart..content], true));
                // Resumes at the end of the marker content, not at lineEnd, so the CR/LF after the
                // marker is kept as plain text rather than dropped.
                textStart = content;
            }

            lineStart = lineEnd + 1;
        }

        // Any prose after the last marker, including its leading line break, becomes the final
        // plain part.
        if (textStart < text.Length) parts.Add(new PageTextPart(text[textStart..], false));
        return parts;
    }

    /// <summary>
    /// Renders page text as text nodes, wrapping scene-break marker lines in
    /// the <c>.story-reader__scene-break</c> divider span.
    /// </summary>
    private RenderFragment RenderPageText(string text) => builder =>
    {
        // Sequence numbers are local to this fragment, so counting up per part does not clash with
        // the parent's fixed numbers.
        int seq = 0;
        foreach (var part in PageTextParts(text))
        {
            if (part.IsSceneBreak)
            {
                builder.OpenElement(seq++, "span");
                builder.AddAttribute(seq++, "class", "story-reader__scene-break");
                builder.AddAttribute(seq++, "role", "separator");
                builder.AddAttribute(seq++, "aria-label", L["Component_SceneBreak"].Value);
                builder.AddAttribute(seq++, "data-testid", "reader-scene-break");
                builder.AddContent(seq++, part.Text);
                builder.CloseElement();
            }
            else
            {
                builder.AddContent(seq++, part.Text);
            }
        }
    };

    /// <summary>Page capacity in chars for every page except a titled chapter's first.</summary>
    internal const int CharsPerPage = 1800;

    /// <summary>Page capacity in chars for a chapter's first page when it
    /// carries the chapter title header.</summary>
    internal const int CharsFirstPageOfChapter = 1400;

    /// <summary>One reader page slice: its text plus its start offset in the
    /// normalized chapter content.</summary>
    internal readonly record struct PageSlice(string Text, int StartOffset);

    /// <summary>
    /// Greedy "split at whitespace boundary near N" — picks the LAST whitespace at
    /// or before the page capacity so the page never grows past the line budget.
    /// Determinism is load-bearing: it is both the render and the
    /// page-comment anchor oracle.
    /// </summary>
    internal static List<PageSlice> SplitIntoPages(string content, bool hasTitle)
    {
        var pages = new List<PageSlice>();
        // Empty content yields no pages, so the chapter adds nothing to _pages.
        if (content.Length == 0) return pages;

        bool firstPage = true;

        // Track the slice's start in the CONTENT (not the remainder), including
        // the leading whitespace PageContentStart drops, so offsets line up with
        // chapter search match offsets.
        int sliceStart = PageContentStart(content, false);
        var remainder = content[sliceStart..];
        while (remainder.Length > 0)
        {
            // The reduced capacity applies only to a titled chapter's first page. E.g. 3000 chars
            // with a title split roughly into 1400 + 1600.
            int capacity = firstPage && hasTitle ? CharsFirstPageOfChapter : CharsPerPage;
            // A remainder that fits goes on one page with no trimming at the end.
            if (remainder.Length <= capacity)
            {
                pages.Add(new PageSlice(remainder, sliceStart));
                break;
            }

            // Because remainder.Length > capacity, the scan starts exactly at index capacity. A
            // space there gives a slice of exactly capacity chars, e.g. 1800.
            int cut = LastWhitespaceIndex(remainder, capacity);
            // Hard break when no whitespace at all fits the page — rare
            // (single word longer than the page capacity).
            if (cut <= 0) cut = capacity;

            // NEVER end a page on a *** marker line: the marker renders as a
            // scene-break divider and the line after it is a fresh start, so a
            // trailing marker is pure dead space before the cut. The marker line
            // and the blank run before it carry over to the next page.
            cut = AvoidTrailingSceneBreak(remainder, cut);

            // StartOffset is the slice's position in the normalized chapter content, which comment
            // anchors and search offsets rely on.
            pages.Add(new PageSlice(remainder[..cut], sliceStart));
            // The whitespace we split on belongs to the next page's leading trim.
            remainder = remainder[cut..];
            // Offsets advance by both the cut and the trimmed whitespace, so every slice's
            // StartOffset stays absolute. Example: cut 1795, then 1 trimmed space, gives a next
            // start of 1796.
            sliceStart += cut;

            // Next page opens with clean text: trim the leading whitespace run
            // (see PageContentStart).
            int contentStart = PageContentStart(remainder, afterPageCut: true);
            remainder = remainder[contentStart..];
            sliceStart += contentStart;

            // From the second page on it's no longer "first page of chapter".
            firstPage = false;
        }
        return pages;
    }

    /// <summary>
    /// How many leading chars of <paramref name="text"/> to drop before a page's text.
    ///
    /// When the leading whitespace run contains a line break, everything up to and
    /// including its LAST line break is dropped, so indentation on the first text
    /// line survives.
    ///
    /// Without a line break in the run, top-of-chapter text (afterPageCut == false)
    /// keeps its leading whitespace, while text after a page cut drops all of it.
    /// </summary>
    internal static int PageContentStart(string text, bool afterPageCut)
    {
        int i = 0;
        int lastNewline = -1;
        while (i < text.Length && char.IsWhiteSpace(text[i]))
        {
            // '\r' counts too, so "\r\n" and a lone '\r' both mark a line break in the run.
            if (text[i] is '\n' or '\r') lastNewline = i;
            i++;
        }
        if (lastNewline >= 0) return lastNewline + 1;
        // Whitespace-only text returns its full length after a cut, which empties the remainder
        // and ends the pager loop.
        return afterPageCut ? i : 0;
    }

    /// <summary>Index of the last whitespace character at or before
    /// <paramref name="limit"/>, or -1 when none exists there.</summary>
    internal static int LastWhitespaceIndex(string text, int limit)
    {
        // The limit is capped at the last index, so a limit past the end cannot index out of
        // range.
        for (int j = Math.Min(limit, text.Length - 1); j >= 0; j--)
            if (char.IsWhiteSpace(text[j])) return j;
        return -1;
    }

    /// <summary>Backs a page cut off any trailing *** marker line
    /// (plus the whitespace run right before it), so a page never ends on a
    /// scene-break divider with dead space after it. Returns
    /// <paramref name="cutPoint"/> unchanged when there is no trailing marker
    /// line, or when the fix would strand the whole remainder on an empty
    /// page. The result is always &gt; 0: position 0 begins with content, and
    /// the strand check rejects cuts that would collapse onto it.</summary>
    internal static int AvoidTrailingSceneBreak(string text, int cutPoint)
    {
        int end = cutPoint;
        while (end > 0 && char.IsWhiteSpace(text[end - 1])) end--;
        int lineStart = end;
        while (lineStart > 0 && text[lineStart - 1] is not ('\n' or '\r')) lineStart--;
        // A marker on the first line (lineStart 0) is left alone, since backing off would leave
        // the page empty.
        if (lineStart == 0 || !SceneBreak.IsMarkerLine(text.AsSpan(lineStart, end - lineStart)))
            return cutPoint;
        // Back off the marker line and the blank run before it so both carry
        // to the next page. If that back-off has no room left, we can't
        // help — leave the cut.
        int backed = lineStart;
        while (backed > 0 && char.IsWhiteSpace(text[backed - 1])) backed--;
        // If only whitespace comes before the marker line, backing off would reach 0 and yield an
        // empty page, so the original cut is kept.
        if (backed <= 0) return cutPoint;
        return backed;
    }

    /// Defensive cap on the pager — a misconfigured nav control or a rogue keyboard
    /// event can't push the reader below the first page.
    private async Task GoPrev()
    {
        // On page 1 this only brings the dismissed leaf back; the page number never drops below 1.
        if (_activePage <= 1)
        {
            // De-hide the dedication leaf so the user can step back to it
            // (mirrors how GoNext dismisses the leaf before advancing).
            if (HasDedicationLeaf && _dedicationLeafDismissed)
            {
                _dedicationLeafDismissed = false;
            }
            return;
        }

        int target = _activePage - 1;
        await SetPage(target);

        // Re-landing on page 1 re-reveals the dedication leaf so the reader can
        // explicitly dismiss it and continue into chapter text — mirrors the
        // forward-flip dismissal in GoNext.
        if (target == 1)
        {
            _dedicationLeafDismissed = false;
        }
    }

    private async Task GoNext()
    {
        // Dedication-leaf first-step flow: from page 1 (when the leaf is
        // shown), the only way to advance is to hide the leaf and reveal
        // the actual chapter content. The leaf doesn't represent a real
        // renderable page, so it short-circuits the normal page-count
        // boundary check.
        if (IsDedicationLeafVisible)
        {
            _dedicationLeafDismissed = true;
            return;
        }

        // The last page is a hard stop; forward turns there never count toward the ad cadence.
        if (_activePage >= _pages.Count) return;

        // Re-entrancy guard: while the interstitial is open, another forward
        // turn would arm a second reader ad. GoPrev stays unguarded —
        // recovering from a bad state via "back" is safer than refusing the navigation.
        if (_adOpen) return;

        int target = _activePage + 1;
        // AdsEnabled is the per-story gate; EffectiveInterstitialEnabled is
        // the runtime kill switch. The cadence counter only advances when
        // both allow an interstitial.
        if (!PreviewMode
            && AdsEnabled
            && EffectiveInterstitialEnabled
            && _interstitialCadence.RecordForwardTurn(EffectivePagesBetweenInterstitials))
        {
            ArmInterstitial(target);
            // The page does not change here; HandleAdClosedAsync makes the pending turn.
            return;
        }
        await SetPage(target);
    }

    /// <summary>Arm the rendered interstitial for a pending page turn. The page
    /// turn completes once the ad closes (see <see cref="HandleAdClosedAsync"/>).</summary>
    private void ArmInterstitial(int target)
    {
        _pendingPage = target;
        _adOpen = true;
        // Explicit re-render, because calls from JS reach this without a Blazor UI event and would
        // not repaint the opened ad.
        StateHasChanged();
    }

    private bool _adOpen;
    private int? _pendingPage;

    [Microsoft.AspNetCore.Components.Inject] private Services.IAdsRuntimeConfigState AdsRuntimeConfigState { get; set; } = default!;
    private bool EffectiveInterstitialEnabled => AdsRuntimeConfigState.Current?.ReaderInterstitialEnabled ?? true;
    // Counts forward page-turns; prev navigation is never counted.
    private readonly GarreLor.Ads.Abstractions.ReaderInterstitialCadence _interstitialCadence = new();

    private async Task HandleAdClosedAsync()
    {
        // The ad flag is cleared before the pending turn, so a turn made on close passes the
        // _adOpen guard in GoNext.
        _adOpen = false;
        if (_pendingPage is int target)
        {
            _pendingPage = null;
            await SetPage(target);
        }
        else
        {
            // Without a pending page nothing else re-renders, so the closed state is pushed here.
            StateHasChanged();
        }
    }

    private async Task SetPage(int page)
    {
        // Highlight ranges are page-local, so they are cleared before the page changes under them.
        await ClearHighlightAsync();
        _activePage = page;
        // surface the newly-active chapter so parents reacting to page
        // changes (e.g. StoryReadingPage's "Komentiraj poglavlje" anchor)
        // see it without having to wait for a separate event.
        await EmitCurrentChapterIfChangedAsync(page);
        await OnPageChanged.InvokeAsync(page);
    }

    private int? _previousChapterIdEmitted;
    private ReaderPageContext? _lastPageContextEmitted;

    /// <summary>Takes the <see cref="ReaderPage.ChapterId"/> of
    /// <paramref name="page"/> (defaults to <see cref="_activePage"/>, clamped
    /// to the page range) and emits <see cref="OnCurrentChapterChanged"/> only
    /// if the value changed since the last emit.
    /// <para>
    /// Also emits the active page's context (chapter id + global start offset
    /// + length) via <see cref="OnActivePageContextChanged"/> whenever it
    /// changes — drives the per-page (PageRange) comment composer.
    /// </para></summary>
    private async Task EmitCurrentChapterIfChangedAsync(int? page = null)
    {
        if (_pages.Count == 0) return;
        // Clamped again so a stale or out-of-range page argument still picks a real page.
        int idx = Math.Clamp(page ?? _activePage, 1, _pages.Count) - 1;
        int? chapterId = _pages[idx].ChapterId;

        if (chapterId != _previousChapterIdEmitted)
        {
            _previousChapterIdEmitted = chapterId;
            await OnCurrentChapterChanged.InvokeAsync(chapterId);
        }

        var current = _pages[idx];
        var pageCtx = new ReaderPageContext(current.ChapterId, current.StartOffset, current.Text.Length);
        // For chapter 7 at offset 3600 with a 1795-char page, the context is (7, 3600, 1795). It
        // is re-emitted only when one of these differs from the last emit.
        if (!Equals(pageCtx, _lastPageContextEmitted))
        {
            _lastPageContextEmitted = pageCtx;
            await OnActivePageContextChanged.InvokeAsync(pageCtx);
        }
    }

    /// <summary>Page-local text-metadata record. The <c>_pages</c> list is built fresh
    /// on every paginate (story content change), so structural equality is enough —
    /// no need for a generation key.</summary>
    private sealed record ReaderPage(string? ChapterTitle, string Text, int? ChapterId, int StartOffset);

    // ----- JS-callable navigation endpoints (Windows keyboard / trackpad-swipe bubbling) -----

    [JSInvokable]
    public Task OnPrevFromJs() =>
        GarreLor.App.Shared.Services.JsCallbackGuard.RunAsync(Logger, nameof(OnPrevFromJs),
            () => RunAndRenderAsync(GoPrev));

    [JSInvokable]
    public Task OnNextFromJs() =>
        GarreLor.App.Shared.Services.JsCallbackGuard.RunAsync(Logger, nameof(OnNextFromJs),
            () => RunAndRenderAsync(GoNext));

    /// <summary>
    /// JS callbacks are not Blazor UI events, so they are marshalled onto the renderer with
    /// InvokeAsync and re-render explicitly.
    /// </summary>
    private Task RunAndRenderAsync(Func<Task> handler) =>
        InvokeAsync(async () =>
        {
            await handler();
            StateHasChanged();
        });

    [JSInvokable]
    public Task OnTextSelectedFromJs(string text, int start, int end) =>
        GarreLor.App.Shared.Services.JsCallbackGuard.RunAsync(Logger, nameof(OnTextSelectedFromJs),
            () => OnTextSelected.InvokeAsync(new SelectedTextInfo(text, start, end)),
            context: $"selection length={text?.Length ?? 0} start={start} end={end}");

    /// <summary>
    /// Highlight a character-range inside the active page's content without
    /// re-rendering the page. Used by page-anchored comments to make the
    /// commented snippet visually obvious until the user navigates away.
    /// No-op when readerSelection.js hasn't loaded (e.g. PreviewMode, where the JS bridge isn't registered).
    /// </summary>
    public async Task HighlightAsync(int pageLocalStart, int pageLocalEnd)
    {
        // Without the selection module there is nothing to highlight, which also covers preview
        // and failed imports.
        if (_selectionModule is null) return;
        try
        {
            await _selectionModule.InvokeVoidAsync("highlightRange", _contentEl, pageLocalStart, pageLocalEnd);
        }
        catch (JSException) { /* ignore */ }
        catch (InvalidOperationException) { /* ignore */ }
        catch (JSDisconnectedException) { /* ignore */ }
    }

    /// <summary>Removes any active highlight, restoring the page's original text nodes.</summary>
    public async Task ClearHighlightAsync()
    {
        // Also called from SetPage and repagination, so it must stay a silent no-op when the
        // module is absent or the JS realm is gone.
        if (_selectionModule is null) return;
        try { await _selectionModule.InvokeVoidAsync("clearHighlight", _contentEl); }
        catch (JSException) { /* ignore */ }
        catch (InvalidOperationException) { /* ignore */ }
        catch (JSDisconnectedException) { /* ignore */ }
    }
}
