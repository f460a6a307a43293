using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;

using GarreLor.App.Shared.Resources;

namespace GarreLor.App.Shared.Components;

/// <summary>
/// Story-comment composer: a textarea with a formatting toolbar and an
/// emoji popover. Bold / italic / underline wrap the current selection with
/// the site-wide formatting markers — <c>**</c>, <c>*</c>, <c>++</c> — and
/// three keyboard shortcuts (Ctrl+B / Ctrl+I / Ctrl+U) fire the same actions.
/// Pure client-side text manipulation; nothing here touches the server until
/// the owner calls Submit.
/// </summary>
public class CommentComposer : ComponentBase, IAsyncDisposable
{
    private const string ModulePath = "./_content/GarreLor.App.Shared/js/commentComposer.js";

    // Emoji inserted at the caret on pick.
    private static readonly string[] s_emoji =
    {
        "😀","😂","🤣","😊","😍","🥰","😘","😎","🤩","🥳","😅","🙃","😉","🤔","🤨","😐",
        "😢","😭","😱","😡","🤯","🥺","😴","🤗","👍","👎","👏","🙌","🙏","💪","🔥","✨",
        "⭐","❤️","💜","💙","💚","🧡","💔","🎉"
    };

    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private IStringLocalizer<ComponentsResource> L { get; set; } = default!;

    /// <summary>Text to preload into the textarea.</summary>
    [Parameter]
    public string Value { get; set; } = string.Empty;

    /// <summary>Fires on every keystroke, toolbar insertion, and emoji pick.</summary>
    [Parameter] public EventCallback<string> ValueChanged { get; set; }

    /// <summary>Placeholder copy for the empty textarea.</summary>
    [Parameter] public string? Placeholder { get; set; }

    /// <summary>Accessible label for the textarea.</summary>
    [Parameter] public string? AriaLabel { get; set; }

    /// <summary>Visible row count.</summary>
    [Parameter] public int Rows { get; set; } = 3;

    /// <summary>Disable the toolbar, the text input and the submit button.</summary>
    [Parameter] public bool Disabled { get; set; }

    /// <summary>Caller flips this on while the submit is in flight so the
    /// controls are disabled and the user cannot double-submit.</summary>
    [Parameter] public bool Posting { get; set; }

    /// <summary>Submit callback. Wired to the post button.</summary>
    [Parameter] public EventCallback OnSubmit { get; set; }

    /// <summary>Cancel callback. When unset, no Cancel button renders.</summary>
    [Parameter] public EventCallback OnCancel { get; set; }

    /// <summary>Optional reply context chip rendered above the toolbar.</summary>
    [Parameter] public RenderFragment? QuoteChip { get; set; }

    /// <summary>Test-id hook for the textarea element — lets Playwright pick
    /// out the reply composer vs. the top-level one.</summary>
    [Parameter] public string? TestId { get; set; }

    /// <summary>Test-id hook for the submit button.</summary>
    [Parameter] public string? PostTestId { get; set; }

