/*
 * Shows a proposed draft in a native dialog element and reports the user's Insert or Dismiss
 * choice to the parent through two callbacks. Rendering builds the dialog and captures its element
 * reference. After the first render, that reference is passed to the garrelorDialog.show script
 * function, and _modalOpen records whether the call succeeded. The same flag gates both the
 * browser close event and disposal, so the close path raises OnDismiss at most once and
 * garrelorDialog.close is called only for a dialog that was shown.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using GarreLor.App.Shared.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GarreLor.App.Shared.Components.Assistant;

/// <summary>
/// "Insert"/"Dismiss" modal that shows a proposed draft. Paragraphs are split
/// on blank lines (<c>\n\n</c>) so each rendered paragraph mirrors one
/// proposal paragraph.
/// </summary>
public class AssistantDraftProposal : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Added as a bare attribute to every element so the component's scoped style selectors match
    /// them.
    /// </summary>
    private const string CssScope = "b-zm6x2opgm4";

    /// <summary>Proposed draft text.</summary>
    [Parameter] public string ProposedText { get; set; } = string.Empty;

    /// <summary>Invoked when the user chooses to insert the proposal.</summary>
    [Parameter] public EventCallback OnInsert { get; set; }

    /// <summary>Invoked when the user dismisses the proposal.</summary>
    [Parameter] public EventCallback OnDismiss { get; set; }

    [Inject] private IStringLocalizer<AssistantResource> L { get; set; } = default!;
    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private ILogger<AssistantDraftProposal> Logger { get; set; } = default!;

    /// <summary>
    /// Filled by the reference capture during rendering, so it is usable only from
    /// OnAfterRenderAsync onward.
    /// </summary>
    private ElementReference _dialogRef;
    /// <summary>
    /// True only after garrelorDialog.show returned without a JSException; set back to false once
    /// the close event or disposal has been handled.
    /// </summary>
    private bool _modalOpen;
    private bool _disposed;

    /// <summary>
    /// Normalises CRLF and lone CR to LF, splits on blank lines and drops empty or whitespace-only
    /// blocks; it is recomputed on each render. Example: "A\r\n\r\nB\n\n\nC" becomes
    /// "A\n\nB\n\n\nC", splits into "A", "B" and "\nC", and trimming yields A, B, C. A null
    /// ProposedText yields no paragraphs.
    /// </summary>
    private IEnumerable<string> Paragraphs =>
        (ProposedText ?? string.Empty)
            .Replace("\r\n", "\n", StringComparison.Ordinal)
            .Replace("\r", "\n", StringComparison.Ordinal)
            .Split("\n\n", StringSplitOptions.RemoveEmptyEntries)
            .Select(block => block.Trim())
            .Where(block => block.Length > 0);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "dialog");
        builder.AddAttribute(1, "class", "assistant-proposal-native");
        builder.AddAttribute(2, "aria-labelledby", "assistant-proposal-title");
        // Routes the browser's close event on the dialog to HandleNativeClose.
        builder.AddAttribute(3, "onclose", EventCallback.Factory.Create<EventArgs>(this, HandleNativeClose));
        builder.AddAttribute(4, CssScope);
        builder.AddElementReferenceCapture(5, value => _dialogRef = value);

        builder.OpenElement(6, "aside");
        builder.AddAttribute(7, "class", "assistant-proposal");
        builder.AddAttribute(8, "data-testid", "assistant-proposal");
        // Clicks inside the panel stop at the aside and do not propagate to the dialog element.
        builder.AddEventStopPropagationAttribute(9, "onclick", true);
        builder.AddAttribute(10, CssScope);

        builder.OpenElement(11, "header");
        builder.AddAttribute(12, "class", "assistant-proposal__header");
        builder.AddAttribute(13, CssScope);
        builder.OpenElement(14, "span");
        builder.AddAttribute(15, "class", "assistant-proposal__title");
        builder.AddAttribute(16, "id", "assistant-proposal-title");
        builder.AddAttribute(17, CssScope);
        builder.AddContent(18, L["InsertProposalTitle"].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "assistant-proposal__body");
        builder.AddAttribute(22, CssScope);
        // No key is set, so paragraphs are diffed by their position.
        foreach (var paragraph in Paragraphs)
        {
            builder.OpenElement(23, "p");
            builder.AddAttribute(24, "class", "assistant-proposal__paragraph");
            builder.AddAttribute(25, CssScope);
            builder.AddContent(26, paragraph);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(28, "footer");
        builder.AddAttribute(29, "class", "assistant-proposal__actions");
        builder.AddAttribute(30, CssScope);

        builder.OpenElement(31, "button");
        builder.AddAttribute(32, "type", "button");
        builder.AddAttribute(33, "class", "os-btn os-btn-outline os-btn-sm");
        builder.AddAttribute(34, "data-testid", "assistant-proposal-dismiss");
        // Neither button closes the dialog itself; each only raises its callback.
        builder.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleDismiss));
        builder.AddAttribute(36, CssScope);
        builder.AddContent(37, L["Dismiss"].Value);
        builder.CloseElement();

        builder.OpenElement(39, "button");
        builder.AddAttribute(40, "type", "button");
        builder.AddAttribute(41, "class", "os-btn os-btn-primary os-btn-sm");
        builder.AddAttribute(42, "data-testid", "assistant-proposal-insert");
        builder.AddAttribute(43, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleInsert));
        builder.AddAttribute(44, CssScope);
        builder.AddContent(45, L["Insert"].Value);
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Runs only on the first render: if show fails, a warning is logged, no retry is made, and
        // _modalOpen stays false.
        if (firstRender && !_modalOpen)
        {
            try
            {
                await JS.InvokeVoidAsync("garrelorDialog.show", _dialogRef);
                _modalOpen = true;
            }
            catch (JSException ex)
            {
                Logger.LogWarning(ex, "AssistantDraftProposal: garrelorDialog.show interop failed.");
            }
        }
    }

    private async Task HandleInsert() => await OnInsert.InvokeAsync();

    private async Task HandleDismiss() => await OnDismiss.InvokeAsync();

    /// <summary>
    /// Ignores the event after disposal or while the dialog is not recorded as open. The flag is
    /// cleared before the await, so a second close event is dropped.
    /// </summary>
    internal async Task HandleNativeClose()
    {
        if (_disposed || !_modalOpen) return;
        _modalOpen = false;
        await OnDismiss.InvokeAsync();
    }

    public async ValueTask DisposeAsync()
    {
        // Both flags are set before the close call is awaited, so the close event it triggers hits
        // HandleNativeClose's guard and does not raise OnDismiss during teardown.
        _disposed = true;
        if (_modalOpen)
        {
            _modalOpen = false;
            try
            {
                await JS.InvokeVoidAsync("garrelorDialog.close", _dialogRef);
            }
            catch
            {
                // Dialog may already be closed; ignore.
            }
        }
    }
}
