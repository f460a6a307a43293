/*
 * Shows one help article inside a native dialog element, fetching it from the API when the modal
 * turns visible and then rendering a skeleton, a fallback that links to the help centre, or the
 * article body. OnParametersSetAsync decides whether to fetch, using the previous visibility and
 * the last fetched slug. OnAfterRenderAsync then keeps the browser dialog in step with IsVisible
 * through JS interop, with _modalOpen recording what was last applied. The close button, backdrop
 * clicks and the dialog's own close event all end in OnClose, so the parent owns visibility. Each
 * completed fetch reports its title upward.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using GarreLor.App.Shared.Markup;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs.Support;

namespace GarreLor.App.Shared.Components.Help;

/// <summary>
/// Lazy-loaded readable-help modal. When visible for a new slug, fetches the
/// slim article body via <see cref="IGarreLorApiClient.GetHelpArticleAsync"/>.
/// Native HTML <c>dialog</c>, opened and closed through the
/// <c>garrelorDialog</c> JS helpers.
/// </summary>
public class HelpArticleModal : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Starts true so the first visible render shows the skeleton, not the fallback, before any
    /// fetch has finished.
    /// </summary>
    private bool _loading = true;
    private ElementReference _dialogRef;
    /// <summary>
    /// Whether the browser dialog was last shown, so show and close interop run only when the state
    /// must change rather than after every render.
    /// </summary>
    private bool _modalOpen;
    /// <summary>
    /// IsVisible from the previous parameter set; loads are only considered on the false-to-true
    /// edge.
    /// </summary>
    private bool _wasVisible;
    private HelpArticleDto? _article;
    /// <summary>
    /// Slug of the last fetch started; a reopen for the same slug with a loaded article reuses it
    /// instead of fetching.
    /// </summary>
    private string? _fetchedSlug;

    [Inject] private IServiceProvider Services { get; set; } = null!;

    /// <summary>Article slug to load when the modal is visible.</summary>
    [Parameter, EditorRequired] public string Slug { get; set; } = string.Empty;

    /// <summary>
    /// True while the modal content should be shown. Reopening for the same
    /// slug reuses the already loaded article instead of fetching it again.
    /// </summary>
    [Parameter] public bool IsVisible { get; set; }

    /// <summary>
    /// Fires after the modal requests a dismiss (backdrop, Escape, or the
    /// close button). Parents flip <see cref="IsVisible"/> off.
    /// </summary>
    [Parameter] public EventCallback OnClose { get; set; }

    /// <summary>
    /// Reports the loaded article title so <c>HelpHint</c> can give its icon
    /// button a specific accessible name. Null when the
    /// load resolves to the hint-only fallback.
    /// </summary>
    [Parameter] public EventCallback<string?> OnArticleTitleResolved { get; set; }

    [Inject] private IGarreLorApiClient ApiClient { get; set; } = null!;
    [Inject] private IStringLocalizer<ComponentsResource> L { get; set; } = null!;
    [Inject] private ILogger<HelpArticleModal> Logger { get; set; } = null!;
    [Inject] private IJSRuntime JS { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "dialog");
        builder.AddAttribute(1, "class", "help-article-modal-native");
        builder.AddAttribute(2, "aria-labelledby", "help-article-modal-title");
        // The dialog's native close event, for example from Escape, goes through HandleNativeClose
        // so the parent hears of dismissals that bypass this component's buttons.
        builder.AddAttribute(3, "onclose", EventCallback.Factory.Create<EventArgs>(this, HandleNativeClose));
        // The content div below stops click propagation, so only clicks on the dialog element
        // itself, outside the content, reach this close request.
        builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleBackdropClick));
        builder.AddAttribute(5, "b-6cwt1webbk");
        // The reference exists only after a render, which is why show and close are called from
        // OnAfterRenderAsync.
        builder.AddElementReferenceCapture(6, value => _dialogRef = value);
        // The dialog element is always rendered so its captured reference stays usable; only its
        // content depends on IsVisible.
        if (IsVisible)
        {
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "help-article-modal");
            // Without this, any click inside the article would bubble to the dialog's onclick and
            // close the modal.
            builder.AddEventStopPropagationAttribute(9, "onclick", true);
            builder.AddAttribute(10, "b-6cwt1webbk");
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "help-article-modal__header");
            builder.AddAttribute(13, "b-6cwt1webbk");
            builder.OpenElement(14, "h2");
            builder.AddAttribute(15, "class", "help-article-modal__title");
            builder.AddAttribute(16, "id", "help-article-modal-title");
            builder.AddAttribute(17, "b-6cwt1webbk");
            // Until an article loads, and after a failed load, the heading shows the fallback
            // title, so aria-labelledby always points at text.
            builder.AddContent(18, _article?.Title ?? L["HelpArticleModal_FallbackTitle"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(19, "\r\n                ");
            builder.OpenElement(20, "button");
            builder.AddAttribute(21, "type", "button");
            builder.AddAttribute(22, "class", "help-article-modal__close");
            builder.AddAttribute(23, "aria-label", L["HelpArticleModal_Close"].Value);
            builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RequestCloseAsync));
            builder.AddAttribute(25, "b-6cwt1webbk");
            builder.AddMarkupContent(26, "<span aria-hidden=\"true\" b-6cwt1webbk>&times;</span>");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(27, "\r\n\r\n            ");
            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "help-article-modal__body");
            builder.AddAttribute(30, "b-6cwt1webbk");
            // Three body states: fetch pending, no article (the API returned null or threw), or
            // the loaded article.
            if (_loading)
            {
                builder.OpenComponent<LoadingSkeleton>(31);
                builder.AddComponentParameter(32, "Variant", "text");
                builder.AddComponentParameter(33, "Count", 4);
                builder.CloseComponent();
            }
            else if (_article == null)
            {
                builder.OpenElement(34, "div");
                builder.AddAttribute(35, "class", "help-article-modal__fallback");
                builder.AddAttribute(36, "data-testid", "help-modal-fallback");
                builder.AddAttribute(37, "b-6cwt1webbk");
                builder.OpenComponent<EmptyState>(38);
                builder.AddComponentParameter(39, "Title", L["HelpArticleModal_FallbackTitle"].Value);
                builder.AddComponentParameter(40, "Description", L["HelpArticleModal_FallbackBody"].Value);
                RenderFragment action = actionBuilder =>
                {
                    actionBuilder.OpenElement(42, "a");
                    actionBuilder.AddAttribute(43, "class", "os-btn os-btn-primary");
                    actionBuilder.AddAttribute(44, "href", "/help");
                    actionBuilder.AddAttribute(45, "b-6cwt1webbk");
                    actionBuilder.AddContent(46, L["HelpArticleModal_FallbackLink"].Value);
                    actionBuilder.CloseElement();
                };
                builder.AddComponentParameter(41, "Action", action);
                builder.CloseComponent();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(47, "div");
                builder.AddAttribute(48, "class", "os-prose help-article-modal__prose");
                builder.AddAttribute(49, "b-6cwt1webbk");
                // The body HTML is emitted as raw markup, not encoded text, after
                // InAppLink.OpenInternalLinksInNewTab rewrites its internal links.
                builder.AddContent(50, (MarkupString)InAppLink.OpenInternalLinksInNewTab(_article.BodyHtml, Services));
                builder.CloseElement();
            }
            builder.CloseElement();
            // The footer link appears only when an article loaded; the fallback already carries
            // its own link to /help.
            if (_article != null)
            {
                builder.OpenElement(51, "div");
                builder.AddAttribute(52, "class", "help-article-modal__footer");
                builder.AddAttribute(53, "b-6cwt1webbk");
                builder.OpenElement(54, "a");
                builder.AddAttribute(55, "class", "help-article-modal__cta");
                builder.AddAttribute(56, "href", "/help/articles/" + Slug);
                builder.AddAttribute(57, "target", InAppLink.NewTabTarget(Services));
                builder.AddAttribute(58, "rel", "noopener");
                builder.AddAttribute(59, "b-6cwt1webbk");
                builder.AddContent(60, L["HelpArticleModal_OpenInHelpCentre"].Value);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    protected override async Task OnParametersSetAsync()
    {
        // Trace: first open for "a" gives visible, not previously visible, and null != "a", so it
        // loads. Hiding sets _wasVisible false without loading. Reopening "a" after a success
        // skips the fetch; reopening after a failed fetch loads again because _article is null.
        // While the modal stays visible no load starts, even if Slug changes.
        var shouldLoad = IsVisible && !_wasVisible && (_fetchedSlug != Slug || _article == null);
        // Recorded before any await, so a parameter set arriving during the fetch no longer sees
        // the false-to-true edge.
        _wasVisible = IsVisible;

        if (shouldLoad)
        {
            var requestedSlug = Slug;
            _loading = true;
            _article = null;
            // Set before the fetch so a later reopen compares against the slug actually requested.
            _fetchedSlug = requestedSlug;

            HelpArticleDto? fetched;
            try
            {
                // Any exception is logged and treated like a missing article, which leads to the
                // fallback.
                fetched = await ApiClient.GetHelpArticleAsync(requestedSlug);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "HelpArticleModal: unexpected error loading slug {Slug}", requestedSlug);
                fetched = null;
            }

            // If Slug changed during the await, the result is discarded and _loading and _article
            // keep the values set before the fetch.
            if (requestedSlug == Slug)
            {
                _article = fetched;
                _loading = false;
                // Null on failure; HelpHint uses this to choose its button label.
                await OnArticleTitleResolved.InvokeAsync(fetched?.Title);
            }
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // _modalOpen is set only after show succeeds, so a failed interop call is retried after
        // the next render.
        if (IsVisible && !_modalOpen)
        {
            try
            {
                await JS.InvokeVoidAsync("garrelorDialog.show", _dialogRef);
                _modalOpen = true;
            }
            catch (JSException ex)
            {
                Logger.LogWarning(ex, "HelpArticleModal: garrelorDialog.show interop failed.");
            }
        }
        else if (!IsVisible && _modalOpen)
        {
            try
            {
                await JS.InvokeVoidAsync("garrelorDialog.close", _dialogRef);
            }
            catch (JSException)
            {
                // Component may already be disposed.
            }

            // Cleared even when close threw, so the close is not retried on later renders.
            _modalOpen = false;
        }
    }

    private async Task HandleNativeClose()
    {
        // A native close means the browser dialog is already shut, so the next visible render must
        // call show again.
        _modalOpen = false;
        // OnClose fires only while the parent still has the modal visible, which avoids a second
        // notification when the parent already hid it.
        if (IsVisible)
        {
            await OnClose.InvokeAsync();
        }
    }

    private Task HandleBackdropClick() => RequestCloseAsync();

    private async Task RequestCloseAsync()
    {
        await OnClose.InvokeAsync();
    }

    public async ValueTask DisposeAsync()
    {
        // Only an open dialog is closed; any failure is ignored because the JS runtime may already
        // be gone.
        if (_modalOpen)
        {
            try
            {
                await JS.InvokeVoidAsync("garrelorDialog.close", _dialogRef);
            }
            catch
            {
                // Circuit teardown.
            }
        }
    }
}
