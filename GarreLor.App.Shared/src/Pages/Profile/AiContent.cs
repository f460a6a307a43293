/*
 * Renders a profile page with one switch that turns the hiding of AI content on or off through the
 * injected filter service, and briefly shows a "saved" status after each change. The switch's
 * checked state is read from AiFilter.HideAiContent on every render, so the page keeps no copy of
 * the setting; its only local state is the short-lived _saved flag. The service is initialized
 * after the first render. The component subscribes to the service's OnChanged event when it
 * initializes and unsubscribes in Dispose, so changes made elsewhere re-render this page.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;

namespace GarreLor.App.Shared.Pages.Profile;

[Route("/profile/ai-content")]
public class AiContent : ComponentBase, IDisposable
{
    [Inject] private IStringLocalizer<ProfileResource> L { get; set; } = default!;
    [Inject] private IAiContentFilterService AiFilter { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;

    /// <summary>
    /// True for about two seconds after a toggle is saved, and decides whether the status paragraph
    /// is rendered at all.
    /// </summary>
    private bool _saved;

    /// <summary>
    /// Builds the title, the hero with a back link to /profile, the description, the labelled
    /// switch and the optional saved message; each sequence number must stay unique and fixed so
    /// the renderer can diff one render against the next.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<Microsoft.AspNetCore.Components.Web.PageTitle>(0);
        __builder.AddAttribute(1, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder2 => {
            __builder2.AddContent(2, (string?)L["AiContent_PageTitle"]);
        }));
        __builder.CloseComponent();
        __builder.AddMarkupContent(3, "\r\n\r\n");
        __builder.OpenElement(4, "div");
        __builder.AddAttribute(5, "class", "os-page");
        __builder.AddAttribute(6, "data-testid", "ai-content-page");
        __builder.AddAttribute(7, "b-09mef0k0vf");
        __builder.OpenComponent<GarreLor.App.Shared.Components.PageHero>(8);
        __builder.AddComponentParameter(9, "Title", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>((string?)L["AiContent_Title"]));
        __builder.AddComponentParameter(10, "Description", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>((string?)L["AiContent_Subtitle"]));
        __builder.AddAttribute(11, "Breadcrumb", (Microsoft.AspNetCore.Components.RenderFragment)(__builder2 => {
            __builder2.OpenElement(12, "a");
            __builder2.AddAttribute(13, "class", "page-hero__back");
            __builder2.AddAttribute(14, "href", "/profile");
            __builder2.AddAttribute(15, "data-testid", "ai-content-back");
            __builder2.AddAttribute(16, "b-09mef0k0vf");
            __builder2.AddMarkupContent(17, "← ");
            __builder2.AddContent(18, (string?)L["AiContent_Back"]);
            __builder2.CloseElement();
        }));
        __builder.CloseComponent();
        __builder.AddMarkupContent(19, "\r\n\r\n    ");
        __builder.OpenElement(20, "div");
        __builder.AddAttribute(21, "class", "os-page__content");
        __builder.AddAttribute(22, "b-09mef0k0vf");
        __builder.OpenElement(23, "section");
        __builder.AddAttribute(24, "class", "os-page__section");
        __builder.AddAttribute(25, "b-09mef0k0vf");
        __builder.OpenElement(26, "p");
        __builder.AddAttribute(27, "class", "ai-content-page__desc");
        __builder.AddAttribute(28, "b-09mef0k0vf");
        __builder.AddContent(29, (string?)L["AiContent_Description"]);
        __builder.CloseElement();
        __builder.AddMarkupContent(30, "\r\n\r\n            ");
        __builder.OpenElement(31, "label");
        __builder.AddAttribute(32, "class", "ai-content-page__toggle-row");
        __builder.AddAttribute(33, "b-09mef0k0vf");
        __builder.OpenElement(34, "span");
        __builder.AddAttribute(35, "class", "ai-content-page__toggle-label");
        __builder.AddAttribute(36, "b-09mef0k0vf");
        __builder.AddContent(37, (string?)L["AiContent_Toggle_Hide"]);
        __builder.CloseElement();
        __builder.AddMarkupContent(38, "\r\n                ");
        __builder.OpenElement(39, "span");
        __builder.AddAttribute(40, "class", "os-toggle");
        __builder.AddAttribute(41, "b-09mef0k0vf");
        __builder.OpenElement(42, "input");
        __builder.AddAttribute(43, "type", "checkbox");
        __builder.AddAttribute(44, "role", "switch");
        // One-way binding from the service: a click does not change this value directly; it goes
        // through HandleToggleChange and comes back on the next render.
        __builder.AddAttribute(45, "checked", AiFilter.HideAiContent);
        __builder.AddAttribute(46, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, HandleToggleChange));
        __builder.AddAttribute(47, "aria-label", (string?)L["AiContent_Toggle_Hide"]);
        __builder.AddAttribute(48, "data-testid", "ai-content-toggle");
        __builder.AddAttribute(49, "b-09mef0k0vf");
        __builder.CloseElement();
        __builder.AddMarkupContent(50, "\r\n                    <span class=\"os-toggle__track\" aria-hidden=\"true\" b-09mef0k0vf></span>");
        __builder.CloseElement();
        __builder.CloseElement();
        // The paragraph has role status and polite aria-live so that screen readers announce the
        // save without moving focus.
        if (_saved)
        {
            __builder.OpenElement(51, "p");
            __builder.AddAttribute(52, "class", "ai-content-page__saved");
            __builder.AddAttribute(53, "role", "status");
            __builder.AddAttribute(54, "aria-live", "polite");
            __builder.AddAttribute(55, "b-09mef0k0vf");
            __builder.AddContent(56, (string?)L["AiContent_Saved"]);
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
    }
    /// <summary>
    /// Paired with the unsubscribe in Dispose; without it, the service would keep a reference to
    /// this page and call into it after the page is removed.
    /// </summary>
    protected override void OnInitialized() => AiFilter.OnChanged += HandleFilterChanged;

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Loading happens only once, after the first render; before it finishes, the switch shows
        // whatever HideAiContent held at that moment.
        if (!firstRender) return;
        await AiFilter.InitializeAsync();
        // Redraws so that the switch reflects the value that InitializeAsync loaded.
        StateHasChanged();
    }

    private async Task HandleToggleChange(ChangeEventArgs e)
    {
        // Any value that is not a boolean true, including null, counts as false, which means
        // content is shown.
        var hide = e.Value is bool b && b;
        await AiFilter.SetAsync(hide);
        // Set only after SetAsync completes; if saving throws, no saved message appears.
        _saved = true;
        StateHasChanged();
        // Keeps the message visible for 2000 ms, then clears it with a second render.
        await Task.Delay(2000);
        _saved = false;
        StateHasChanged();
    }

    /// <summary>
    /// InvokeAsync runs StateHasChanged on the renderer's dispatcher, so the re-render is valid
    /// even when the event is raised from another thread.
    /// </summary>
    private void HandleFilterChanged() => InvokeAsync(StateHasChanged);

    /// <summary>
    /// Removes the handler added in OnInitialized so the service stops notifying a disposed
    /// component.
    /// </summary>
    public void Dispose() => AiFilter.OnChanged -= HandleFilterChanged;
}
