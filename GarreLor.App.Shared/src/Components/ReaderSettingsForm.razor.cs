/*
 * Renders a reader display-settings panel with three groups: font family choices, a font size
 * stepper held between 14 and 22 px, and line spacing choices. It also renders a reset button. The
 * form keeps no state of its own. Every control builds a new settings value from the current Value
 * parameter and hands it to ValueChanged, so the shown selection changes only when the parent
 * passes the updated value back in. Helper methods wrap each label and segment button in a
 * render-tree region, so their fixed inner sequence numbers can repeat across calls.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Components;

/// <summary>
/// Display settings form: font family, font size, line height, reset.
/// Round-trips with <see cref="ReaderSettingsDto"/> via <see cref="ValueChanged"/>.
/// This component does NOT persist anything itself — the parent handles persistence.
/// </summary>
/// <remarks>
/// Mounted inside <see cref="ReaderSettingsPopover"/>.
/// </remarks>
public class ReaderSettingsForm : ComponentBase
{
    /// <summary>
    /// Read on every render to decide which choice is highlighted and what size is shown; falls
    /// back to ReaderSettingsDto.Default when the parent supplies nothing.
    /// </summary>
    [Parameter]
    public ReaderSettingsDto Value { get; set; } = ReaderSettingsDto.Default;

    /// <summary>
    /// Receives every edited value. The form never assigns Value itself, so clicks have no visible
    /// effect unless a parent feeds the result back in.
    /// </summary>
    [Parameter]
    public EventCallback<ReaderSettingsDto> ValueChanged { get; set; }

    [Inject] private IStringLocalizer<ComponentsResource> L { get; set; } = default!;

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed and unique within this method so the renderer can match
        // positions between renders. Each helper call takes up just one number because it opens
        // its own region.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "reader-settings-form");

        // Font family
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "reader-settings-form__group");
        AddGroupLabel(builder, 4, L["Component_ReaderSettings_FontFamily"]);
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "reader-settings-form__segmented");
        builder.AddAttribute(7, "role", "group");
        builder.AddAttribute(8, "aria-label", (string)L["Component_ReaderSettings_FontFamily"]);
        // A button is active only when the stored string equals its key exactly, so an
        // unrecognised FontFamily value leaves none of the three highlighted.
        AddSegmentButton(builder, 9, Value.FontFamily == "serif",
            "reader-settings-font-family-serif",
            "font-family: Georgia, 'Times New Roman', serif;",
            () => SetFontFamily("serif"),
            L["Component_ReaderSettings_Font_Serif"]);
        AddSegmentButton(builder, 10, Value.FontFamily == "sans",
            "reader-settings-font-family-sans",
            "font-family: system-ui, -apple-system, 'Segoe UI', sans-serif;",
            () => SetFontFamily("sans"),
            L["Component_ReaderSettings_Font_Sans"]);
        AddSegmentButton(builder, 11, Value.FontFamily == "dyslexic",
            "reader-settings-font-family-dyslexic",
            "font-family: 'OpenDyslexic', Georgia, serif;",
            () => SetFontFamily("dyslexic"),
            L["Component_ReaderSettings_Font_Dyslexic"]);
        builder.CloseElement();
        builder.CloseElement();

        // Font size
        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "reader-settings-form__group");
        AddGroupLabel(builder, 14, L["Component_ReaderSettings_FontSize"]);
        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "reader-settings-form__stepper");

        builder.OpenElement(17, "button");
        builder.AddAttribute(18, "type", "button");
        builder.AddAttribute(19, "class", "reader-settings-form__step-btn");
        builder.AddAttribute(20, "data-testid", "reader-settings-font-size-decrement");
        builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DecrementSize));
        // Disabled at or below the 14 px floor. DecrementSize clamps as well, so the bound holds
        // even if a click still arrives.
        builder.AddAttribute(22, "disabled", Value.FontSize <= 14);
        builder.AddAttribute(23, "aria-label", "Decrease");
        builder.AddContent(24, "−");
        builder.CloseElement();

        builder.OpenElement(25, "span");
        builder.AddAttribute(26, "class", "reader-settings-form__step-preview");
        // The preview glyphs are drawn at the current size; for example, FontSize 18 produces the
        // style "font-size: 18px;".
        builder.AddAttribute(27, "style", $"font-size: {Value.FontSize}px;");
        builder.AddContent(28, "Aa");
        builder.CloseElement();

        builder.OpenElement(29, "span");
        builder.AddAttribute(30, "class", "reader-settings-form__step-value");
        builder.AddAttribute(31, "data-testid", "reader-settings-font-size-value");
        builder.AddContent(32, Value.FontSize);
        builder.AddContent(33, " px");
        builder.CloseElement();

        builder.OpenElement(34, "button");
        builder.AddAttribute(35, "type", "button");
        builder.AddAttribute(36, "class", "reader-settings-form__step-btn");
        builder.AddAttribute(37, "data-testid", "reader-settings-font-size-increment");
        builder.AddAttribute(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, IncrementSize));
        // Mirrors the clamp in IncrementSize, so the button is disabled once the size reaches 22.
        builder.AddAttribute(39, "disabled", Value.FontSize >= 22);
        builder.AddAttribute(40, "aria-label", "Increase");
        builder.AddContent(41, "+");
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();

        // Line height
        builder.OpenElement(42, "div");
        builder.AddAttribute(43, "class", "reader-settings-form__group");
        AddGroupLabel(builder, 44, L["Component_ReaderSettings_LineHeight"]);
        builder.OpenElement(45, "div");
        builder.AddAttribute(46, "class", "reader-settings-form__segmented");
        builder.AddAttribute(47, "role", "group");
        builder.AddAttribute(48, "aria-label", (string)L["Component_ReaderSettings_LineHeight"]);
        // Line-height buttons pass null for both test id and style, so those attributes are left
        // out entirely.
        AddSegmentButton(builder, 49, Value.LineHeight == "compact", null, null,
            () => SetLineHeight("compact"),
            L["Component_ReaderSettings_LineHeight_Compact"]);
        AddSegmentButton(builder, 50, Value.LineHeight == "normal", null, null,
            () => SetLineHeight("normal"),
            L["Component_ReaderSettings_LineHeight_Normal"]);
        AddSegmentButton(builder, 51, Value.LineHeight == "relaxed", null, null,
            () => SetLineHeight("relaxed"),
            L["Component_ReaderSettings_LineHeight_Relaxed"]);
        builder.CloseElement();
        builder.CloseElement();

        // Reset
        builder.OpenElement(52, "button");
        builder.AddAttribute(53, "type", "button");
        builder.AddAttribute(54, "class", "reader-settings-form__reset");
        builder.AddAttribute(55, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetDefaults));
        builder.AddContent(56, (string)L["Component_ReaderSettings_Reset"]);
        builder.CloseElement();

        builder.CloseElement();
    }

    private static void AddGroupLabel(RenderTreeBuilder builder, int sequence, string text)
    {
        // The region gives the label its own sequence-number space, letting every call reuse 0 to
        // 2 without colliding with the caller's numbers.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "label");
        builder.AddAttribute(1, "class", "reader-settings-form__label");
        builder.AddContent(2, text);
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void AddSegmentButton(
        RenderTreeBuilder builder,
        int sequence,
        bool isActive,
        string? testId,
        string? style,
        Func<Task> onClick,
        string text)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        // An inactive button keeps a trailing space in its class string; only the is-active token
        // changes between renders.
        builder.AddAttribute(2, "class", "reader-settings-form__seg " + (isActive ? "is-active" : ""));
        // Optional attributes are skipped rather than given empty values. Their sequence numbers 3
        // and 4 stay reserved either way, so the renderer's diff still lines up.
        if (testId is not null)
        {
            builder.AddAttribute(3, "data-testid", testId);
        }
        if (style is not null)
        {
            builder.AddAttribute(4, "style", style);
        }
        builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.AddContent(6, text);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// All edits go through here; what happens next depends entirely on the parent's callback.
    /// </summary>
    private Task Emit(ReaderSettingsDto next) => ValueChanged.InvokeAsync(next);

    private Task SetFontFamily(string family) => Emit(Value with { FontFamily = family });
    private Task SetLineHeight(string lh) => Emit(Value with { LineHeight = lh });

    private Task IncrementSize()
    {
        // Clamps to 22. From 21 this emits 22, and at 22 it emits 22 again rather than 23.
        var next = Math.Min(22, Value.FontSize + 1);
        return Emit(Value with { FontSize = next });
    }

    private Task DecrementSize()
    {
        // Clamps to 14. From 15 this emits 14, and at 14 it emits 14 again.
        var next = Math.Max(14, Value.FontSize - 1);
        return Emit(Value with { FontSize = next });
    }

    /// <summary>
    /// Emits ReaderSettingsDto.Default as a whole rather than editing single fields of Value.
    /// </summary>
    private Task ResetDefaults() => Emit(ReaderSettingsDto.Default);
}
