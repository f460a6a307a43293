/*
 * Renders a toolbar and a contenteditable surface, then on first render hands the surface, a
 * callback reference and the starting Html to wysiwyg.js, which returns an instance id used by
 * every later script call. Content flows both ways: the script reports edits through
 * OnContentChanged, which raises HtmlChanged, and later renders push a changed Html back through
 * setHtml only when it differs from what the surface last emitted. Toolbar actions, content pushes
 * and detach all require a successful attach. Text checks arrive from the script in
 * CheckTextAsync, make one API call each, and report failures through throttled logs and toasts.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Components;

/// <summary>
/// Rich-text editor built on a single <c>contenteditable</c> surface driven by
/// <c>wysiwyg.js</c>. Offers bold, italic, underline and scene-break commands, keeps the bound
/// <see cref="Html"/> in sync with the surface, and routes spelling/grammar checks through
/// the API client.
/// </summary>
public class WysiwygEditor : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Two-way binding pair with HtmlChanged; read once at attach, then compared with _lastEmitted
    /// after every later render.
    /// </summary>
    [Parameter]
    public string Html { get; set; } = string.Empty;

    [Parameter]
    public EventCallback<string> HtmlChanged { get; set; }

    /// <summary>
    /// Used as both the surface's aria-label and its data-placeholder attribute.
    /// </summary>
    [Parameter]
    public string Placeholder { get; set; } = null!;

    /// <summary>
    /// BCP-47 tag (e.g. "en-US", "de-DE") sent with each text-check request.
    /// </summary>
    [Parameter]
    public string Language { get; set; } = "en-US";

    /// <summary>
    /// Every interop call in this component targets a function on the garreLorWysiwyg script
    /// object.
    /// </summary>
    [Inject]
    private IJSRuntime JS { get; set; } = null!;

    [Inject]
    private IStringLocalizer<ComponentsResource> L { get; set; } = null!;

    [Inject]
    private IGarreLorApiClient ApiClient { get; set; } = null!;

    [Inject]
    private ILogger<WysiwygEditor> Logger { get; set; } = null!;

    /// <summary>
    /// Read when a failure toast is built, to choose its body text, and when a failure Warning is
    /// logged, as the signedIn field.
    /// </summary>
    [Inject]
    private IAuthState AuthState { get; set; } = null!;

    [Inject]
    private IToastService Toast { get; set; } = null!;

    /// <summary>
    /// Minimum gap between two check-failure toasts, and between two warning-level
    /// check-failure log entries.
    /// </summary>
    private static readonly TimeSpan s_toastSuppressionWindow =
        TimeSpan.FromSeconds(30);

    /// <summary>
    /// Handle onto the single <c>contenteditable</c> surface, passed to
    /// <c>garreLorWysiwyg.attach</c>.
    /// </summary>
    private ElementReference _editorEl;

    /// <summary>
    /// Kept alive for the component's whole life because <c>wysiwyg.js</c> holds this object
    /// and calls its <c>[JSInvokable]</c> methods. Disposed in <see cref="DisposeAsync"/>.
    /// </summary>
    private DotNetObjectReference<WysiwygEditor>? _selfRef;

    /// <summary>Assigned by <c>garreLorWysiwyg.attach</c>; <c>0</c> until then.</summary>
    private int _instanceId;

    /// <summary>
    /// True only after attach returned an id; set back to false by LogAttachFailed. Every toolbar
    /// action, setHtml push and detach checks it first.
    /// </summary>
    private bool _attached;
    /// <summary>
    /// Loaded from the script on first render and flipped by the toggle button; it blocks automatic
    /// checks only, never a manual one.
    /// </summary>
    private bool _checkDisabled;
    /// <summary>
    /// One-shot flag set by ManualCheckAsync and read and cleared by the next CheckTextAsync call,
    /// whatever triggered that call.
    /// </summary>
    private bool _manualCheckRequested;
    /// <summary>
    /// Mirror the format state the script reports; they drive each button's is-active class and
    /// aria-pressed value.
    /// </summary>
    private bool _bold;
    private bool _italic;
    private bool _underline;
    /// <summary>
    /// Null means no toast or Warning has happened yet, so the first failure is always shown and
    /// logged at Warning.
    /// </summary>
    private DateTimeOffset? _lastFailureToastAt;
    private DateTimeOffset? _lastFailureLogAt;
    /// <summary>
    /// Number of failures logged at Debug since the last Warning entry; reported and reset to zero
    /// by the next Warning.
    /// </summary>
    private int _suppressedCheckFailures;

    /// <summary>
    /// Value last handed to <c>HtmlChanged</c>. Compared by <see cref="OnAfterRenderAsync"/>
    /// so content the editor itself emitted is not pushed back into the surface.
    /// </summary>
    private string _lastEmitted = string.Empty;

    /// <summary>
    /// Sequence numbers are fixed constants, as the diffing algorithm requires. The surface div
    /// gets no child content from Blazor, so its inner markup is left to wysiwyg.js, which receives
    /// content through attach and setHtml.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "os-wysiwyg");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "os-wysiwyg__toolbar");
        builder.AddAttribute(4, "role", "toolbar");
        builder.AddAttribute(5, "data-testid", "wysiwyg-toolbar");

        // Concatenating null gives "os-wysiwyg__btn " when inactive; when _bold is true the class
        // is "os-wysiwyg__btn is-active".
        AddToolbarButton(builder, 6,
            "os-wysiwyg__btn " + (_bold ? "is-active" : null), _bold,
            "Component_Wysiwyg_Bold", "wysiwyg-bold",
            () => Exec("bold"),
            "<strong>B</strong>");

        AddToolbarButton(builder, 7,
            "os-wysiwyg__btn " + (_italic ? "is-active" : null), _italic,
            "Component_Wysiwyg_Italic", "wysiwyg-italic",
            () => Exec("italic"),
            "<em>I</em>");

        AddToolbarButton(builder, 8,
            "os-wysiwyg__btn " + (_underline ? "is-active" : null), _underline,
            "Component_Wysiwyg_Underline", "wysiwyg-underline",
            () => Exec("underline"),
            "<span style=\"text-decoration:underline;\">U</span>");

        // Scene break and manual check are one-off actions, so they pass null and get no
        // aria-pressed attribute.
        AddToolbarButton(builder, 9,
            "os-wysiwyg__btn", null,
            "Component_Wysiwyg_SceneBreak", "wysiwyg-scene-break",
            InsertSceneBreakAsync,
            "<span class=\"os-wysiwyg__scene-break-glyph\" aria-hidden=\"true\">***</span>");

        builder.AddMarkupContent(10,
            "<span class=\"os-wysiwyg__toolbar-divider\" aria-hidden=\"true\"></span>");

        AddToolbarButton(builder, 11,
            "os-wysiwyg__btn", null,
            "Component_Wysiwyg_ManualCheckTitle", "wysiwyg-manual-check",
            ManualCheckAsync,
            "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"16\" height=\"16\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\">"
            + "<path d=\"M11 4H4a2 2 0 0 0-2 2v14a2 2 0 0 0 2 2h14a2 2 0 0 0 2-2v-7\"></path>"
            + "<path d=\"M18.5 2.5a2.121 2.121 0 0 1 3 3L12 15l-4 1 1-4 9.5-9.5z\"></path>"
            + "<polyline points=\"16 5 19 8\"></polyline>"
            + "<path d=\"m9 11 3 3\"></path></svg>");

        // One of two icons, picked from _checkDisabled at render time, so it changes on the first
        // render after the toggle or the loaded setting flips the flag.
        string toggleIcon = _checkDisabled
            ? "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"16\" height=\"16\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\">"
              + "<path d=\"M17.94 17.94A10.07 10.07 0 0 1 12 20c-7 0-11-8-11-8a18.45 18.45 0 0 1 5.06-5.94\"></path>"
              + "<path d=\"M9.9 4.24A9.12 9.12 0 0 1 12 4c7 0 11 8 11 8a18.5 18.5 0 0 1-2.16 3.19\"></path>"
              + "<line x1=\"1\" y1=\"1\" x2=\"23\" y2=\"23\"></line></svg>"
            : "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"16\" height=\"16\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\">"
              + "<path d=\"M1 12s4-8 11-8 11 8 11 8-4 8-11 8-11-8-11-8z\"></path>"
              + "<circle cx=\"12\" cy=\"12\" r=\"3\"></circle></svg>";

        // Active styling and aria-pressed "true" mean the automatic checker is on, that is,
        // _checkDisabled is false.
        AddToolbarButton(builder, 12,
            "os-wysiwyg__btn " + (_checkDisabled ? null : "is-active"),
            _checkDisabled ? "false" : "true",
            "Component_Wysiwyg_ToggleCheckTitle", "wysiwyg-toggle-check",
            ToggleCheckAsync,
            toggleIcon);

        builder.CloseElement();

        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "os-wysiwyg__surface os-input");
        builder.AddAttribute(15, "contenteditable", "true");
        // Turns off the browser's own spell checker so that only the markers from CheckTextAsync
        // are shown on the surface.
        builder.AddAttribute(16, "spellcheck", "false");
        builder.AddAttribute(17, "role", "textbox");
        builder.AddAttribute(18, "aria-multiline", "true");
        builder.AddAttribute(19, "aria-label", Placeholder);
        builder.AddAttribute(20, "data-testid", "wysiwyg-surface");
        builder.AddAttribute(21, "data-placeholder", Placeholder);
        // The reference is filled in during rendering, so it is first usable in OnAfterRenderAsync
        // and not during the first BuildRenderTree.
        builder.AddElementReferenceCapture(22, element => _editorEl = element);
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Renders one toolbar button whose label text, looked up from the resources by key, serves as
    /// both its aria-label and tooltip; content is raw markup placed inside the button.
    /// </summary>
    private void AddToolbarButton(
        RenderTreeBuilder builder,
        int sequence,
        string cssClass,
        object? ariaPressed,
        string labelKey,
        string testId,
        Func<Task> onClick,
        string content)
    {
        string label = L[labelKey].Value;

        // A region restarts sequence numbering at 0 inside it, so this helper can be called for
        // several buttons without their attribute sequences clashing.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", cssClass);
        // Null skips the attribute entirely rather than rendering an empty value.
        if (ariaPressed is not null)
        {
            builder.AddAttribute(3, "aria-pressed", ariaPressed);
        }
        builder.AddAttribute(4, "aria-label", label);
        builder.AddAttribute(5, "title", label);
        builder.AddAttribute(6, "data-testid", testId);
        // Passing this as the receiver makes the component re-render after the handler finishes,
        // which is how a flipped _checkDisabled or a new format state reaches the toolbar.
        builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.AddMarkupContent(8, content);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// The first render attaches the script instance and returns early; every later render only
    /// checks whether the bound Html must be pushed into the surface.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // Created before attach because the script needs it to call the [JSInvokable] methods.
            _selfRef = DotNetObjectReference.Create(this);

            // Snapshot used to decide whether a re-render is needed: for example, default false
            // with a loaded true means the toggle icon must change.
            bool checkDisabledBeforeLoad = _checkDisabled;

            try
            {
                // Runs before attach; if it throws, attach is skipped and _attached stays false.
                _checkDisabled = await JS.InvokeAsync<bool>(
                    "garreLorWysiwyg.loadCheckDisabled");

                _instanceId = await JS.InvokeAsync<int>(
                    "garreLorWysiwyg.attach", _editorEl, _selfRef, Html ?? string.Empty);

                // Matches _lastEmitted to the content the surface was given, so the next render
                // does not push the same Html again through setHtml.
                _lastEmitted = Html ?? string.Empty;
                _attached = true;

                // The overlay's UI strings come from the resources rather than being
                // assumed English in the script.
                await JS.InvokeVoidAsync(
                    "garreLorWysiwyg.setLocalisedStrings",
                    _instanceId,
                    L["Component_Wysiwyg_NoSuggestions"].Value,
                    L["Component_Wysiwyg_PopoverIgnore"].Value);
            }
            catch (JSDisconnectedException ex)
            {
                // Circuit/page closed while awaiting attach; an expected shutdown path.
                Logger.LogDebug(
                    ex,
                    "WysiwygEditor: attach abandoned — the circuit disconnected during first render.");
            }
            catch (JSException ex)
            {
                // Script errors and unavailable interop share one path, which logs a Warning and
                // leaves the component unattached.
                LogAttachFailed(ex);
            }
            catch (InvalidOperationException ex)
            {
                LogAttachFailed(ex);
            }

            // Reached after success or failure alike; when the load failed the flag is unchanged
            // and no extra render is queued.
            if (_checkDisabled != checkDisabledBeforeLoad)
            {
                StateHasChanged();
            }

            // Keeps the first render from also running the setHtml comparison below.
            return;
        }

        // Null Html is treated as empty. Example: after OnContentChanged emitted "<p>a</p>" the
        // parent re-renders with the same value and nothing is pushed; if the parent then sets "",
        // setHtml sends "".
        if (_attached && (Html ?? string.Empty) != _lastEmitted)
        {
            // Updated before the call, so after a failed push the next render sees no difference
            // and does not try again.
            _lastEmitted = Html ?? string.Empty;
            try
            {
                await JS.InvokeVoidAsync(
                    "garreLorWysiwyg.setHtml", _instanceId, _lastEmitted);
            }
            catch (JSException ex)
            {
                Logger.LogWarning(
                    ex,
                    "WysiwygEditor: setHtml failed instanceId={InstanceId} chars={Chars} — the visible surface still shows the PREVIOUS content while the bound value has moved on, and nothing retries it.",
                    _instanceId,
                    _lastEmitted.Length);
            }
        }
    }

    /// <summary>
    /// Clearing _attached turns every later toolbar action, setHtml push and detach into a no-op.
    /// </summary>
    private void LogAttachFailed(Exception ex)
    {
        _attached = false;
        Logger.LogWarning(
            ex,
            "WysiwygEditor: attach FAILED — garreLorWysiwyg is unreachable, so the editing surface is not wired to Blazor. The author can type and nothing will be captured, autosaved or stored. Check that wysiwyg.js loaded (PageStylesheetSets/script registration) for this render.");
    }

    /// <summary>
    /// The command name is passed through unchanged to the script; failures are logged only at
    /// Debug.
    /// </summary>
    private async Task Exec(string command)
    {
        if (!_attached)
        {
            return;
        }
        try
        {
            await JS.InvokeVoidAsync("garreLorWysiwyg.exec", _instanceId, command);
        }
        catch (JSException ex)
        {
            // A missed toolbar click is not worth telling the author about.
            Logger.LogDebug(
                ex,
                "WysiwygEditor: exec failed instanceId={InstanceId} command={Command} — the toolbar button did nothing.",
                _instanceId,
                command);
        }
    }

    /// <summary>
    /// Does nothing before a successful attach; a script error is logged at Debug and not shown.
    /// </summary>
    private async Task InsertSceneBreakAsync()
    {
        if (!_attached)
        {
            return;
        }
        try
        {
            await JS.InvokeVoidAsync("garreLorWysiwyg.insertSceneBreak", _instanceId);
        }
        catch (JSException ex)
        {
            Logger.LogDebug(
                ex,
                "WysiwygEditor: insertSceneBreak failed instanceId={InstanceId} — the toolbar button did nothing.",
                _instanceId);
        }
    }

    /// <summary>
    /// Inserts caller-supplied HTML at the editor's current caret position. Returns
    /// <see langword="false"/> when the editor is not attached or the insert failed, so the
    /// caller can fall back to its own handling.
    /// </summary>
    /// <param name="html">HTML already sanitised by the caller.</param>
    public async Task<bool> InsertHtmlAsync(string html)
    {
        if (!_attached)
        {
            return false;
        }
        try
        {
            await JS.InvokeVoidAsync("garreLorWysiwyg.insertHtml", _instanceId, html);
            return true;
        }
        catch (JSException ex)
        {
            Logger.LogDebug(
                ex,
                "WysiwygEditor: insertHtml failed instanceId={InstanceId} chars={Chars} — caller falls back to appending.",
                _instanceId,
                html?.Length ?? 0);
            return false;
        }
    }

    /// <summary>
    /// Sets the one-shot flag and asks the script to run a check; CheckTextAsync then reads the
    /// flag so the request goes ahead even when auto-checking is off.
    /// </summary>
    private async Task ManualCheckAsync()
    {
        // Does not depend on _checkDisabled: an explicit check is allowed even when the
        // automatic checker is switched off.
        if (!_attached)
        {
            return;
        }
        Logger.LogInformation("Manual text-check requested language={Language}", Language);
        _manualCheckRequested = true;
        try
        {
            await JS.InvokeVoidAsync(
                "garreLorWysiwyg.triggerManualCheck", _instanceId);
        }
        catch (JSException ex)
        {
            Logger.LogWarning(
                ex,
                "ManualCheckAsync: JS interop to garreLorWysiwyg.triggerManualCheck failed.");
            // Cleared on failure so a later automatic request is not mistaken for this manual one.
            _manualCheckRequested = false;
            ShowFailureToast();
        }
    }

    /// <summary>
    /// Flips the flag first, even when unattached, so the button's state changes locally; if the
    /// script call fails the local value stays flipped and only a Warning is logged.
    /// </summary>
    private async Task ToggleCheckAsync()
    {
        _checkDisabled = !_checkDisabled;
        if (!_attached)
        {
            return;
        }
        try
        {
            await JS.InvokeVoidAsync(
                "garreLorWysiwyg.setCheckDisabled", _instanceId, _checkDisabled);
        }
        catch (JSException ex)
        {
            Logger.LogWarning(
                ex,
                "ToggleCheckAsync: JS interop to garreLorWysiwyg.setCheckDisabled failed disabled={Disabled}.",
                _checkDisabled);
        }
    }

    /// <summary>
    /// Called from <c>wysiwyg.js</c> on every <c>input</c>.
    /// </summary>
    [JSInvokable]
    public Task OnContentChanged(string html)
        => JsCallbackGuard.RunAsync(Logger, nameof(OnContentChanged), () =>
        {
            // Recorded before HtmlChanged is raised so that when the parent re-renders with this
            // same value, OnAfterRenderAsync finds no difference and does not write the surface's
            // own content back into it.
            _lastEmitted = html ?? string.Empty;
            return HtmlChanged.InvokeAsync(_lastEmitted);
        }, $"html length={html?.Length ?? 0}");

    /// <summary>
    /// Called from the script; re-renders only when at least one of the three flags differs, and
    /// uses InvokeAsync because the call may come from outside the renderer's context.
    /// </summary>
    [JSInvokable]
    public Task OnFormatStateChanged(bool bold, bool italic, bool underline)
        => JsCallbackGuard.RunAsync(Logger, nameof(OnFormatStateChanged), () =>
        {
            if (bold == _bold && italic == _italic && underline == _underline)
            {
                return Task.CompletedTask;
            }
            _bold = bold;
            _italic = italic;
            _underline = underline;
            return InvokeAsync(StateHasChanged);
        }, $"bold={bold} italic={italic} underline={underline}");

    /// <summary>
    /// Called from <c>wysiwyg.js</c> with the editor's visible text. Makes one API call and
    /// returns the issues as plain objects with the lower-case property names and type
    /// values (<c>'spelling'</c>/<c>'grammar'</c>) the script expects. Failures are logged,
    /// toasted and answered with an empty array, never thrown across the JS boundary.
    /// </summary>
    [JSInvokable]
    public async Task<object[]> CheckTextAsync(string plainText)
    {
        // Read and cleared at the start, so the flag covers exactly one request, even one that
        // ends early for empty text.
        bool manualCheck = _manualCheckRequested;
        _manualCheckRequested = false;
        // Null, empty or whitespace-only text returns no issues without an API call.
        if (string.IsNullOrWhiteSpace(plainText))
        {
            Logger.LogDebug("Text-check completed issues=0 spelling=0 grammar=0 (empty input)");
            return System.Array.Empty<object>();
        }

        // Applies to automatic requests only; a request following ManualCheckAsync is let through.
        if (_checkDisabled && !manualCheck)
        {
            Logger.LogDebug("Auto-check suppressed — user disabled checker");
            return System.Array.Empty<object>();
        }

        try
        {
            Logger.LogDebug(
                "Text-check requested chars={Chars} language={Language}",
                plainText.Length,
                Language);

            _ = AuthState.IsLoggedIn;

            TextCheckRequestDto request = new(plainText, Language);

            TextCheckOutcome outcome = await ApiClient.CheckTextAsync(request);

            // Logged at Information rather than through ReportCheckFailure, so it does not touch
            // the Warning throttle, though it still uses the shared toast window.
            if (outcome.Failure == TextCheckFailure.ServerDegraded)
            {
                // The API answered, but reported the checker itself as unavailable.
                Logger.LogInformation(
                    "CheckTextAsync {Reason} language={Language} chars={Chars} exceedsForwardLimit={Truncated} — the API-side LanguageToolAvailabilityTracker owns the alert.",
                    DescribeFailure(outcome),
                    Language,
                    plainText.Length,
                    outcome.ExceededServerForwardLimit);
                ShowFailureToast();
                return System.Array.Empty<object>();
            }

            // A 413 is routed to ShowFailureToast with the outcome so the size-specific title and
            // body are used.
            if (outcome.Failure == TextCheckFailure.NonSuccessStatus
                && outcome.StatusCode == 413)
            {
                // Too large for the API: reported with its own toast text.
                Logger.LogInformation(
                    "CheckTextAsync rejected by the API as too large (413) language={Language} chars={Chars}.",
                    Language,
                    plainText.Length);
                ShowFailureToast(outcome);
                return System.Array.Empty<object>();
            }

            // Any other failure mode with no result goes through the throttled Warning log and the
            // generic toast.
            if (outcome.Result is null)
            {
                ReportCheckFailure(ex: null, reason: DescribeFailure(outcome), plainText.Length, outcome);
                ShowFailureToast();
                return System.Array.Empty<object>();
            }

            TextCheckResultDto result = outcome.Result;
            // Counts are used only for the Debug log line below.
            int spellingCount = result.Issues.Count(i => i.Type == TextCheckIssueType.Spelling);
            int grammarCount = result.Issues.Count(i => i.Type == TextCheckIssueType.Grammar);
            Logger.LogDebug(
                "Text-check completed issues={Issues} spelling={Spelling} grammar={Grammar} truncated={Truncated}",
                result.Issues.Count,
                spellingCount,
                grammarCount,
                outcome.ExceededServerForwardLimit);

            // Maps each issue to the script's shape; any type other than Spelling becomes
            // "grammar". Example: a Spelling issue at offset 4 with length 3 becomes { offset = 4,
            // length = 3, type = "spelling", ... }.
            return result.Issues
                .Select(i => (object)new
                {
                    offset = i.Offset,
                    length = i.Length,
                    type = i.Type == TextCheckIssueType.Spelling ? "spelling" : "grammar",
                    message = i.Message,
                    ruleId = i.RuleId,
                    suggestions = i.Suggestions
                })
                .ToArray();
        }
        catch (Exception ex)
        {
            // Catches anything from the request through the projection; with no outcome, the
            // status and timing fields log as zero.
            ReportCheckFailure(ex: ex, reason: "threw unexpectedly", plainText.Length, outcome: null);
            ShowFailureToast();
            return System.Array.Empty<object>();
        }
    }

    /// <summary>
    /// Logs a failed check at Warning severity, at most once per
    /// <see cref="s_toastSuppressionWindow"/>; failures inside that window are logged at Debug
    /// and counted, and the count is included in the next Warning entry.
    /// </summary>
    /// <param name="ex">
    /// The caught exception, or <see langword="null"/> when <paramref name="reason"/> already
    /// describes a non-exceptional failure surfaced as a <see cref="TextCheckOutcome"/>.
    /// </param>
    private void ReportCheckFailure(Exception? ex, string reason, int chars, TextCheckOutcome? outcome)
    {
        // With no outcome, status logs as 0 and the forward-limit flag as false.
        int statusCode = outcome?.StatusCode ?? 0;
        bool truncated = outcome?.ExceededServerForwardLimit ?? false;

        DateTimeOffset now = DateTimeOffset.UtcNow;
        // The window is measured from the last Warning, not the last failure. Example: Warning at
        // 0s, failures at 10s and 20s log at Debug with the count reaching 2, and a failure at 31s
        // logs a Warning with suppressedSinceLastReport=2 and resets the count.
        if (_lastFailureLogAt is DateTimeOffset last && now - last < s_toastSuppressionWindow)
        {
            _suppressedCheckFailures++;
            Logger.LogDebug(
                ex,
                "CheckTextAsync {Reason} language={Language} chars={Chars} — within the report window, suppressed={Suppressed}.",
                reason,
                Language,
                chars,
                _suppressedCheckFailures);
            return;
        }

        // The count is captured before reset so the Warning below reports the failures hidden
        // since the previous one.
        int suppressedSinceLast = _suppressedCheckFailures;
        _suppressedCheckFailures = 0;
        _lastFailureLogAt = now;

        Logger.LogWarning(
            ex,
            "CheckTextAsync {Reason} language={Language} chars={Chars} status={Status} exceedsForwardLimit={Truncated} gaveUpAt={GaveUpAt} elapsedMs={ElapsedMs} budgetMs={BudgetMs} chunksMin={ChunksMin} chunksMax={ChunksMax} signedIn={SignedIn} suppressedSinceLastReport={Suppressed} — the author sees no spelling or grammar markers at all and, apart from the throttled toast, no reason why.",
            reason,
            Language,
            chars,
            statusCode,
            truncated,
            outcome?.GaveUpAt,
            outcome?.ElapsedMs ?? 0,
            (long)(outcome?.Budget.TotalMilliseconds ?? 0),
            outcome?.ChunksMin ?? 0,
            outcome?.ChunksMax ?? 0,
            AuthState.IsLoggedIn,
            suppressedSinceLast);
    }

    /// <summary>
    /// Human-readable label for the failure mode of an outcome, for the log.
    /// </summary>
    private static string DescribeFailure(TextCheckOutcome outcome) => outcome.Failure switch
    {
        TextCheckFailure.ClientTimeout =>
            "gave up on its own client-side budget before the API answered (GarreLorApiClient.TextCheckClientBudget)",
        TextCheckFailure.Transport =>
            "could not reach the API at all (transport failure or open circuit — no HTTP response existed)",
        TextCheckFailure.NonSuccessStatus =>
            "was refused by the API with a non-success status",
        TextCheckFailure.MalformedResponse =>
            "got a 2xx the client could not deserialize",
        TextCheckFailure.Cancelled =>
            "was cancelled by the caller (superseded debounce or disposed editor)",
        TextCheckFailure.Unexpected =>
            "hit an unexpected client-side exception",
        TextCheckFailure.ServerDegraded =>
            "was answered by the API with LanguageTool marked unavailable (the empty result means unknown, not clean)",
        _ =>
            "produced no result and no failure reason (this is a bug in TextCheckOutcome)",
    };

    /// <summary>
    /// Surfaces a check failure to the author as a toast, at most once per
    /// <see cref="s_toastSuppressionWindow"/>. Never throws.
    /// </summary>
    private void ShowFailureToast(TextCheckOutcome? outcome = null)
    {
        try
        {
            // Uses its own timestamp, separate from the log throttle, so the toast window and the
            // Warning window run independently.
            DateTimeOffset now = DateTimeOffset.UtcNow;
            if (_lastFailureToastAt is DateTimeOffset last
                && now - last < s_toastSuppressionWindow)
            {
                return;
            }
            // Recorded before the toast is built, so a failure while showing it still holds back
            // further toasts for the window.
            _lastFailureToastAt = now;

            string title;
            string body;
            if (outcome is not null && outcome.Failure == TextCheckFailure.NonSuccessStatus
                && outcome.StatusCode == 413)
            {
                title = L["Component_Wysiwyg_CheckToastTitle_TooLarge"].Value;
                // The number is formatted with group separators by the current culture, so en-US
                // shows 200,000.
                body = L["Component_Wysiwyg_CheckToastBody_TooLarge", 200000.ToString("N0")].Value;
            }
            else
            {
                title = L["Component_Wysiwyg_CheckToastTitle"].Value;
                // Signed-out authors get a different body from signed-in ones for the same generic
                // failure.
                body = AuthState.IsLoggedIn
                    ? L["Component_Wysiwyg_CheckToastBody_Failed"].Value
                    : L["Component_Wysiwyg_CheckToastBody_NotSignedIn"].Value;
            }

            // The tick count makes each toast id distinct, so separate failures are not merged by
            // id.
            Toast.Show(new ToastNotification(
                $"wysiwyg-check-failed-{now.UtcTicks}",
                title,
                body,
                null,
                "error"));
        }
        catch (Exception ex)
        {
            Logger.LogDebug(ex, "WysiwygEditor: failed to show check-failure toast.");
        }
    }

    /// <summary>
    /// Detaches only if attach succeeded, ignores any interop error during shutdown, and disposes
    /// the callback reference last, after the script has been asked to let go of the instance.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        if (_attached)
        {
            try
            {
                await JS.InvokeVoidAsync("garreLorWysiwyg.detach", _instanceId);
            }
            catch
            {
                // Circuit already gone; nothing to clean up.
            }
        }
        _selfRef?.Dispose();
    }
}
