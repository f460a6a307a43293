/*
 * Renders a language settings page that lists the entries of _languages as an accessible radio
 * group and marks the active one with a check icon. _activeCulture starts as en-US. After the
 * first render it is replaced by the value that the JavaScript function garreLorCulture.getCulture
 * returns. Clicking an item changes it again and passes the new code to
 * ICultureService.SetCultureAsync. The render tree is written by hand: every list item reuses the
 * same sequence numbers in the loop, so items are matched by position when the tree is compared.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;

namespace GarreLor.App.Shared.Pages.Settings;

[Route("/settings/language")]
public class Language : ComponentBase
{
    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private ICultureService CultureService { get; set; } = default!;
    [Inject] private IStringLocalizer<GeneralResource> L { get; set; } = default!;

    /// <summary>
    /// Code of the highlighted item, matched exactly against LanguageOption.Code; a stored value
    /// with no matching option leaves every item unchecked.
    /// </summary>
    private string _activeCulture = "en-US";

    private readonly List<LanguageOption> _languages = new()
    {
        new("en-US", "🇺🇸", "English", "English (US)"),
        new("de-DE", "🇩🇪", "German", "Deutsch"),
    };

    /// <summary>
    /// Raw SVG added with AddMarkupContent, so it is inserted as markup and not escaped as text.
    /// </summary>
    private const string CheckIconMarkup =
        "<svg class=\"language-page__check\" width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" aria-hidden=\"true\"><polyline points=\"20 6 9 17 4 12\"></polyline></svg>";

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The stored culture is read only once, after the first render, because JavaScript interop
        // is not available before the component has rendered.
        if (firstRender)
        {
            try
            {
                var stored = await JS.InvokeAsync<string?>("garreLorCulture.getCulture");
                // Re-rendering is requested only when the stored value differs. OnAfterRenderAsync
                // does not re-render by itself, and an unconditional StateHasChanged would add a
                // needless extra pass.
                if (!string.IsNullOrEmpty(stored) && stored != _activeCulture)
                {
                    _activeCulture = stored;
                    StateHasChanged();
                }
            }
            catch { }
        }
    }

    private async Task SelectLanguage(string code)
    {
        // Clicking the item that is already active does nothing, so SetCultureAsync is not called
        // again for the same code.
        if (code == _activeCulture) return;
        // The field is set before the await, so the re-render that the EventCallback triggers when
        // the handler finishes shows the new selection. For example, clicking de-DE while en-US is
        // active moves the check mark and passes "de-DE" to the service.
        _activeCulture = code;
        await CultureService.SetCultureAsync(code);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        // The page title text comes from the localizer, so it follows the current UI culture.
        builder.AddAttribute(1, "ChildContent", new RenderFragment(title =>
        {
            title.AddContent(2, L["Language_PageTitle"].Value);
        }));
        builder.CloseComponent();

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "language-page");
        builder.AddAttribute(5, "data-testid", "language-page");

        builder.OpenComponent<PageHero>(6);
        builder.AddComponentParameter(7, "Title", L["Language_Title"].Value);
        builder.AddComponentParameter(8, "Description", L["Language_Subtitle"].Value);
        builder.AddComponentParameter(9, "Breadcrumb", new RenderFragment(crumb =>
        {
            crumb.OpenElement(10, "a");
            crumb.AddAttribute(11, "class", "page-hero__back");
            crumb.AddAttribute(12, "href", "/profile");
            crumb.AddAttribute(13, "data-testid", "language-back");
            crumb.AddMarkupContent(14, "← ");
            crumb.AddContent(15, L["Language_BackToProfile"].Value);
            crumb.CloseElement();
        }));
        builder.CloseComponent();

        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "os-page__content");
        builder.OpenElement(18, "ul");
        builder.AddAttribute(19, "class", "language-page__list os-page__section");
        builder.AddAttribute(20, "role", "radiogroup");
        builder.AddAttribute(21, "aria-label", L["Language_Title"].Value);

        foreach (var lang in _languages)
        {
            var isActive = lang.Code == _activeCulture;

            builder.OpenElement(22, "li");
            // Inactive items keep a trailing space after the base class; only the active item adds
            // the modifier class.
            builder.AddAttribute(23, "class", "language-page__item " + (isActive ? "language-page__item--active" : ""));
            builder.AddAttribute(24, "role", "radio");
            builder.AddAttribute(25, "aria-checked", isActive ? "true" : "false");
            builder.AddAttribute(26, "tabindex", "0");
            // The foreach variable is a new variable on each pass, so each callback captures its
            // own lang.Code.
            builder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectLanguage(lang.Code)));

            builder.OpenElement(28, "span");
            builder.AddAttribute(29, "class", "language-page__flag");
            builder.AddAttribute(30, "aria-hidden", "true");
            builder.AddContent(31, lang.Flag);
            builder.CloseElement();

            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "language-page__info");
            builder.OpenElement(34, "span");
            builder.AddAttribute(35, "class", "language-page__name");
            builder.AddContent(36, lang.Name);
            builder.CloseElement();
            builder.OpenElement(37, "span");
            builder.AddAttribute(38, "class", "language-page__native");
            builder.AddContent(39, lang.NativeName);
            builder.CloseElement();
            builder.CloseElement();

            // The check icon sits after the info block inside the same li, and only for the active
            // item.
            if (isActive)
            {
                builder.AddMarkupContent(40, CheckIconMarkup);
            }

            builder.CloseElement();
        }

        // Closes, in order, the ul, the content div and the outer language-page div opened above.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    private record LanguageOption(string Code, string Flag, string Name, string NativeName);
}
