/*
 * Text input with a suggestion list. Typing schedules a debounced search through SearchFunc and
 * keeps at most eight results. Each new input cancels the previous search's token, and every await
 * is followed by a token check, so an older, slower search cannot replace newer results. Arrow
 * keys, Enter, Escape, click and blur change the highlighted item and whether the list shows.
 * Committing a suggestion clears the input and the list, then passes the item to OnSelected.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace GarreLor.App.Shared.Components;

public class EntityAutocomplete<TItem> : ComponentBase, IDisposable
{
    private const int MaxSuggestions = 8;

    private string _input = string.Empty;
    private bool _open;
    private List<TItem> _suggestions = new();
    /// <summary>
    /// -1 means nothing is highlighted; otherwise it is an index into _suggestions.
    /// </summary>
    private int _highlighted = -1;
    private CancellationTokenSource? _searchCts;

    [Parameter] public string? Placeholder { get; set; }
    [Parameter, EditorRequired] public Func<string, CancellationToken, Task<IReadOnlyList<TItem>>> SearchFunc { get; set; } = null!;
    [Parameter, EditorRequired] public RenderFragment<TItem> OptionTemplate { get; set; } = null!;
    [Parameter] public EventCallback<TItem> OnSelected { get; set; }
    [Parameter] public string? TestId { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "os-autocomplete");

        builder.OpenElement(2, "input");
        builder.AddAttribute(3, "type", "text");
        builder.AddAttribute(4, "class", "os-input os-autocomplete__input");
        builder.AddAttribute(5, "value", _input);
        builder.AddAttribute(6, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnInput));
        builder.AddAttribute(7, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDown));
        builder.AddAttribute(8, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, OnBlur));
        builder.AddAttribute(9, "placeholder", Placeholder ?? string.Empty);
        // Element ids are built from TestId, so with a null TestId they become "-input", "-list"
        // and "-opt-0".
        builder.AddAttribute(10, "data-testid", TestId + "-input");
        builder.AddAttribute(11, "role", "combobox");
        builder.AddAttribute(12, "aria-expanded", _open ? "true" : "false");
        builder.AddAttribute(13, "aria-controls", TestId + "-list");
        builder.AddAttribute(14, "aria-autocomplete", "list");
        // A null value leaves the attribute out of the rendered element.
        builder.AddAttribute(15, "aria-activedescendant", _highlighted >= 0 ? $"{TestId}-opt-{_highlighted}" : null);
        builder.CloseElement();

        if (_open && _suggestions.Count > 0)
        {
            builder.OpenElement(16, "ul");
            builder.AddAttribute(17, "id", TestId + "-list");
            builder.AddAttribute(18, "class", "os-autocomplete__listbox");
            builder.AddAttribute(19, "role", "listbox");
            for (var i = 0; i < _suggestions.Count; i++)
            {
                // A separate copy per iteration, because the click lambda would otherwise capture
                // the shared loop variable and see its final value.
                var idx = i;
                var item = _suggestions[i];
                builder.OpenElement(20, "li");
                builder.AddAttribute(21, "id", $"{TestId}-opt-{idx}");
                builder.AddAttribute(22, "class", "os-autocomplete__option " + (idx == _highlighted ? "is-active" : null));
                builder.AddAttribute(23, "role", "option");
                builder.AddAttribute(24, "aria-selected", idx == _highlighted ? "true" : "false");
                builder.AddAttribute(25, "data-testid", TestId + "-option");
                builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CommitAsync(idx)));
                // Cancelling mousedown's default keeps focus in the input, so onblur does not
                // close the list and remove the option before its onclick fires.
                builder.AddEventPreventDefaultAttribute(27, "onmousedown", true);
                builder.AddContent(28, OptionTemplate(item));
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private async Task OnInput(ChangeEventArgs e)
    {
        _input = e.Value?.ToString() ?? string.Empty;
        await ScheduleSearchAsync();
    }

    private async Task ScheduleSearchAsync()
    {
        var previous = _searchCts;
        // The old search is cancelled first, even when the new input is too short to search.
        previous?.Cancel();

        var trimmed = _input.Trim();
        // Fewer than two characters after trimming closes and clears the list without searching,
        // so " a " never calls SearchFunc.
        if (trimmed.Length < 2)
        {
            previous?.Dispose();
            _searchCts = null;
            _suggestions.Clear();
            _highlighted = -1;
            _open = false;
            return;
        }

        _searchCts = new CancellationTokenSource();
        previous?.Dispose();
        var token = _searchCts.Token;

        try
        {
            // 250 ms debounce; another keystroke within it cancels the token, Task.Delay throws,
            // and the exception is caught below.
            await Task.Delay(250, token);
            if (token.IsCancellationRequested) return;

            var results = await SearchFunc(trimmed, token);
            if (token.IsCancellationRequested) return;

            // Null results count as empty, and only the first MaxSuggestions items are kept.
            _suggestions = (results ?? Array.Empty<TItem>()).Take(MaxSuggestions).ToList();
            _highlighted = _suggestions.Count > 0 ? 0 : -1;
            _open = _suggestions.Count > 0;
            // This runs after awaits, outside the event that started it, so the re-render is
            // requested explicitly.
            await InvokeAsync(StateHasChanged);
        }
        catch (TaskCanceledException) { /* swallowed when superseded */ }
        catch (OperationCanceledException) { }
    }

    private async Task OnKeyDown(KeyboardEventArgs e)
    {
        switch (e.Key)
        {
            case "ArrowDown":
                if (_suggestions.Count > 0)
                {
                    _open = true;
                    // Wraps around: with 3 suggestions, index 2 goes to 0, and -1 goes to 0.
                    _highlighted = (_highlighted + 1) % _suggestions.Count;
                }
                break;
            case "ArrowUp":
                if (_suggestions.Count > 0)
                {
                    _open = true;
                    // Going up from 0 or from -1 wraps to the last item.
                    _highlighted = _highlighted <= 0 ? _suggestions.Count - 1 : _highlighted - 1;
                }
                break;
            case "Escape":
                _open = false;
                _highlighted = -1;
                break;
            case "Enter":
                // Enter does nothing unless the list is open and the highlight points at an
                // existing item.
                if (_open && _highlighted >= 0 && _highlighted < _suggestions.Count)
                    await CommitAsync(_highlighted);
                break;
        }
    }

    private async Task CommitAsync(int index)
    {
        if (index < 0 || index >= _suggestions.Count) return;
        var picked = _suggestions[index];
        // Cancels any search still running so its results cannot reopen the list after the pick.
        _searchCts?.Cancel();
        _input = string.Empty;
        _suggestions.Clear();
        _highlighted = -1;
        _open = false;
        await OnSelected.InvokeAsync(picked);
    }

    /// <summary>
    /// Blur only hides the list and keeps the suggestions, so ArrowDown can show them again.
    /// </summary>
    private void OnBlur()
    {
        _open = false;
    }

    public void Dispose()
    {
        _searchCts?.Cancel();
        _searchCts?.Dispose();
    }
}
