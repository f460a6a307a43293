using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;
using GarreLor.Shared.Configuration;
using GarreLor.Shared.Onboarding;
using GarreLor.App.Shared.Services;

namespace GarreLor.App.Shared.Components.Help;

/// <summary>
/// Top-header help affordance — a "?" button that opens a small
/// dismissable popover with these items:
/// <list type="bullet">
///   <item><description><b>"Restart this tour"</b> — only rendered when the
///   current route maps to a registered tour
///   (<see cref="TourRegistry.ForRoute"/> returns non-null) AND the flag-gated
///   onboarding tour is enabled. Clicking calls
///   <see cref="ITourProgressService.RestartAsync"/> for that route's tour key
///   and closes the popover. This is intentionally separate from the top-bar
///   Guide button (<c>TopHeaderBar</c>'s panel-reopen button) — that one
///   reopens the slide-in panel; this one restarts the tour walkthrough.</description></item>
///   <item><description><b>"Help centre"</b> — navigates to <c>/help</c>, and
///   <b>"Contact"</b> — navigates to <c>/help/contact</c>.
///   Only rendered when <see cref="IFeatureFlags.ContextualHelpEnabled"/> is
///   on (the article-backed help-centre stack's master switch).</description></item>
/// </list>
/// <para>
/// When the current route is NOT a registered tour and the contextual-help
/// flag is off, the component renders nothing at all (<see cref="ShowMenu"/> is
/// false) — no button, no popover.
/// </para>
/// </summary>
public class HelpMenuButton : ComponentBase, IDisposable
{
    [Inject] private IFeatureFlags Flags { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private ITourProgressService Tours { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;
    [Inject] private IServiceProvider Services { get; set; } = default!;
    [Inject] private IStringLocalizer<LayoutResource> L { get; set; } = default!;
    [Inject] private IStringLocalizer<TourResource> TourL { get; set; } = default!;

    /// <summary>
    /// Platform-aware tooltip resolver (S10): the web/desktop form factor
    /// renders the translated label; mobile form factors suppress it so the
    /// always-visible-text rule wins. Returns null on
    /// mobile so <c>title=""</c> isn't set either — leaving the resolved
    /// <c>aria-label</c> as the sole accessible name.
    /// </summary>
    private string? Tip(string key)
        => _isWeb ? L[key].Value : null;

    private bool _showPopover;
    private bool _isWeb;

    /// <summary>
    /// The active route's tour key, or null when the current route isn't a
    /// registered tour. Tracked as
    /// a field (rather than computed in a getter) so
    /// <see cref="ShowRestartItem"/> can be evaluated cheaply during render.
    /// </summary>
    private string? _currentTourKey;

    /// <summary>
    /// The "Restart this tour" item is shown only on a registered-tour route
    /// with the onboarding flag on — and only a LOGGED-IN
    /// user (restart is pointless on a tour that can't persist).
    /// </summary>
    private bool ShowRestartItem =>
        _currentTourKey is not null
        && TourFeatureFlags.IsTourEnabled(Flags, _currentTourKey)
        && AuthState.IsLoggedIn;

    private bool ShowMenu => Flags.ContextualHelpEnabled || ShowRestartItem;

    /// <summary>
    /// Nothing is emitted when neither the contextual-help flag nor the restart item applies, so
    /// the header never shows an empty button that opens an empty popover.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!ShowMenu)
            return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "help-menu-wrap");

        // Sequence numbers are fixed literals per call site so the diff can match elements across
        // renders; the gaps are harmless, but a number must never be reused or computed inside a
        // loop.
        builder.OpenElement(3, "button");
        builder.AddAttribute(4, "class", "header-btn");
        builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, TogglePopover));
        builder.AddAttribute(6, "aria-label", L["TopHeader_HelpMenu_Title"].Value);
        builder.AddAttribute(7, "title", Tip("TopHeader_HelpMenu_Title"));
        // This mirrors _showPopover so assistive tech reports the open state, and it must point at
        // the same id the popover div carries below.
        builder.AddAttribute(8, "aria-expanded", _showPopover ? "true" : "false");
        builder.AddAttribute(9, "aria-controls", "help-menu-popover");
        builder.AddAttribute(10, "data-testid", "help-menu-toggle");
        builder.AddMarkupContent(12,
            "<svg width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\">"
            + "<circle cx=\"12\" cy=\"12\" r=\"10\"></circle>"
            + "<path d=\"M9.09 9a3 3 0 0 1 5.83 1c0 2-3 3-3 3\"></path>"
            + "<line x1=\"12\" y1=\"17\" x2=\"12.01\" y2=\"17\"></line></svg>");
        builder.CloseElement();

        // The backdrop and popover exist only while open; the backdrop covers the page, so a click
        // anywhere outside the popover lands on it and closes the menu.
        if (_showPopover)
        {
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "help-menu-popover__backdrop");
            builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClosePopover));
            builder.CloseElement();

            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "help-menu-popover");
            builder.AddAttribute(20, "id", "help-menu-popover");
            builder.AddAttribute(21, "role", "dialog");
            builder.AddAttribute(22, "aria-modal", "true");
            builder.AddAttribute(23, "aria-label", L["TopHeader_HelpMenu_Title"].Value);
            builder.AddAttribute(24, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandlePopoverKeyDown));
            // A tabindex of -1 makes the popover focusable by script without putting it in the tab
            // order, so the Escape keydown handler can receive keys.
            builder.AddAttribute(25, "tabindex", "-1");
            builder.AddAttribute(26, "data-testid", "help-menu-popover");

            builder.OpenElement(28, "header");
            builder.AddAttribute(29, "class", "help-menu-popover__header");

            builder.OpenElement(31, "h2");
            builder.AddAttribute(32, "class", "help-menu-popover__title");
            builder.AddContent(34, L["TopHeader_HelpMenu_Title"].Value);
            builder.CloseElement();

            builder.OpenElement(36, "button");
            builder.AddAttribute(37, "type", "button");
            builder.AddAttribute(38, "class", "help-menu-popover__close");
            builder.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClosePopover));
            builder.AddAttribute(40, "aria-label", L["TopHeader_HelpMenu_Close"].Value);
            builder.AddMarkupContent(42,
                "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" aria-hidden=\"true\">"
                + "<line x1=\"18\" y1=\"6\" x2=\"6\" y2=\"18\"></line>"
                + "<line x1=\"6\" y1=\"6\" x2=\"18\" y2=\"18\"></line></svg>");
            builder.CloseElement();

            builder.CloseElement();

            builder.OpenElement(44, "ul");
            builder.AddAttribute(45, "class", "help-menu-popover__list");

            // This is re-evaluated at render time, so a flag flip, logout or route change between
            // opening and rendering hides the restart item without further state.
            if (ShowRestartItem)
            {
                builder.OpenElement(47, "li");
                builder.OpenElement(49, "button");
                builder.AddAttribute(50, "type", "button");
                builder.AddAttribute(51, "class", "help-menu-popover__item");
                builder.AddAttribute(52, "data-testid", "help-menu-restart");
                builder.AddAttribute(53, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleRestartAsync));
                builder.AddContent(55, TourL["Tour_Restart"].Value);
                builder.CloseElement();
                builder.CloseElement();
            }

            if (Flags.ContextualHelpEnabled)
            {
                builder.OpenElement(56, "li");
                builder.OpenElement(58, "a");
                builder.AddAttribute(59, "class", "help-menu-popover__item");
                builder.AddAttribute(60, "href", "/help");
                builder.AddAttribute(61, "data-testid", "help-menu-help-centre");
                builder.AddContent(63, L["TopHeader_HelpMenu_HelpCentre"].Value);
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(65, "li");
                builder.OpenElement(67, "a");
                builder.AddAttribute(68, "class", "help-menu-popover__item");
                builder.AddAttribute(69, "href", "/help/contact");
                builder.AddAttribute(70, "data-testid", "help-menu-contact");
                builder.AddContent(72, L["TopHeader_HelpMenu_Contact"].Value);
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// The form factor is resolved once and never refreshed; a missing IFormFactor registration
    /// counts as non-web, so tooltips stay off.
    /// </summary>
    protected override void OnInitialized()
    {
        // S10: suppress the purely-decorative help button's
        // tooltip on mobile form factors (always-visible-text rule);
        // the TourResource "Tour_Restart" item label is EXEMPT and
        // deliberately NOT wrapped in Tip() — it always reads from
        // TourResource.
        _isWeb = Services.GetService(typeof(IFormFactor)) is IFormFactor ff && ff.GetFormFactor() == "Web";

        // The key is computed before subscribing so the first render already knows whether the
        // current route has a tour.
        UpdateCurrentTourKey();
        // The handler stays attached until Dispose detaches it; without that, a disposed component
        // would keep receiving navigation events.
        Navigation.LocationChanged += HandleLocationChanged;
    }

    /// <summary>
    /// Query and fragment are stripped and a leading slash restored, so "story/edit?id=3#x" becomes
    /// "/story/edit" before the registry lookup.
    /// </summary>
    private void UpdateCurrentTourKey()
    {
        var uri = Navigation.ToBaseRelativePath(Navigation.Uri);
        var path = "/" + uri.Split('?')[0].Split('#')[0];
        _currentTourKey = TourRegistry.ForRoute(path)?.Key;
    }

    private void HandleLocationChanged(object? sender, Microsoft.AspNetCore.Components.Routing.LocationChangedEventArgs e)
    {
        UpdateCurrentTourKey();
        // LocationChanged may arrive off the renderer's context, so the re-render is marshalled
        // through InvokeAsync; the returned task is deliberately discarded.
        _ = InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// No explicit StateHasChanged is needed because the EventCallback re-renders the component
    /// after the handler returns.
    /// </summary>
    private void TogglePopover()
    {
        _showPopover = !_showPopover;
    }

    private void ClosePopover()
    {
        _showPopover = false;
    }

    private Task HandlePopoverKeyDown(KeyboardEventArgs e)
    {
        if (e.Key == "Escape")
            ClosePopover();
        return Task.CompletedTask;
    }

    /// <summary>
    /// The guard covers a route change that clears the key after the item was rendered but before
    /// the click is handled.
    /// </summary>
    private async Task HandleRestartAsync()
    {
        if (_currentTourKey is null)
            return;

        await Tours.RestartAsync(_currentTourKey);
        // The popover closes only after the restart completes; if RestartAsync throws, it stays
        // open and the exception propagates.
        _showPopover = false;
    }

    public void Dispose()
    {
        Navigation.LocationChanged -= HandleLocationChanged;
    }
}
