using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs;
using GarreLor.Shared.DTOs.Reader;

namespace GarreLor.App.Shared.Layout;

/// <summary>
/// Shell of the reader pages (read, read-along): a top bar with the way back to the story, the
/// story title and the reader's side panels (chapters, page comments, customization, reader settings). The page
/// finds the layout as a cascading value, pushes the story's state into it and calls
/// <see cref="NotifyStateChanged"/>; the layout hands panel events back through the handlers.
/// </summary>
public class ReaderLayout : LayoutComponentBase
{
    [Inject] private IStringLocalizer<ComponentsResource> L { get; set; } = default!;

    private enum Panel { None, Chapters, Comments, Customize, Settings }

    private Panel _openPanel;
    private PageCommentsPanel? _commentsPanel;
    private PendingQuote? _pendingQuote;

    /// <summary>Where the back button goes: the story detail page of the story being read.</summary>
    internal string _backHref = "/";

    public string? Title { get; set; }
    public IReadOnlyList<ChapterDto> Chapters { get; set; } = Array.Empty<ChapterDto>();
    public int StoryAuthorId { get; set; }
    public bool IsSerialized { get; set; }
    public int StoryId { get; set; }
    public string? StorySlug { get; set; }
    public int CurrentPage { get; set; }
    public int TotalPages { get; set; }
    public int? CurrentChapterId { get; set; }

    /// <summary>The page on screen; the comments panel filters its threads to it.</summary>
    public ReaderPageContext? PageContext { get; set; }

    /// <summary>Whether the customize panel is offered (the reader turns it off when not allowed).</summary>
    public bool CanCustomize { get; set; }

    /// <summary>Chapter chosen in the chapters panel → the 1-based reader page it starts on.</summary>
    public Action<int>? NavigateToInstalmentHandler { get; set; }
    public Func<QuoteHighlightRequest, Task>? QuoteFocusHandler { get; set; }
    public Func<Task>? QuoteBlurHandler { get; set; }
    public Func<IReadOnlyList<OrnamentPlacementDto>, Task>? PlacementsChangedHandler { get; set; }

    /// <summary>Opens the comments panel (closing any other panel).</summary>
    public void OpenComments()
    {
        _openPanel = Panel.Comments;
        NotifyStateChanged();
    }

    /// <summary>Hands a captured quote to the comments panel, opened by <see cref="OpenComments"/>.</summary>
    public void SetPendingQuoteOnPanel(PendingQuote quote)
    {
        if (_commentsPanel is not null)
        {
            _commentsPanel.SetPendingQuote(quote);
            return;
        }

        // The panel renders after this call; it gets the quote once it exists.
        _pendingQuote = quote;
    }

    /// <summary>
    /// InvokeAsync lets pages call this off the renderer's context; the returned task is not
    /// awaited.
    /// </summary>
    public void NotifyStateChanged() => InvokeAsync(StateHasChanged);

    protected override void OnAfterRender(bool firstRender)
    {
        // The panel reference exists only after the render that mounted it. Clearing the quote
        // hands it over exactly once.
        if (_pendingQuote is not null && _commentsPanel is not null)
        {
            _commentsPanel.SetPendingQuote(_pendingQuote);
            _pendingQuote = null;
        }
    }

    /// <summary>
    /// Pressing the open panel's button closes it. Any other button replaces it, so at most one
    /// panel is open.
    /// </summary>
    private void Toggle(Panel panel) => _openPanel = _openPanel == panel ? Panel.None : panel;

