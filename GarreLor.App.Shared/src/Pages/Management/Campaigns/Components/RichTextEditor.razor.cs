using System;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;

using GarreLor.App.Shared.Resources;

namespace GarreLor.App.Shared.Pages.Management.Campaigns.Components;

/// <summary>
/// Lightweight WYSIWYG editor used for the Campaigns HTML fields. Built on top of the
/// browser's native contentEditable plus a small toolbar that applies <c>execCommand</c>
/// formatting (bold / italic / underline).
///
/// The wire format is raw HTML. Anything the toolbar produces lands inside the
/// <c>contenteditable</c> div; we read it back via the
/// <see cref="OnRichTextChanged"/> JSInvokable and push it to <see cref="HtmlChanged"/>.
/// </summary>
public partial class RichTextEditor : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// A per-instance id lets several editors on one page keep their surfaces apart in the script.
    /// </summary>
    private readonly string _editorId = $"campaign-rich-{Guid.NewGuid():N}";

    private DotNetObjectReference<RichTextEditor>? _selfRef;
    private string? _lastSetHtml;
    private string? _currentHtml;

    /// <summary>Two-way bound HTML content. Plain text without any tags is valid.</summary>
    [Parameter] public string? Html { get; set; }

    /// <summary>Notified on every contenteditable input event with the latest HTML snapshot.</summary>
    [Parameter] public EventCallback<string> HtmlChanged { get; set; }

    /// <summary>Optional placeholder exposed to the editable surface as <c>data-placeholder</c>.</summary>
    [Parameter] public string? Placeholder { get; set; }

    [Inject] private IJSRuntime JS { get; set; } = null!;
    [Inject] private IStringLocalizer<CampaignsResource> L { get; set; } = null!;
    [Inject] private ILogger<RichTextEditor> Logger { get; set; } = null!;

    /// <inheritdoc />
    protected override void OnParametersSet()
    {
        // Track the incoming Html.
        if (Html != _currentHtml)
        {
            _currentHtml = Html;
        }
    }

    /// <inheritdoc />
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // The reference must exist before init so the script can call OnRichTextChanged; it is
            // released in DisposeAsync.
            _selfRef = DotNetObjectReference.Create(this);
            try
            {
                await JS.InvokeVoidAsync("garrelorCampaignEditor.initRichText", _editorId, _selfRef);
                // Empty string rather than null so the script always receives a string, even
                // before any content exists.
                await JS.InvokeVoidAsync("garrelorCampaignEditor.setRichTextHtml", _editorId, Html ?? "");
                _lastSetHtml = Html ?? "";
            }
            catch (JSException ex)
            {
                // A failed init is only logged; the surface stays empty and later calls log their
                // own failures.
                Logger.LogWarning(ex, "RichTextEditor: init failed.");
            }
            // The first render has already pushed Html down, so the later comparison is skipped.
            return;
        }

        // The value written by the script's own input event is recorded as last-set, so it matches
        // here and is not pushed back, which keeps the caret from jumping.
        var incoming = Html ?? "";
        if (incoming == (_lastSetHtml ?? ""))
        {
            // Nothing new to push down.
            return;
        }

        // Only push back into the contenteditable when the incoming value differs
        // from the content last pushed to or read from the surface.
        try
        {
            await JS.InvokeVoidAsync("garrelorCampaignEditor.setRichTextHtml", _editorId, incoming);
            // Updated only after a successful push, so a failed push is retried on the next
            // render while Html still differs.
            _lastSetHtml = incoming;
        }
        catch (JSException ex)
        {
            Logger.LogWarning(ex, "RichTextEditor: setRichTextHtml failed.");
        }
    }

    /// <summary>JSInvokable hook fired by the editor script on every input event.</summary>
    [JSInvokable]
    public async Task OnRichTextChanged(string html)
    {
        // Both trackers take the browser's value so the next render treats the echoed Html
        // parameter as already applied.
        _currentHtml = html;
        _lastSetHtml = html;
        await HtmlChanged.InvokeAsync(html);
    }

    /// <summary>
    /// Saves the current selection so a subsequent <see cref="InsertLinkAsync"/> or
    /// <see cref="InsertPlaceholderAsync"/> call lands at that position in the editor surface.
    /// </summary>
    public async Task SaveSelectionAsync()
    {
        try
        {
            await JS.InvokeVoidAsync("garrelorCampaignEditor.saveRichTextSelection", _editorId);
        }
        catch (JSException ex)
        {
            Logger.LogWarning(ex, "RichTextEditor: saveSelection failed.");
        }
    }

    /// <summary>
    /// External trigger: insert a hyperlink into the editor at the remembered selection,
    /// using <paramref name="href"/> as both target and label. No-ops when
    /// <paramref name="href"/> is null or empty.
    /// </summary>
    public async Task InsertLinkAsync(string? href)
    {
        // Empty or null hrefs return before any script call, so nothing is inserted and the saved
        // selection is left as it is.
        if (string.IsNullOrEmpty(href))
        {
            return;
        }
        try
        {
            // The href is passed twice, as target and as visible label.
            await JS.InvokeVoidAsync("garrelorCampaignEditor.insertLinkAtSavedSelection", _editorId, href, href);
        }
        catch (JSException ex)
        {
            Logger.LogWarning(ex, "RichTextEditor: insertLink failed.");
        }
    }

    /// <summary>
    /// External trigger: insert text at the remembered selection. No-ops when
    /// <paramref name="text"/> is null or empty.
    /// </summary>
    public async Task InsertPlaceholderAsync(string? text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return;
        }
        try
        {
            await JS.InvokeVoidAsync("garrelorCampaignEditor.insertTextAtSavedSelection", _editorId, text);
        }
        catch (JSException ex)
        {
            Logger.LogWarning(ex, "RichTextEditor: insertPlaceholder failed.");
        }
    }

    /// <summary>Run an execCommand against the surface — used by the toolbar buttons.</summary>
    public async Task ExecAsync(string command)
    {
        try
        {
            await JS.InvokeVoidAsync("garrelorCampaignEditor.execRichText", _editorId, command);
        }
        catch (JSException ex)
        {
            Logger.LogWarning(ex, "RichTextEditor: exec failed.");
        }
    }

    /// <inheritdoc />
    public ValueTask DisposeAsync()
    {
        // Disposing releases the reference handed to the script; a component that never reached
        // its first render has none to release.
        _selfRef?.Dispose();
        return ValueTask.CompletedTask;
    }
}
