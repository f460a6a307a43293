/*
 * Renders one button per entry in a fixed two-language list inside a labelled group. On each
 * render, every entry's code is compared case-insensitively with the culture service's current
 * culture, and the match is marked pressed and disabled. Clicking a button calls Select, which
 * repeats that comparison and only calls SetCultureAsync when the language actually differs.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;

namespace GarreLor.App.Shared.Components;

/// <summary>
/// Compact EN/DE segmented language switcher.
///
/// Wraps the existing <see cref="ICultureService"/> and renders every language
/// as a separate, always-visible button; the active language is pressed and
/// disabled. Embedded in <see cref="GateShell"/>.
/// </summary>
public class GateLanguageSwitcher : ComponentBase
{
    [Inject] private IStringLocalizer<ComingSoonResource> L { get; set; } = default!;
    [Inject] private ICultureService CultureService { get; set; } = default!;

    /// <summary>
    /// Buttons render in this order, and each code must match the culture service's value apart
    /// from letter case.
    /// </summary>
    private static readonly IReadOnlyList<LangOption> s_languages = new[]
    {
        new LangOption("en-US", "🇺🇸", "EN", "English"),
        new LangOption("de-DE", "🇩🇪", "DE", "Deutsch"),
    };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "gate-language-switcher");
        builder.AddAttribute(2, "role", "group");
        builder.AddAttribute(3, "aria-label", (string)L["GateLanguage_Label"]);

        foreach (var lang in s_languages)
        {
            // For example, a current culture of "EN-us" still marks the "en-US" button active.
            bool isActive = string.Equals(CultureService.CurrentCulture, lang.Code, StringComparison.OrdinalIgnoreCase);

            builder.OpenElement(4, "button");
            builder.AddAttribute(5, "type", "button");
            // For inactive buttons the null adds nothing, so the class ends with a trailing space.
            builder.AddAttribute(6, "class", "gate-language-switcher__pill " + (isActive ? "gate-language-switcher__pill--active" : null));
            builder.AddAttribute(7, "data-testid", "gate-lang-" + lang.Code);
            builder.AddAttribute(8, "aria-pressed", isActive ? "true" : "false");
            builder.AddAttribute(9, "aria-label", lang.AriaLabel);
            builder.AddAttribute(10, "disabled", isActive);
            // A foreach variable is new on each iteration, so each lambda keeps its own language
            // code.
            builder.AddAttribute(11, "onclick", EventCallback.Factory.Create(this, () => Select(lang.Code)));

            builder.OpenElement(12, "span");
            builder.AddAttribute(13, "class", "gate-language-switcher__flag");
            builder.AddAttribute(14, "aria-hidden", "true");
            builder.AddContent(15, lang.Flag);
            builder.CloseElement();

            builder.OpenElement(16, "span");
            builder.AddAttribute(17, "class", "gate-language-switcher__label");
            builder.AddContent(18, lang.ShortLabel);
            builder.CloseElement();

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private async Task Select(string code)
    {
        // This check is repeated here because the culture may have changed since this button was
        // rendered.
        if (string.Equals(CultureService.CurrentCulture, code, StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        await CultureService.SetCultureAsync(code);
    }

    private sealed record LangOption(
        string Code,
        string Flag,
        string ShortLabel,
        string AriaLabel);
}
