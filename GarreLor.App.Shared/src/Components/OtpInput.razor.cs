/*
 * Renders Length single-character text boxes for a numeric code, keeping one char per box in an
 * array where '\0' means empty. The value comes in through OnParametersSet and goes out through
 * ValueChanged as BuildValue, the non-empty chars joined without gaps. Input events handle typing,
 * clearing and whole-code paste or autofill. Keydown handles backspace into the previous box and
 * arrow navigation. Focus moves through a JS eval that finds a box by its per-instance id.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace GarreLor.App.Shared.Components;

public class OtpInput : ComponentBase
{
    [Inject] private IJSRuntime JS { get; set; } = default!;

    [Parameter] public int Length { get; set; } = 4;
    [Parameter] public string Value { get; set; } = string.Empty;
    [Parameter] public EventCallback<string> ValueChanged { get; set; }

    /// <summary>
    /// A GUID prefix keeps box ids unique when several instances share a page; ids look like the
    /// prefix plus "-0", "-1" and so on.
    /// </summary>
    private readonly string _id = $"otp-{Guid.NewGuid():N}";
    private char[] _digits = Array.Empty<char>();

    protected override void OnParametersSet()
    {
        // Reallocates only when Length changes, then refills from Value unless Value already matches
        // the boxes; a missing or short Value leaves the trailing boxes empty as '\0'.
        if (_digits.Length != Length)
            _digits = new char[Length];
        else if (Value == BuildValue())
            return;

        for (int i = 0; i < Length; i++)
            _digits[i] = Value is not null && i < Value.Length ? Value[i] : default;
    }

    private string GetBoxId(int index) => $"{_id}-{index}";

    /// <summary>
    /// Bounds check so rendering cannot index past the array.
    /// </summary>
    private char GetDigit(int index) => index < _digits.Length ? _digits[index] : default;

    private async Task HandleInput(ChangeEventArgs e, int index)
    {
        // A null value is treated as empty and clears the box.
        string val = e.Value?.ToString() ?? string.Empty;
        if (string.IsNullOrEmpty(val))
        {
            _digits[index] = default;
        }
        else
        {
            // A paste or one-time-code autofill brings more than one new char (the whole code) into
            // this box: its digits fill this box and the ones after it, and the last one goes on
            // below as the newest char.
            var code = val.Length > (_digits[index] == default ? 1 : 2) ? val.Where(char.IsDigit).Take(Length - index).ToArray() : [];
            if (code.Length > 1)
            {
                code.CopyTo(_digits, index);
                index += code.Length - 1;
            }
            // Mobile keyboards can deliver a multi-char change if the maxlength
            // attribute was ignored en route — take the newest input char.
            char c = code.Length > 1 ? code[^1] : val[val.Length - 1];
            // A non-digit is rejected without raising ValueChanged; the re-render resets the box
            // to its stored char.
            if (!char.IsDigit(c))
            {
                StateHasChanged();
                return;
            }
            _digits[index] = c;
            // Focus stays on the last box once it is filled.
            if (index < Length - 1)
                await FocusBox(index + 1);
        }

        await ValueChanged.InvokeAsync(BuildValue());
        StateHasChanged();
    }

    private async Task HandleKeyDown(KeyboardEventArgs e, int index)
    {
        // Backspace on an empty box clears the previous box and moves there; on a filled box the
        // browser deletes the char and HandleInput clears it.
        if (e.Key == "Backspace" && _digits[index] == default && index > 0)
        {
            _digits[index - 1] = default;
            await FocusBox(index - 1);
            await ValueChanged.InvokeAsync(BuildValue());
            StateHasChanged();
        }
        else if (e.Key == "ArrowLeft" && index > 0)
        {
            await FocusBox(index - 1);
        }
        else if (e.Key == "ArrowRight" && index < Length - 1)
        {
            await FocusBox(index + 1);
        }
    }

    private async Task FocusBox(int index)
    {
        // Does nothing if the box is not in the DOM; selecting the text means the next keystroke
        // replaces the digit.
        await JS.InvokeVoidAsync("eval", $"(function(){{var el=document.getElementById('{GetBoxId(index)}');if(el){{el.focus();el.select();}}}})()");
    }

    /// <summary>
    /// Gaps collapse: boxes '1', '\0', '3' give "13". The equality check in OnParametersSet stops
    /// that echoed value from refilling the boxes as "13" plus an empty box.
    /// </summary>
    private string BuildValue() => new(_digits.Where(c => c != default).ToArray());

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "otp-container");
        __builder.AddAttribute(2, "role", "group");
        __builder.AddAttribute(3, "aria-label", $"One-time password input, {Length} digits");
        for (int i = 0; i < Length; i++)
        {
            // A for-loop variable is shared by every closure, so without this copy every handler
            // would see the final value of i.
            int index = i;
            __builder.OpenElement(4, "input");
            __builder.AddAttribute(5, "id", GetBoxId(index));
            __builder.AddAttribute(6, "class", "otp-box " + (GetDigit(index) != default ? "otp-box--filled" : ""));
            __builder.AddAttribute(7, "type", "text");
            __builder.AddAttribute(8, "inputmode", "numeric");
            // The input handler still copes with longer values, because some keyboards and
            // autofill ignore this limit.
            __builder.AddAttribute(9, "maxlength", "1");
            // Only the first box accepts one-time-code autofill, whose full code the paste branch
            // then spreads across the boxes.
            __builder.AddAttribute(10, "autocomplete", index == 0 ? "one-time-code" : "off");
            __builder.AddAttribute(11, "aria-label", $"Digit {index + 1} of {Length}");
            __builder.AddAttribute(12, "value", GetDigit(index) != default ? GetDigit(index).ToString() : "");
            __builder.AddAttribute(13, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => HandleInput(e, index)));
            __builder.AddAttribute(14, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, e => HandleKeyDown(e, index)));
            __builder.CloseElement();
        }
        __builder.CloseElement();
    }
}
