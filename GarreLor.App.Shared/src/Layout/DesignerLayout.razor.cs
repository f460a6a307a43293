/*
 * Wraps each page in a themed shell: a session banner, the routed body inside a page-scoped
 * AppErrorBoundary, and a tour host. The theme is probed only after the first render, so that
 * render passes a null _isDark to LayoutThemeAttribute.For. After probing, the layout subscribes
 * to theme changes and re-renders with each new value until Dispose detaches the handler.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using GarreLor.App.Shared.Services;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Components.Onboarding;

namespace GarreLor.App.Shared.Layout;

public class DesignerLayout : LayoutComponentBase, IDisposable
{
    [Inject] IThemeService ThemeService { get; set; } = default!;

    private const string ScopeId = "b-tsynninrxt";

    // nullable: null until the theme is probed
    private bool? _isDark;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "designer-layout");
        builder.AddAttribute(2, "data-theme", LayoutThemeAttribute.For(_isDark));
        builder.AddAttribute(3, ScopeId);

        builder.OpenComponent<SessionExpiredBanner>(4);
        builder.CloseComponent();

        builder.AddMarkupContent(5, "\r\n    ");

        builder.OpenElement(6, "main");
        builder.AddAttribute(7, "class", "designer-layout__content");
        builder.AddAttribute(8, "id", "main-content");
        builder.AddAttribute(9, ScopeId);
        builder.OpenComponent<AppErrorBoundary>(10);
        builder.AddComponentParameter(11, "Scope", ErrorBoundaryScope.Page);
        builder.AddAttribute(12, "ChildContent", (RenderFragment)(content => content.AddContent(13, Body)));
        builder.CloseComponent();
        builder.CloseElement();

        builder.AddMarkupContent(14, "\r\n    ");

        builder.OpenComponent<TourHost>(15);
        builder.CloseComponent();

        builder.CloseElement();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // Initialization completes before IsDarkMode is read and before the handler is
            // attached, so the first stored value reflects the probed theme.
            await ThemeService.InitializeAsync();
            _isDark = ThemeService.IsDarkMode;
            ThemeService.OnThemeChanged += HandleThemeChanged;
            // Needed because nothing else triggers a render after the first one; without it,
            // data-theme keeps the value computed from null until a theme change arrives.
            StateHasChanged();
        }
    }

    private void HandleThemeChanged()
    {
        _isDark = ThemeService.IsDarkMode;
        InvokeAsync(StateHasChanged);
    }

    public void Dispose()
    {
        ThemeService.OnThemeChanged -= HandleThemeChanged;
    }
}