    private void Close() => _openPanel = Panel.None;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<CascadingValue<ReaderLayout>>(0);
        builder.AddComponentParameter(1, "Value", this);
        // The value is fixed, so descendants are not re-rendered through the cascade. State
        // changes reach the layout through NotifyStateChanged.
        builder.AddComponentParameter(2, "IsFixed", true);
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)BuildShell);
        builder.CloseComponent();
    }

    private void BuildShell(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "reader-layout");
        builder.AddAttribute(2, "data-testid", "reader-layout");

        builder.OpenElement(3, "header");
        builder.AddAttribute(4, "class", "reader-layout__topbar");
        builder.OpenElement(5, "a");
        builder.AddAttribute(6, "class", "reader-layout__back");
        builder.AddAttribute(7, "href", _backHref);
        builder.AddAttribute(8, "data-testid", "reader-layout-back");
        builder.AddAttribute(9, "aria-label", L["Reader_Back"].Value);
        builder.AddMarkupContent(10, "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" aria-hidden=\"true\"><path d=\"M19 12H5M12 5l-7 7 7 7\"/></svg>");
        builder.CloseElement();
        builder.OpenElement(11, "h1");
        builder.AddAttribute(12, "class", "reader-layout__title");
        builder.AddAttribute(13, "data-testid", "reader-layout-title");
        builder.AddContent(14, Title);
        builder.CloseElement();
        // The page counter shows only once the page count is known.
        if (TotalPages > 0)
        {
            builder.OpenElement(15, "span");
            builder.AddAttribute(16, "class", "reader-layout__page");
            builder.AddAttribute(17, "data-testid", "reader-layout-page");
            builder.AddContent(18, $"{CurrentPage} / {TotalPages}");
            builder.CloseElement();
        }
        // The Chapters, Comments and Customize buttons use the same conditions as the case guards
        // below. A panel state whose condition no longer holds then renders neither button nor
        // panel.
        AddPanelButton(builder, 20, Panel.Chapters, "reader-layout-chapters-btn", L["Reader_Instalments"].Value, Chapters.Count > 0);
        AddPanelButton(builder, 30, Panel.Comments, "reader-layout-comments-btn", L["Reader_Comments"].Value, Chapters.Count > 0);
        AddPanelButton(builder, 40, Panel.Customize, "reader-layout-customize-btn", L["Reader_Customize_Title"].Value, CanCustomize && StoryId > 0);
        AddPanelButton(builder, 47, Panel.Settings, "reader-layout-settings-btn", L["Component_ReaderSettings_Title"].Value, true);
        builder.CloseElement();

        builder.OpenElement(50, "div");
        builder.AddAttribute(51, "class", "reader-layout__body");
        builder.OpenElement(52, "main");
        builder.AddAttribute(53, "class", "reader-layout__content");
        builder.AddAttribute(54, "id", "main-content");
        // The boundary wraps only the page body, so a page fault still leaves the top bar and
        // panels.
        builder.OpenComponent<AppErrorBoundary>(55);
        builder.AddComponentParameter(56, "Scope", ErrorBoundaryScope.Page);
        builder.AddAttribute(57, "ChildContent", (RenderFragment)(content => content.AddContent(58, Body)));
        builder.CloseComponent();
        builder.CloseElement();

        switch (_openPanel)
        {
            // _openPanel can remain Chapters after the chapter list empties; the guard renders
            // nothing then.
            case Panel.Chapters when Chapters.Count > 0:
                builder.OpenComponent<InstalmentMenuPanel>(60);
                builder.AddComponentParameter(61, "Chapters", Chapters);
                builder.AddComponentParameter(62, "IsSerialized", IsSerialized);
                builder.AddComponentParameter(63, "CurrentChapterId", CurrentChapterId);
                builder.AddComponentParameter(64, "OnClose", EventCallback.Factory.Create(this, Close));
                builder.AddComponentParameter(65, "OnNavigate", EventCallback.Factory.Create<int>(this, page =>
                {
                    // The panel closes before the page is told to navigate, so the next render
                    // shows no panel.
                    Close();
                    NavigateToInstalmentHandler?.Invoke(page);
                }));
                builder.CloseComponent();
                break;
            case Panel.Comments when Chapters.Count > 0:
                builder.OpenComponent<PageCommentsPanel>(70);
                builder.AddComponentParameter(71, "Chapters", Chapters);
                builder.AddComponentParameter(72, "StoryAuthorId", StoryAuthorId);
                builder.AddComponentParameter(73, "PageContext", PageContext);
                builder.AddComponentParameter(74, "OnClose", EventCallback.Factory.Create(this, Close));
                builder.AddComponentParameter(75, "OnQuoteFocus", EventCallback.Factory.Create<QuoteHighlightRequest>(this,
                    request => QuoteFocusHandler?.Invoke(request) ?? Task.CompletedTask));
                builder.AddComponentParameter(76, "OnQuoteBlur", EventCallback.Factory.Create(this,
                    () => QuoteBlurHandler?.Invoke() ?? Task.CompletedTask));
                // SetPendingQuoteOnPanel and OnAfterRender reach the panel through this reference.
                builder.AddComponentReferenceCapture(77, r => _commentsPanel = (PageCommentsPanel)r);
                builder.CloseComponent();
                break;
            case Panel.Customize when CanCustomize && StoryId > 0:
                builder.OpenComponent<ReaderCustomizePanel>(80);
                builder.AddComponentParameter(81, "StoryId", StoryId);
                builder.AddComponentParameter(82, "StorySlug", StorySlug);
                builder.AddComponentParameter(83, "OnClose", EventCallback.Factory.Create(this, Close));
                builder.AddComponentParameter(84, "OnPlacementsChanged", EventCallback.Factory.Create<IReadOnlyList<OrnamentPlacementDto>>(this,
                    placements => PlacementsChangedHandler?.Invoke(placements) ?? Task.CompletedTask));
                builder.CloseComponent();
                break;
        }

        // Mounted while closed too: it loads the reader's saved settings for the first page.
        builder.OpenComponent<ReaderSettingsPopover>(90);
        builder.AddComponentParameter(91, "IsOpen", _openPanel == Panel.Settings);
        builder.AddComponentParameter(92, "OnClose", EventCallback.Factory.Create(this, Close));
        builder.CloseComponent();

        // The reference is dropped whenever the comments panel is not open. A quote set then waits
        // in _pendingQuote until the panel mounts.
        if (_openPanel != Panel.Comments)
        {
            _commentsPanel = null;
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// A button uses sequence numbers seq to seq + 6. A hidden button emits nothing.
    /// </summary>
    private void AddPanelButton(RenderTreeBuilder builder, int seq, Panel panel, string testId, string label, bool shown)
    {
        if (!shown) return;
        builder.OpenElement(seq, "button");
        builder.AddAttribute(seq + 1, "type", "button");
        builder.AddAttribute(seq + 2, "class", _openPanel == panel ? "reader-layout__panel-btn is-active" : "reader-layout__panel-btn");
        builder.AddAttribute(seq + 3, "data-testid", testId);
        builder.AddAttribute(seq + 4, "aria-pressed", _openPanel == panel ? "true" : "false");
        builder.AddAttribute(seq + 5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Toggle(panel)));
        builder.AddContent(seq + 6, label);
        builder.CloseElement();
    }
}
