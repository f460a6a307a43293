/*
 * Minimal layout for authentication pages: the body sits inside a page-enter wrapper. Theme and
 * culture are set up after the first render, and each later theme change triggers a re-render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;

namespace GarreLor.App.Shared.Layout;

public class AuthLayout : LayoutComponentBase, IDisposable
{
    [Inject] private ICultureService CultureService { get; set; } = default!;
    [Inject] private IThemeService ThemeService { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "auth-layout");
        __builder.OpenElement(3, "div");
        __builder.AddAttribute(4, "class", "auth-content");
        __builder.OpenElement(6, "div");
        __builder.AddAttribute(7, "class", "os-page-enter");
        __builder.AddContent(9, Body);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // Theme before culture, as in the main layout; the immediate re-render shows the
            // result of both initialisations.
            await ThemeService.InitializeAsync();
            await CultureService.InitializeAsync();
            ThemeService.OnThemeChanged += HandleThemeChanged;
            this.StateHasChanged();
        }
    }

    private void HandleThemeChanged()
    {
        // Theme events may arrive outside the renderer's context, so the re-render goes through
        // InvokeAsync.
        InvokeAsync(StateHasChanged);
    }

    public void Dispose()
    {
        // Without this unsubscribe the theme service's event would keep a reference to the
        // disposed layout.
        ThemeService.OnThemeChanged -= HandleThemeChanged;
    }
}
