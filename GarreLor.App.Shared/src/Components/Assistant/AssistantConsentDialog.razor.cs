/*
 * Shows a localized consent prompt inside a native dialog element and reports the answer through
 * OnAccept or OnDecline. Only the dialog's content depends on IsVisible. The dialog itself is
 * opened and closed by JavaScript interop in OnAfterRenderAsync, with _modalOpen recording whether
 * the browser dialog is shown. Closing the dialog natively while still visible is treated as a
 * decline.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using GarreLor.App.Shared.Resources;

namespace GarreLor.App.Shared.Components.Assistant;

/// <summary>
/// AI consent prompt (Option A). Driven by the component's own
/// <see cref="IsVisible"/> parameter (owned and driven by
/// <c>AssistantRouteState</c>), NOT driven directly by the
/// <c>AssistantState.ConsentRequired</c> framework parameter. The
/// modal opens/closes in <see cref="OnAfterRenderAsync"/> once
/// <c>IsVisible</c> flips AND the markup has actually rendered.
/// </summary>
public class AssistantConsentDialog : ComponentBase, IAsyncDisposable
{
    [Inject] private IStringLocalizer<AssistantResource> L { get; set; } = null!;
    [Inject] private IJSRuntime JS { get; set; } = null!;
    [Inject] private ILogger<AssistantConsentDialog> Logger { get; set; } = null!;

    /// <summary>
    /// Whether the consent prompt is shown. Owned and driven by
    /// <c>AssistantRouteState</c>.
    /// </summary>
    [Parameter] public bool IsVisible { get; set; }

    [Parameter] public EventCallback OnAccept { get; set; }
    [Parameter] public EventCallback OnDecline { get; set; }

    // Native <dialog> element.
    private ElementReference _dialogRef;
    /// <summary>
    /// Set only after a successful show. It decides whether a later render, native close or
    /// disposal has a dialog to close.
    /// </summary>
    private bool _modalOpen;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Rendered unconditionally, so the element reference exists before IsVisible first becomes
        // true.
        builder.OpenElement(0, "dialog");
        builder.AddAttribute(1, "class", "assistant-consent-native");
        builder.AddAttribute(2, "aria-labelledby", "assistant-consent-title");
        builder.AddAttribute(3, "aria-describedby", "assistant-consent-body");
        builder.AddAttribute(4, "onclose", EventCallback.Factory.Create<EventArgs>(this, HandleNativeClose));
        builder.AddElementReferenceCapture(6, value => _dialogRef = value);

        if (IsVisible)
        {
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "assistant-consent");
            // Stops clicks on the content panel from propagating to the dialog element and beyond.
            builder.AddEventStopPropagationAttribute(9, "onclick", true);

            builder.OpenElement(11, "h2");
            builder.AddAttribute(12, "class", "assistant-consent__title");
            builder.AddAttribute(13, "id", "assistant-consent-title");
            builder.AddContent(15, L["ConsentTitle"].Value);
            builder.CloseElement();

            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "assistant-consent__body");
            builder.AddAttribute(19, "id", "assistant-consent-body");
            // The consent text is wrapped in MarkupString, so it is inserted as raw HTML rather
            // than encoded text, and any markup in the resource string appears as elements.
            builder.AddContent(21, new MarkupString(L["ConsentBody"].Value));
            builder.CloseElement();

            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "assistant-consent__actions");

            builder.OpenElement(26, "button");
            builder.AddAttribute(27, "type", "button");
            builder.AddAttribute(28, "class", "os-btn os-btn-outline assistant-consent__decline");
            builder.AddAttribute(29, "data-testid", "assistant-consent-decline");
            builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleDecline));
            builder.AddContent(32, L["ConsentDecline"].Value);
            builder.CloseElement();

            builder.OpenElement(34, "button");
            builder.AddAttribute(35, "type", "button");
            builder.AddAttribute(36, "class", "os-btn os-btn-primary assistant-consent__accept");
            builder.AddAttribute(37, "data-testid", "assistant-consent-accept");
            builder.AddAttribute(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleAccept));
            builder.AddContent(40, L["ConsentAccept"].Value);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// The element reference is only usable after rendering, which is why the show and close calls
    /// sit here. Each pass acts only when IsVisible and _modalOpen disagree.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (IsVisible && !_modalOpen)
        {
            try
            {
                await JS.InvokeVoidAsync("garrelorDialog.show", _dialogRef);
                _modalOpen = true;
            }
            catch (JSException ex)
            {
                // Show failures are logged and not rethrown. Because _modalOpen stays false, the
                // show is attempted again on the next render.
                Logger.LogWarning(ex, "AssistantConsentDialog: garrelorDialog.show interop failed.");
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
                // best-effort.
            }
            // Cleared whether or not close succeeded, so the component stops treating the dialog
            // as open.
            _modalOpen = false;
        }
    }

    /// <summary>
    /// These only notify the owner. IsVisible, and so the dialog, changes only when the owner
    /// passes a new value.
    /// </summary>
    private async Task HandleAccept() => await OnAccept.InvokeAsync();
    private async Task HandleDecline() => await OnDecline.InvokeAsync();

    private async Task HandleNativeClose()
    {
        // Marks the dialog closed so OnAfterRenderAsync won't close it again. The decline is
        // raised only while IsVisible is still true, so a close after the owner hides the prompt
        // doesn't count as a decline.
        _modalOpen = false;
        if (IsVisible)
            await OnDecline.InvokeAsync();
    }

    public async ValueTask DisposeAsync()
    {
        // Attempts a close on teardown only if the dialog is open, and swallows every exception.
        if (_modalOpen)
        {
            try { await JS.InvokeVoidAsync("garrelorDialog.close", _dialogRef); }
            catch { /* disposal-time only */ }
        }
    }
}
