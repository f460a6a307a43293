/*
 * Edits a list of tags without owning it. The chips come from the Tags parameter, and every add or
 * remove builds a new list and raises TagsChanged, so the parent must pass the updated list back
 * before the change shows. Typing feeds OnInput, which schedules a debounced search whose results
 * fill a suggestion listbox. Arrow keys move the highlight, Enter or comma commits the highlighted
 * suggestion or the raw text, and Backspace on an empty box drops the last tag. _searchCts is
 * shared by the search, AddTagAsync and Dispose so that a superseded request is discarded instead
 * of refilling the list.
 */
using System.Threading;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Components;

/// <summary>
/// Comma/Enter-separated tag picker with live suggestion dropdown backed by the tag search endpoint.
/// </summary>
public class TagInputField : ComponentBase, IDisposable
{
    private const string ScopeId = "b-eayafbqr8v";

    [Inject] private IStringLocalizer<ComponentsResource> L { get; set; } = default!;
    [Inject] private IGarreLorApiClient ApiClient { get; set; } = default!;

    [Parameter] public IReadOnlyList<string> Tags { get; set; } = Array.Empty<string>();
    [Parameter] public EventCallback<IReadOnlyList<string>> TagsChanged { get; set; }
    [Parameter] public string? Placeholder { get; set; }

    /// <summary>
    /// At this count the input is disabled and its placeholder switches to the localized max
    /// message, and AddTagAsync refuses further tags.
    /// </summary>
    private const int MaxTags = 8;
    private const int MaxSuggestions = 8;

    private string _input = string.Empty;
    private bool _open;
    private List<TagDto> _suggestions = new();
    /// <summary>
    /// Index into _suggestions of the keyboard-highlighted option, or -1 for none; it drives
    /// aria-activedescendant, aria-selected and the is-active class.
    /// </summary>
    private int _highlighted = -1;
    private CancellationTokenSource? _searchCts;
    /// <summary>
    /// Set by a comma keydown and consumed by the next OnInput, which strips the already committed
    /// text up to the comma.
    /// </summary>
    private bool _commaPressed;

