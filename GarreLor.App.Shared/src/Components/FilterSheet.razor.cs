using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using GarreLor.App.Shared.Resources;

namespace GarreLor.App.Shared.Components;

/// <summary>
/// Modal panel for picking filters on a list page.
///
/// Built on top of the native HTML5 <c>&lt;dialog&gt;</c> element, opened and
/// closed through the <c>garrelorDialog</c> JS shim. The sheet renders a
/// header with an optional title and a close button, the caller's content as
/// its body, and an apply button in the footer.
///
/// Usage:
/// <code>
/// &lt;button class="os-btn os-btn-glass" @onclick="_ => filterSheet.ShowAsync()"&gt;
///     Filter
/// &lt;/button&gt;
///
/// &lt;FilterSheet @ref="filterSheet" Title="Filters" OnApply="HandleApply"&gt;
///     &lt;!-- 3-button group, etc. --&gt;
/// &lt;/FilterSheet&gt;
/// </code>
/// </summary>
public class FilterSheet : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Captured by the render tree when the dialog element is created, so it is only usable after
    /// the first render; ShowAsync called earlier would pass an empty reference to the shim.
    /// </summary>
    private ElementReference _dialogRef;
    /// <summary>
    /// Tracks whether this component believes the dialog is open; it gates every interop call so
    /// show and close are each sent at most once per open cycle.
    /// </summary>
    private bool _modalOpen;

    [Parameter] public string? Title { get; set; }
    [Parameter] public string TitleId { get; set; } = "filter-sheet-title";
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public string? ApplyLabel { get; set; }
    [Parameter] public EventCallback OnApply { get; set; }
    [Parameter] public EventCallback OnClosed { get; set; }

    [Inject] private IStringLocalizer<ComponentsResource> L { get; set; } = default!;
    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private ILogger<FilterSheet> Logger { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "dialog");
        builder.AddAttribute(1, "class", "filter-sheet");
        // The attribute is emitted only when a title exists, because pointing aria-labelledby at
        // an id with no element would leave the dialog unnamed.
        builder.AddMultipleAttributes(2, GetAriaLabelledBy());
        // The native close event fires for Escape and for closes made through the shim, so this
        // handler also runs after CloseAsync and HandleApply.
        builder.AddAttribute(3, "onclose", EventCallback.Factory.Create(this, HandleNativeClose));
        builder.AddElementReferenceCapture(4, value => _dialogRef = value);

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "filter-sheet__header");
        if (!string.IsNullOrEmpty(Title))
        {
            builder.OpenElement(7, "h2");
            builder.AddAttribute(8, "class", "filter-sheet__title");
            builder.AddAttribute(9, "id", TitleId);
            builder.AddContent(10, Title);
            builder.CloseElement();
        }
        builder.OpenElement(11, "button");
        builder.AddAttribute(12, "type", "button");
        builder.AddAttribute(13, "class", "filter-sheet__close");
        builder.AddAttribute(14, "aria-label", (string)L["FilterSheet_Close"]);
        builder.AddAttribute(15, "onclick", EventCallback.Factory.Create(this, CloseAsync));
        builder.AddMarkupContent(16, "<span aria-hidden=\"true\">&times;</span>");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "filter-sheet__body");
        builder.AddContent(19, ChildContent);
        builder.CloseElement();

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "filter-sheet__footer");
        builder.OpenElement(22, "button");
        builder.AddAttribute(23, "type", "button");
        builder.AddAttribute(24, "class", "filter-sheet__apply os-btn os-btn-primary os-btn-block");
        builder.AddAttribute(25, "onclick", EventCallback.Factory.Create(this, HandleApply));
        builder.AddContent(26, ApplyLabel ?? (string)L["FilterSheet_Apply"]);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Returns an empty dictionary rather than null so the splat adds nothing when there is no
    /// title.
    /// </summary>
    private IReadOnlyDictionary<string, object> GetAriaLabelledBy()
    {
        if (string.IsNullOrEmpty(Title))
        {
            return new Dictionary<string, object>();
        }
        return new Dictionary<string, object>
        {
            ["aria-labelledby"] = TitleId ?? "filter-sheet-title"
        };
    }

    public async Task ShowAsync()
    {
        if (_modalOpen)
        {
            return;
        }

        try
        {
            await JS.InvokeVoidAsync("garrelorDialog.show", _dialogRef);
            // Set only after the interop call succeeds; if show throws, the flag stays false so a
            // later ShowAsync can retry.
            _modalOpen = true;
        }
        catch (JSException ex)
        {
            Logger.LogWarning(ex, "FilterSheet: garrelorDialog.show interop failed.");
        }
    }

    public async Task CloseAsync()
    {
        if (!_modalOpen)
        {
            return;
        }

        try
        {
            await JS.InvokeVoidAsync("garrelorDialog.close", _dialogRef);
        }
        catch (JSException)
        {
            // Tolerated; the flag is reset regardless.
        }
        // Cleared even when close fails, so a broken shim cannot leave the sheet believing it is
        // stuck open.
        _modalOpen = false;
    }

    private async Task HandleApply()
    {
        // The callback runs before the sheet closes, so the caller can read the filter state while
        // the dialog is still open; if it throws, the sheet stays open.
        await OnApply.InvokeAsync();
        await CloseAsync();
    }

    private async Task HandleNativeClose()
    {
        // The dialog closed for some other reason (Escape key, etc.) — keep
        // our flag in sync without raising another interop call.
        _modalOpen = false;
        // Raised for every close, including ones that start from the close button or apply, not
        // only for Escape.
        await OnClosed.InvokeAsync();
    }

    public async ValueTask DisposeAsync()
    {
        // Skipped when the flag says closed, so disposal after a native close makes no interop
        // call.
        if (_modalOpen)
        {
            try
            {
                // The catch below takes every exception type, since the JS runtime may already be
                // gone during teardown.
                await JS.InvokeVoidAsync("garrelorDialog.close", _dialogRef);
            }
            catch
            {
                // best-effort
            }
        }
    }
}