    private ElementReference _textareaRef;
    private IJSObjectReference? _module;
    private DotNetObjectReference<CommentComposer>? _selfRef;
    private bool _emojiOpen;
    private string? _lastNotifiedValue;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Toolbar buttons and the textarea share one disabled flag. Both a disabled composer and
        // an in-flight post lock them.
        var toolsDisabled = Disabled || Posting;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "comment-composer");

        if (QuoteChip is not null)
        {
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "comment-composer__quote-chip");
            builder.AddContent(4, QuoteChip);
            builder.CloseElement();
        }

        // Formatting toolbar.
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "comment-composer__toolbar");
        builder.AddAttribute(7, "role", "toolbar");

        string boldLabel = L["Component_Composer_Bold"];
        builder.OpenElement(8, "button");
        builder.AddAttribute(9, "type", "button");
        builder.AddAttribute(10, "class", "comment-composer__tool");
        builder.AddAttribute(11, "data-testid", "composer-bold");
        builder.AddAttribute(12, "title", boldLabel);
        builder.AddAttribute(13, "aria-label", boldLabel);
        builder.AddAttribute(14, "disabled", toolsDisabled);
        builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => WrapAsync("**")));
        builder.AddMarkupContent(16, "<strong>B</strong>");
        builder.CloseElement();

        string italicLabel = L["Component_Composer_Italic"];
        builder.OpenElement(18, "button");
        builder.AddAttribute(19, "type", "button");
        builder.AddAttribute(20, "class", "comment-composer__tool");
        builder.AddAttribute(21, "data-testid", "composer-italic");
        builder.AddAttribute(22, "title", italicLabel);
        builder.AddAttribute(23, "aria-label", italicLabel);
        builder.AddAttribute(24, "disabled", toolsDisabled);
        builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => WrapAsync("*")));
        builder.AddMarkupContent(26, "<em>I</em>");
        builder.CloseElement();

        string underlineLabel = L["Component_Composer_Underline"];
        builder.OpenElement(28, "button");
        builder.AddAttribute(29, "type", "button");
        builder.AddAttribute(30, "class", "comment-composer__tool");
        builder.AddAttribute(31, "data-testid", "composer-underline");
        builder.AddAttribute(32, "title", underlineLabel);
        builder.AddAttribute(33, "aria-label", underlineLabel);
        builder.AddAttribute(34, "disabled", toolsDisabled);
        builder.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => WrapAsync("++")));
        builder.AddMarkupContent(36, "<span class=\"comment-composer__underline-glyph\">U</span>");
        builder.CloseElement();

        builder.AddMarkupContent(37, "<span class=\"comment-composer__tool-spacer\"></span>");

        string emojiLabel = L["Component_Composer_Emoji"];
        builder.OpenElement(38, "button");
        builder.AddAttribute(39, "type", "button");
        builder.AddAttribute(40, "class", "comment-composer__tool");
        builder.AddAttribute(41, "data-testid", "composer-emoji");
        builder.AddAttribute(42, "title", emojiLabel);
        builder.AddAttribute(43, "aria-label", emojiLabel);
        builder.AddAttribute(44, "disabled", toolsDisabled);
        builder.AddAttribute(45, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleEmojiPopover));
        builder.AddContent(46, "🙂");
        builder.CloseElement();

        builder.CloseElement();

        // Emoji popover with a click-away backdrop.
        if (_emojiOpen)
        {
            builder.OpenElement(47, "button");
            builder.AddAttribute(48, "type", "button");
            builder.AddAttribute(49, "class", "comment-composer__emoji-backdrop");
            // The backdrop is kept out of the tab order. It exists only to catch clicks outside
            // the popover.
            builder.AddAttribute(50, "aria-label", (string)L["Component_Composer_Cancel"]);
            builder.AddAttribute(51, "tabindex", "-1");
            builder.AddAttribute(52, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseEmojiPopover));
            builder.CloseElement();

            builder.OpenElement(54, "div");
            builder.AddAttribute(55, "class", "comment-composer__emoji-pop");
            builder.AddAttribute(56, "role", "menu");
            foreach (var emoji in s_emoji)
            {
                builder.OpenElement(57, "button");
                builder.AddAttribute(58, "type", "button");
                builder.AddAttribute(59, "class", "comment-composer__emoji");
                builder.AddAttribute(60, "role", "menuitem");
                // foreach gives each iteration its own emoji variable, so each lambda inserts the
                // emoji of its own button.
                builder.AddAttribute(61, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => InsertEmojiAsync(emoji)));
                builder.AddContent(62, emoji);
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        // Text input, bound on every keystroke.
        builder.OpenElement(63, "textarea");
        builder.AddAttribute(64, "class", "comment-composer__input os-input");
        builder.AddAttribute(65, "data-testid", TestId);
        // This limit matches the "/ 1000" counter below. Both count UTF-16 units, the same as
        // Value.Length.
        builder.AddAttribute(66, "maxlength", "1000");
        builder.AddAttribute(67, "rows", Rows);
        builder.AddAttribute(68, "placeholder", Placeholder);
        // Placeholder is used as the accessible name when no AriaLabel is given.
        builder.AddAttribute(69, "aria-label", AriaLabel ?? Placeholder);
        builder.AddAttribute(70, "disabled", toolsDisabled);
        builder.AddAttribute(71, "value", BindConverter.FormatValue(Value));
        builder.AddAttribute(72, "oninput", EventCallback.Factory.CreateBinder(
            this,
            async (string newValue) =>
            {
                Value = newValue;
                await NotifyValueChangedAsync();
            },
            Value));
        // This tells the renderer that the browser changes the value attribute itself. Without it,
        // re-renders could overwrite what the user typed.
        builder.SetUpdatesAttributeName("value");
        builder.AddElementReferenceCapture(73, reference => _textareaRef = reference);
        builder.CloseElement();

        // Footer: character count and actions.
        builder.OpenElement(75, "div");
        builder.AddAttribute(76, "class", "comment-composer__footer");

        builder.OpenElement(77, "span");
        builder.AddAttribute(78, "class", "comment-composer__count");
        builder.AddAttribute(79, "aria-live", "polite");
        builder.AddContent(80, Value.Length);
        builder.AddContent(81, " / 1000");
        builder.CloseElement();

        builder.OpenElement(83, "div");
        builder.AddAttribute(84, "class", "comment-composer__actions");

        // An unset OnCancel hides the button entirely instead of rendering a no-op.
        if (OnCancel.HasDelegate)
        {
            builder.OpenElement(85, "button");
            builder.AddAttribute(86, "type", "button");
            builder.AddAttribute(87, "class", "os-btn os-btn--ghost");
            builder.AddAttribute(88, "data-testid", "composer-cancel");
            // Cancel is blocked only while posting, so it stays usable when the composer is merely
            // Disabled.
            builder.AddAttribute(89, "disabled", Posting);
            builder.AddAttribute(90, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnCancel.InvokeAsync()));
            builder.AddContent(91, (string)L["Component_Composer_Cancel"]);
            builder.CloseElement();
        }

        builder.OpenElement(92, "button");
        builder.AddAttribute(93, "type", "button");
        builder.AddAttribute(94, "class", "os-btn os-btn--primary");
        builder.AddAttribute(95, "data-testid", PostTestId ?? "composer-post");
        // Post stays disabled for empty or whitespace-only text as well as while posting or
        // disabled.
        builder.AddAttribute(96, "disabled", Posting || Disabled || string.IsNullOrWhiteSpace(Value));
        builder.AddAttribute(97, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnSubmit.InvokeAsync()));
        builder.AddContent(98, (string)L["Component_Composer_Post"]);
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    private Task NotifyValueChangedAsync() => NotifyIfChangedAsync(Value);

    private Task NotifyIfChangedAsync(string value)
    {
        // Skip the callback when the text equals the last value reported or received. This keeps a
        // parent that feeds Value back in from getting the same string twice.
        if (string.Equals(value, _lastNotifiedValue, StringComparison.Ordinal))
        {
            return Task.CompletedTask;
        }

        _lastNotifiedValue = value;
        return ValueChanged.InvokeAsync(value);
    }

    protected override void OnParametersSet()
    {
        // Each value the parent passes in becomes the new baseline. An edit that only echoes the
        // parent's own value then raises no ValueChanged.
        _lastNotifiedValue = Value;
    }

    private void ToggleEmojiPopover() => _emojiOpen = !_emojiOpen;

    private void CloseEmojiPopover() => _emojiOpen = false;

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Only the first render imports the module and registers the shortcuts. Later renders
        // reuse _module and _textareaRef.
        if (!firstRender)
        {
            return;
        }

        // The JS interop may be unavailable during prerender; swallow the
        // three failure modes so the component still renders for flows that
        // never call into JS.
        try
        {
            _module = await JS.InvokeAsync<IJSObjectReference>("import", ModulePath);
            // The self reference lets the JS keydown listener call OnShortcut. It is released in
            // DisposeAsync.
            _selfRef = DotNetObjectReference.Create(this);
            await _module.InvokeVoidAsync("registerShortcuts", _textareaRef, _selfRef);
        }
        catch (JSDisconnectedException)
        {
            // Client disconnected — no shortcuts to wire.
        }
        catch (JSException)
        {
            // JS module not available. The component still works as a plain
            // textarea; only the shortcuts go missing.
        }
        catch (InvalidOperationException)
        {
            // Prerender cannot use interop.
        }
    }

    /// <summary>JS entrypoint for Ctrl+B / Ctrl+I / Ctrl+U. Called from the
    /// textarea's <c>keydown</c> listener with the kind string.</summary>
    [JSInvokable]
    public Task OnShortcut(string kind)
    {
        // Any kind string other than the three known ones is ignored.
        return kind switch
        {
            "bold" => WrapAsync("**"),
            "italic" => WrapAsync("*"),
            "underline" => WrapAsync("++"),
            _ => Task.CompletedTask,
        };
    }

    private async Task WrapAsync(string marker)
    {
        // The Ctrl shortcuts reach this path from JS even while the buttons are disabled, so the
        // guard is repeated here.
        if (Disabled || Posting)
        {
            return;
        }

        var (start, end) = await GetSelectionAsync();
        // Clamp the JS selection to the current text. The interop result can be stale, or absent
        // and defaulted, and Value may have changed since.
        var safeStart = Math.Clamp(start, 0, Value.Length);
        // The end is clamped to at least the start, so a reversed or out-of-range selection
        // becomes an empty range. For example, with a 5-character Value, start 8 and end 2 become
        // 5 and 5.
        var safeEnd = Math.Clamp(end, safeStart, Value.Length);

        string replacement;
        int caretStart;
        if (safeStart == safeEnd)
        {
            // No selection: drop a pair of markers on either side of the
            // caret so the user can type between them. The caret lands
            // between the two markers.
            replacement = marker + marker;
            // With the caret at 4 and marker "**", the text gets "****" there and the caret moves
            // to 6, between the two markers.
            caretStart = safeStart + marker.Length;
        }
        else
        {
            var inner = Value[safeStart..safeEnd];
            replacement = marker + inner + marker;
            // With a selection, the caret lands after the closing marker. For example, selecting
            // "hi" at 3..5 with "**" gives "**hi**" of length 6, so the caret is at 9.
            caretStart = safeStart + replacement.Length;
        }

        // Value is updated in .NET before the JS call, so the text change survives even if
        // replaceRange fails. Only caret placement depends on interop.
        Value = Value[..safeStart] + replacement + Value[safeEnd..];
        await ReplaceRangeAsync(safeStart, safeEnd, replacement, caretStart, caretStart);
        // Notify only after the DOM edit has been attempted, so the parent sees the same string
        // the textarea now holds.
        await NotifyIfChangedAsync(Value);
    }

    private async Task InsertEmojiAsync(string emoji)
    {
        if (Disabled || Posting)
        {
            return;
        }

        var (start, end) = await GetSelectionAsync();
        var safeStart = Math.Clamp(start, 0, Value.Length);
        var safeEnd = Math.Clamp(end, safeStart, Value.Length);

        Value = Value[..safeStart] + emoji + Value[safeEnd..];
        // The caret moves by emoji.Length in UTF-16 units. Many emoji are two or more units, so
        // this can be larger than 1.
        var caret = safeStart + emoji.Length;
        await ReplaceRangeAsync(safeStart, safeEnd, emoji, caret, caret);
        await NotifyIfChangedAsync(Value);
        // The popover closes only after the insert and the notification, so one pick inserts one
        // emoji.
        CloseEmojiPopover();
    }

    private async Task<(int Start, int End)> GetSelectionAsync()
    {
        if (_module is null)
        {
            // Without the module there is no selection to read. The text end is used instead, so
            // toolbar actions and emoji append at the end.
            return (Value.Length, Value.Length);
        }

        try
        {
            var result = await _module.InvokeAsync<SelectionResult?>("getSelection", _textareaRef);
            // A null result from JS is treated like no selection and falls back to the end of the
            // text.
            return result is null ? (Value.Length, Value.Length) : (result.Start, result.End);
        }
        catch (JSDisconnectedException)
        {
            return (Value.Length, Value.Length);
        }
        catch (JSException)
        {
            return (Value.Length, Value.Length);
        }
        catch (InvalidOperationException)
        {
            return (Value.Length, Value.Length);
        }
    }

    private async Task ReplaceRangeAsync(int start, int end, string insert, int caretStart, int caretEnd)
    {
        if (_module is null)
        {
            return;
        }

        try
        {
            await _module.InvokeVoidAsync(
                "replaceRange", _textareaRef, start, end, insert, caretStart, caretEnd);
        }
        catch (JSDisconnectedException)
        {
            // Client gone; no focus to restore.
        }
        catch (JSException)
        {
            // Module unavailable — Value is already updated, so only the
            // caret / focus restoration is lost.
        }
        catch (InvalidOperationException)
        {
            // Prerender can't use interop.
        }
    }

    /// <inheritdoc />
    public async ValueTask DisposeAsync()
    {
        // Shortcuts are unregistered before the module is disposed. The unregister call needs the
        // live module.
        if (_module is not null)
        {
            try
            {
                await _module.InvokeVoidAsync("unregisterShortcuts", _textareaRef);
            }
            catch (JSDisconnectedException)
            {
                // Client gone — skip.
            }
            catch (JSException)
            {
                // Module may have disposed itself already — swallow.
            }
            catch (InvalidOperationException)
            {
                // Prerender can't use interop — skip.
            }

            try
            {
                await _module.DisposeAsync();
            }
            catch (JSDisconnectedException)
            {
                // Client gone — skip.
            }
            catch (JSException)
            {
                // Module may have disposed itself already — swallow.
            }

            // Clearing the field makes a second DisposeAsync skip the interop calls.
            _module = null;
        }

        // The self reference is released last, after the listener that uses it has been removed.
        _selfRef?.Dispose();
        _selfRef = null;
    }

    /// <summary>Shape returned by the <c>getSelection</c> interop call.</summary>
    internal sealed class SelectionResult
    {
        public int Start { get; set; }

        public int End { get; set; }
    }
}