    private bool IsAtMax => Tags.Count >= MaxTags;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "os-taginput");
        builder.AddAttribute(2, ScopeId);
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "os-taginput__chips");
        builder.AddAttribute(5, ScopeId);
        foreach (var tag in Tags)
        {
            builder.OpenElement(6, "span");
            builder.AddAttribute(7, "class", "os-chip");
            builder.AddAttribute(8, ScopeId);
            builder.AddContent(9, tag);
            builder.AddMarkupContent(10, "\n");
            builder.OpenElement(11, "button");
            builder.AddAttribute(12, "type", "button");
            builder.AddAttribute(13, "class", "os-chip__remove");
            builder.AddAttribute(14, "aria-label", L["Component_TagInput_Remove"].Value);
            // The lambda captures this iteration's tag, so each chip's button removes its own tag.
            builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveTag(tag)));
            builder.AddAttribute(16, ScopeId);
            builder.AddMarkupContent(17, "×");
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.OpenElement(18, "input");
        builder.AddAttribute(19, "type", "text");
        builder.AddAttribute(20, "class", "os-taginput__input");
        builder.AddAttribute(21, "value", _input);
        builder.AddAttribute(22, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnInput));
        builder.AddAttribute(23, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDown));
        builder.AddAttribute(24, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, OnBlur));
        builder.AddAttribute(25, "placeholder", IsAtMax ? L["Component_TagInput_MaxReached"].Value : (Placeholder ?? string.Empty));
        // A false value makes Blazor leave the disabled attribute off entirely.
        builder.AddAttribute(26, "disabled", IsAtMax);
        builder.AddAttribute(27, "role", "combobox");
        builder.AddAttribute(28, "aria-expanded", _open ? "true" : "false");
        builder.AddAttribute(29, "aria-controls", "os-taginput-list");
        builder.AddAttribute(30, "aria-autocomplete", "list");
        // Null omits the attribute; otherwise it names the li id built in the option loop, so a
        // highlight of 2 gives os-taginput-opt-2.
        builder.AddAttribute(31, "aria-activedescendant", _highlighted >= 0 ? $"os-taginput-opt-{_highlighted}" : null);
        builder.AddAttribute(32, ScopeId);
        builder.CloseElement();
        builder.CloseElement();
        if (_open && _suggestions.Count > 0)
        {
            builder.OpenElement(33, "ul");
            builder.AddAttribute(34, "id", "os-taginput-list");
            builder.AddAttribute(35, "class", "os-taginput__listbox");
            builder.AddAttribute(36, "role", "listbox");
            builder.AddAttribute(37, ScopeId);
            for (var i = 0; i < _suggestions.Count; i++)
            {
                var idx = i;
                var suggestion = _suggestions[i];
                builder.OpenElement(38, "li");
                builder.AddAttribute(39, "id", $"os-taginput-opt-{idx}");
                builder.AddAttribute(40, "class", "os-taginput__option " + (idx == _highlighted ? "is-active" : null));
                builder.AddAttribute(41, "role", "option");
                builder.AddAttribute(42, "aria-selected", idx == _highlighted ? "true" : "false");
                builder.AddAttribute(43, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CommitSuggestion(idx)));
                // Cancelling mousedown's default keeps focus in the input, so OnBlur does not
                // close the list before the option's click fires.
                builder.AddEventPreventDefaultAttribute(44, "onmousedown", true);
                builder.AddAttribute(45, ScopeId);
                builder.AddContent(46, suggestion.Name);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    private async Task OnInput(ChangeEventArgs e)
    {
        var value = e.Value?.ToString() ?? string.Empty;
        // The comma key commits on keydown but its character still reaches the box, so the
        // text up to that comma, already committed, is dropped here.
        if (_commaPressed && value.Contains(','))
        {
            // For example "fantasy," becomes empty and "horror,my" becomes "my".
            value = value[(value.LastIndexOf(',') + 1)..];
        }
        _commaPressed = false;
        _input = value;
        await ScheduleSearchAsync();
    }

    private async Task ScheduleSearchAsync()
    {
        // Any pending search is cancelled first, even when the new text turns out too short to
        // search.
        _searchCts?.Cancel();
        var trimmed = _input.Trim();
        // With fewer than two non-space characters the suggestions are cleared and the list closes
        // without a request.
        if (trimmed.Length < 2)
        {
            _suggestions.Clear();
            _highlighted = -1;
            _open = false;
            return;
        }

        _searchCts = new CancellationTokenSource();
        var token = _searchCts.Token;
        try
        {
            // Debounce so we don't fire a request per keystroke while the user is still typing.
            await Task.Delay(250, token);
            // A keystroke within 250 ms cancels the token, so the delay throws and the catch below
            // ends this call; only the last pause in typing reaches the API.
            if (token.IsCancellationRequested) return;
            var results = await ApiClient.SearchTagsAsync(trimmed, MaxSuggestions, token);
            if (token.IsCancellationRequested) return;
            // Suggestions already present as tags, compared case-insensitively, are filtered out,
            // so a search returning 8 results can show fewer; a null result counts as empty.
            _suggestions = (results ?? Array.Empty<TagDto>())
                .Where(r => !Tags.Any(t => string.Equals(t, r.Name, StringComparison.OrdinalIgnoreCase)))
                .Take(MaxSuggestions)
                .ToList();
            // The first suggestion is pre-highlighted so Enter commits it; with no results the
            // list stays closed.
            _highlighted = _suggestions.Count > 0 ? 0 : -1;
            _open = _suggestions.Count > 0;
            await InvokeAsync(StateHasChanged);
        }
        catch (TaskCanceledException) { /* superseded */ }
        catch (OperationCanceledException) { /* unmounted */ }
    }

    private async Task OnKeyDown(KeyboardEventArgs e)
    {
        switch (e.Key)
        {
            case "ArrowDown":
                if (_suggestions.Count > 0)
                {
                    _open = true;
                    // The highlight wraps past the end: with 3 suggestions, 2 moves to 0, and -1
                    // also moves to 0.
                    _highlighted = (_highlighted + 1) % _suggestions.Count;
                }
                break;
            case "ArrowUp":
                if (_suggestions.Count > 0)
                {
                    _open = true;
                    // From 0 or -1 the highlight wraps to the last suggestion.
                    _highlighted = _highlighted <= 0 ? _suggestions.Count - 1 : _highlighted - 1;
                }
                break;
            case "Escape":
                _open = false;
                _highlighted = -1;
                break;
            case "Enter":
            case ",":
                _commaPressed = e.Key == ",";
                // The bounds check guards against a highlight left over from a list that has since
                // shrunk.
                if (_open && _highlighted >= 0 && _highlighted < _suggestions.Count)
                {
                    await CommitSuggestion(_highlighted);
                }
                else
                {
                    await CommitRaw();
                }
                break;
            case "Backspace":
                // Only an empty box deletes a tag, so Backspace while typing edits the text as
                // usual.
                if (string.IsNullOrEmpty(_input) && Tags.Count > 0)
                {
                    // Remove the last tag.
                    var last = Tags[^1];
                    await RemoveTag(last);
                }
                break;
        }
    }

    private async Task CommitSuggestion(int index)
    {
        // Out-of-range indexes are ignored instead of throwing.
        if (index < 0 || index >= _suggestions.Count) return;
        var name = _suggestions[index].Name;
        await AddTagAsync(name);
    }

    private async Task CommitRaw()
    {
        // Trailing commas are trimmed, so "drama,," commits "drama"; text made only of commas and
        // spaces commits nothing.
        var raw = (_input ?? string.Empty).Trim().TrimEnd(',').Trim();
        if (raw.Length == 0) return;
        await AddTagAsync(raw);
    }

    private async Task AddTagAsync(string raw)
    {
        if (IsAtMax) return;
        // Tags are stored lowercase, so "SciFi" is added as "scifi".
        var normalized = raw.Trim().ToLowerInvariant();
        if (string.IsNullOrWhiteSpace(normalized)) return;
        // Cancelling here stops a search still in flight from reopening the list after the commit.
        _searchCts?.Cancel();
        // A duplicate only clears the input and the list; TagsChanged is not raised.
        if (Tags.Any(t => string.Equals(t, normalized, StringComparison.OrdinalIgnoreCase)))
        {
            _input = string.Empty;
            _open = false;
            _suggestions.Clear();
            return;
        }
        var next = new List<string>(Tags) { normalized };
        _input = string.Empty;
        _suggestions.Clear();
        _highlighted = -1;
        _open = false;
        await TagsChanged.InvokeAsync(next);
    }

    private async Task RemoveTag(string tag)
    {
        // Every case-insensitive match is removed, not only the first.
        var next = Tags.Where(t => !string.Equals(t, tag, StringComparison.OrdinalIgnoreCase)).ToList();
        await TagsChanged.InvokeAsync(next);
    }

    private void OnBlur()
    {
        _open = false;
    }

    public void Dispose()
    {
        // Cancels a pending debounce or request so it stops instead of updating state after the
        // component is gone.
        _searchCts?.Cancel();
        _searchCts?.Dispose();
    }
}
