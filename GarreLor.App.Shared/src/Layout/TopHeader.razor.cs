/*
 * Renders the app's top bar by hand through a RenderTreeBuilder. On the left is a back or search
 * button and in the middle the Title. On the right are a payment test-mode pill, an AI-content
 * filter button with its popover, a help menu, theme and language buttons, and either a
 * notification bell or a sign-in button. OnInitializedAsync snapshots login state, form factor,
 * test mode and unread count into private fields, then subscribes to auth, AI-filter and
 * unread-count events whose handlers update fields and queue a re-render through InvokeAsync.
 * Click handlers navigate, flip the popover flag, or delegate to the theme and AI-filter services,
 * and Dispose removes the three subscriptions.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Components.Help;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace GarreLor.App.Shared.Layout;

/// <summary>
/// Implements IDisposable so the three event subscriptions made in OnInitializedAsync can be
/// detached when the component leaves the tree.
/// </summary>
public class TopHeader : ComponentBase, IDisposable
{
    /// <summary>
    /// Bare attribute added to every element built below and also written literally inside each
    /// inline SVG markup string, so scoped style rules keyed on it match both; changing it means
    /// changing every markup literal that embeds it as well.
    /// </summary>
    private const string ScopeId = "b-11w8hqy63n";

    /// <summary>
    /// Written with AddContent, so it is emitted as encoded text, not interpreted as markup.
    /// </summary>
    [Parameter] public string Title { get; set; } = "";
    /// <summary>
    /// When true the left slot holds the back button, otherwise the search button; exactly one of
    /// the two is rendered.
    /// </summary>
    [Parameter] public bool ShowBackButton { get; set; }

    [Inject] private IStringLocalizer<LayoutResource> L { get; set; } = default!;
    [Inject] private IExternalCheckoutPolicy CheckoutPolicy { get; set; } = default!;
    [Inject] private IServiceProvider Services { get; set; } = default!;
    [Inject] private Microsoft.Extensions.Configuration.IConfiguration Config { get; set; } = default!;
    [Inject] private INotificationPoller NotificationPoller { get; set; } = default!;
    [Inject] private IAiContentFilterService AiFilter { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;
    [Inject] private IThemeService ThemeService { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;

    /// <summary>
    /// Snapshots set in OnInitializedAsync; afterwards _isLoggedIn and _unreadCount change only
    /// through event handlers, _showAiPopover only through clicks and Escape, while
    /// _isStripeTestMode and _isWeb stay fixed for the component's life.
    /// </summary>
    private bool _isLoggedIn;
    private bool _isStripeTestMode;
    private bool _showAiPopover;
    private int _unreadCount;
    private bool _isWeb;

    // Tooltip helper — render `title` attr only on Web. Returns the
    // resolved string on Web, null otherwise so Blazor omits the
    // attribute entirely.
    private string? Tip(string key) => _isWeb ? L[key].Value : null;

    /// <summary>
    /// Each builder call carries a fixed sequence number that the renderer uses to diff one render
    /// against the next, so each number must stay tied to one source position and keep increasing
    /// through the method, including across branches such as 6-12 versus 13-19. Every OpenElement
    /// needs its CloseElement in the same branch or the tree nests wrongly.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "header");
        builder.AddAttribute(1, "class", "top-header top-header--v2");
        builder.AddAttribute(2, ScopeId);

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "top-header-left");
        builder.AddAttribute(5, ScopeId);
        if (ShowBackButton)
        {
            builder.OpenElement(6, "button");
            builder.AddAttribute(7, "class", "header-btn");
            // GoBack goes to a fixed route rather than to the previous page in history.
            builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GoBack));
            builder.AddAttribute(9, "aria-label", L["TopHeader_Back"].Value);
            builder.AddAttribute(10, "title", Tip("TopHeader_Back"));
            builder.AddAttribute(11, ScopeId);
            builder.AddMarkupContent(12, "<svg width=\"24\" height=\"24\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\" b-11w8hqy63n><path d=\"M19 12H5M12 19l-7-7 7-7\" b-11w8hqy63n></path></svg>");
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(13, "button");
            builder.AddAttribute(14, "class", "header-btn");
            builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigation.NavigateTo("/search")));
            builder.AddAttribute(16, "aria-label", L["TopHeader_Search"].Value);
            builder.AddAttribute(17, "title", Tip("TopHeader_Search"));
            builder.AddAttribute(18, ScopeId);
            builder.AddMarkupContent(19, "<svg width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\" b-11w8hqy63n><circle cx=\"11\" cy=\"11\" r=\"8\" b-11w8hqy63n></circle><path d=\"m21 21-4.3-4.3\" b-11w8hqy63n></path></svg>");
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.AddMarkupContent(20, "\r\n\r\n    ");
        builder.OpenElement(21, "span");
        builder.AddAttribute(22, "class", "top-header-title");
        builder.AddAttribute(23, ScopeId);
        builder.AddContent(24, Title);
        builder.CloseElement();

        builder.AddMarkupContent(25, "\r\n\r\n    ");
        builder.OpenElement(26, "div");
        builder.AddAttribute(27, "class", "top-header-right");
        builder.AddAttribute(28, ScopeId);

        // Driven by the flag fixed at initialization; role status with polite aria-live lets
        // screen readers announce it. Its title uses L directly instead of Tip, so this tooltip
        // appears on every form factor, not only Web.
        if (_isStripeTestMode)
        {
            builder.OpenElement(29, "span");
            builder.AddAttribute(30, "class", "top-header-test-pill");
            builder.AddAttribute(31, "role", "status");
            builder.AddAttribute(32, "aria-live", "polite");
            builder.AddAttribute(33, "data-testid", "stripe-test-mode-pill");
            builder.AddAttribute(34, "title", L["StripeTestMode_Tooltip"].Value);
            builder.AddAttribute(35, ScopeId);
            builder.AddContent(36, L["StripeTestMode_Pill"].Value);
            builder.CloseElement();
        }

        builder.OpenElement(37, "div");
        builder.AddAttribute(38, "class", "header-btn-ai-wrap");
        builder.AddAttribute(39, ScopeId);

        builder.OpenElement(40, "button");
        // Adds the active modifier while content hiding is on; when off the class string ends in a
        // trailing space, which the browser ignores.
        builder.AddAttribute(41, "class", "header-btn header-btn--ai-filter " + (AiFilter.HideAiContent ? "header-btn--ai-filter-active" : ""));
        builder.AddAttribute(42, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleAiPopover));
        builder.AddAttribute(43, "aria-label", L["TopHeader_AiFilter_Title"].Value);
        builder.AddAttribute(44, "title", Tip("TopHeader_AiFilter_Title"));
        // aria-expanded mirrors _showAiPopover, and aria-controls names the popover id assigned
        // further down, which exists in the page only while the popover is open.
        builder.AddAttribute(45, "aria-expanded", _showAiPopover ? "true" : "false");
        builder.AddAttribute(46, "aria-controls", "ai-filter-popover");
        builder.AddAttribute(47, "data-testid", "ai-filter-toggle");
        builder.AddAttribute(48, ScopeId);
        builder.AddMarkupContent(49, "<svg width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\" b-11w8hqy63n><path d=\"M12 3v3M12 18v3M3 12h3M18 12h3M5.5 5.5l2 2M16.5 16.5l2 2M5.5 18.5l2-2M16.5 7.5l2-2\" b-11w8hqy63n></path></svg>");
        builder.CloseElement();

        // The backdrop is emitted before the dialog, and clicking it calls CloseAiPopover, so a
        // click outside the dialog dismisses it.
        if (_showAiPopover)
        {
            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "ai-filter-popover__backdrop");
            builder.AddAttribute(52, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAiPopover));
            builder.AddAttribute(53, ScopeId);
            builder.CloseElement();

            builder.AddMarkupContent(54, "\r\n                ");
            builder.OpenElement(55, "div");
            builder.AddAttribute(56, "class", "ai-filter-popover");
            builder.AddAttribute(57, "id", "ai-filter-popover");
            builder.AddAttribute(58, "role", "dialog");
            builder.AddAttribute(59, "aria-modal", "true");
            builder.AddAttribute(60, "aria-label", L["TopHeader_AiFilter_Title"].Value);
            // Escape is caught on the dialog element itself, so it only fires while focus is
            // inside the popover; tabindex -1 lets the div take focus from script without entering
            // the tab order.
            builder.AddAttribute(61, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleAiPopoverKeyDown));
            builder.AddAttribute(62, "tabindex", "-1");
            builder.AddAttribute(63, "data-testid", "ai-filter-popover");
            builder.AddAttribute(64, ScopeId);

            builder.OpenElement(65, "header");
            builder.AddAttribute(66, "class", "ai-filter-popover__header");
            builder.AddAttribute(67, ScopeId);
            builder.OpenElement(68, "h2");
            builder.AddAttribute(69, "class", "ai-filter-popover__title");
            builder.AddAttribute(70, ScopeId);
            builder.AddContent(71, L["TopHeader_AiFilter_Title"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(72, "\r\n                        ");
            builder.OpenElement(73, "button");
            builder.AddAttribute(74, "type", "button");
            builder.AddAttribute(75, "class", "ai-filter-popover__close");
            builder.AddAttribute(76, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAiPopover));
            builder.AddAttribute(77, "aria-label", "Close");
            builder.AddAttribute(78, ScopeId);
            builder.AddMarkupContent(79, "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" b-11w8hqy63n><line x1=\"18\" y1=\"6\" x2=\"6\" y2=\"18\" b-11w8hqy63n></line>\r\n                                <line x1=\"6\" y1=\"6\" x2=\"18\" y2=\"18\" b-11w8hqy63n></line></svg>");
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(80, "\r\n                    ");
            builder.OpenElement(81, "div");
            builder.AddAttribute(82, "class", "ai-filter-popover__body");
            builder.AddAttribute(83, ScopeId);
            builder.OpenElement(84, "p");
            builder.AddAttribute(85, "class", "ai-filter-popover__desc");
            builder.AddAttribute(86, ScopeId);
            builder.AddContent(87, L["TopHeader_AiFilter_Description"].Value);
            builder.CloseElement();

            builder.AddMarkupContent(88, "\r\n                        ");
            builder.OpenElement(89, "label");
            builder.AddAttribute(90, "class", "ai-filter-popover__toggle-row");
            builder.AddAttribute(91, ScopeId);
            builder.OpenElement(92, "span");
            builder.AddAttribute(93, "class", "ai-filter-popover__toggle-label");
            builder.AddAttribute(94, ScopeId);
            builder.AddContent(95, L["TopHeader_AiFilter_Toggle"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(96, "\r\n                            ");
            builder.OpenElement(97, "span");
            builder.AddAttribute(98, "class", "os-toggle");
            builder.AddAttribute(99, ScopeId);
            builder.OpenElement(100, "input");
            builder.AddAttribute(101, "type", "checkbox");
            builder.AddAttribute(102, "role", "switch");
            // Reads the service on every render, so the switch follows changes made elsewhere once
            // HandleAiFilterChanged triggers a re-render.
            builder.AddAttribute(103, "checked", AiFilter.HideAiContent);
            // The change goes straight to the service through HandleAiToggleChange; no local copy
            // of the setting is kept.
            builder.AddAttribute(104, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleAiToggleChange));
            builder.AddAttribute(105, "aria-label", L["TopHeader_AiFilter_Toggle"].Value);
            builder.AddAttribute(106, ScopeId);
            builder.CloseElement();
            builder.AddMarkupContent(107, "\r\n                                <span class=\"os-toggle__track\" aria-hidden=\"true\" b-11w8hqy63n></span>");
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(108, "\r\n                        ");
            builder.OpenElement(109, "a");
            builder.AddAttribute(110, "class", "ai-filter-popover__more");
            // Plain link with no click handler, so the popover flag is left as it is when
            // following it.
            builder.AddAttribute(111, "href", "/profile/ai-content");
            builder.AddAttribute(112, ScopeId);
            builder.AddContent(113, L["TopHeader_AiFilter_MoreOptions"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.AddMarkupContent(114, "\r\n\r\n        ");
        // Opened with no parameters, so the help button is configured entirely by itself.
        builder.OpenComponent<HelpMenuButton>(115);
        builder.CloseComponent();

        builder.AddMarkupContent(116, "\r\n\r\n        ");
        builder.OpenElement(117, "button");
        builder.AddAttribute(118, "class", "header-btn");
        builder.AddAttribute(119, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleTheme));
        builder.AddAttribute(120, "aria-label", L["TopHeader_ToggleTheme"].Value);
        builder.AddAttribute(121, "title", Tip("TopHeader_ToggleTheme"));
        builder.AddAttribute(122, ScopeId);
        // Icon follows IsDarkMode: the sun while dark, the moon otherwise.
        if (ThemeService.IsDarkMode)
        {
            builder.AddMarkupContent(123, "<svg width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\" b-11w8hqy63n><circle cx=\"12\" cy=\"12\" r=\"4\" b-11w8hqy63n></circle>\r\n                    <path d=\"M12 2v2M12 20v2M4.93 4.93l1.41 1.41M17.66 17.66l1.41 1.41M2 12h2M20 12h2M6.34 17.66l-1.41 1.41M19.07 4.93l-1.41 1.41\" b-11w8hqy63n></path></svg>");
        }
        else
        {
            builder.AddMarkupContent(124, "<svg width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\" b-11w8hqy63n><path d=\"M21 12.79A9 9 0 1 1 11.21 3 7 7 0 0 0 21 12.79z\" b-11w8hqy63n></path></svg>");
        }
        builder.CloseElement();

        builder.AddMarkupContent(125, "\r\n\r\n        ");
        builder.OpenElement(126, "button");
        builder.AddAttribute(127, "class", "header-btn");
        builder.AddAttribute(128, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigation.NavigateTo("/settings/language")));
        builder.AddAttribute(129, "aria-label", L["TopHeader_Language"].Value);
        builder.AddAttribute(130, "title", Tip("TopHeader_Language"));
        builder.AddAttribute(131, ScopeId);
        builder.AddMarkupContent(132, "<svg width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\" b-11w8hqy63n><circle cx=\"12\" cy=\"12\" r=\"10\" b-11w8hqy63n></circle><line x1=\"2\" y1=\"12\" x2=\"22\" y2=\"12\" b-11w8hqy63n></line><path d=\"M12 2a15.3 15.3 0 0 1 4 10 15.3 15.3 0 0 1-4 10 15.3 15.3 0 0 1-4-10 15.3 15.3 0 0 1 4-10z\" b-11w8hqy63n></path></svg>");
        builder.CloseElement();

        // _isLoggedIn is refreshed by HandleAuthChanged, so this swaps between bell and sign-in
        // without reloading the page.
        if (_isLoggedIn)
        {
            builder.OpenElement(133, "button");
            builder.AddAttribute(134, "class", "header-btn header-btn--bell");
            builder.AddAttribute(135, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigation.NavigateTo("/notifications")));
            // The label carries the unread count because the visible badge below is aria-hidden.
            builder.AddAttribute(136, "aria-label", GetBellAriaLabel());
            // Same label as a tooltip, but only on Web, matching the rule Tip applies to the other
            // buttons.
            builder.AddAttribute(137, "title", _isWeb ? GetBellAriaLabel() : null);
            builder.AddAttribute(138, "data-testid", "top-header-notifications");
            builder.AddAttribute(139, ScopeId);
            builder.AddMarkupContent(140, "<svg width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\" b-11w8hqy63n><path d=\"M18 8A6 6 0 0 0 6 8c0 7-3 9-3 9h18s-3-2-3-9M13.73 21a2 2 0 0 1-3.46 0\" b-11w8hqy63n></path></svg>");
            // Badge only for positive counts, with FormatBadge capping the text.
            if (_unreadCount > 0)
            {
                builder.OpenElement(141, "span");
                builder.AddAttribute(142, "class", "header-btn__badge");
                builder.AddAttribute(143, "aria-hidden", "true");
                builder.AddAttribute(144, "data-testid", "top-header-notifications-badge");
                builder.AddAttribute(145, ScopeId);
                builder.AddContent(146, FormatBadge(_unreadCount));
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(147, "button");
            builder.AddAttribute(148, "class", "header-btn header-btn--signin");
            builder.AddAttribute(149, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigation.NavigateTo("/signin")));
            builder.AddAttribute(150, "aria-label", L["TopHeader_SignIn"].Value);
            builder.AddAttribute(151, "data-testid", "top-header-signin");
            builder.AddAttribute(152, ScopeId);
            builder.AddContent(153, L["TopHeader_SignIn"].Value);
            builder.CloseElement();
        }

        builder.CloseElement();
        // Closes the outer header element; the line above closes the right-hand div.
        builder.CloseElement();
    }

    /// <summary>
    /// Fields assigned before the first await are already set when the first render happens, since
    /// Blazor may render while the method is still pending.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        _isLoggedIn = AuthState.IsLoggedIn;

        // Form-factor lookup for the Tip() gate. Web = the only platform
        // where `title` tooltips are rendered.
        _isWeb = Services.GetService<IFormFactor>()?.GetFormFactor() == "Web";

        // Test mode is decided once, before first paint: external checkout
        // must be allowed and the configured publishable key a test key.
        var pk = Config["Stripe:PublishableKey"];
        _isStripeTestMode =
            CheckoutPolicy.AllowExternalCheckout &&
            !string.IsNullOrEmpty(pk) &&
            pk.StartsWith("pk_test_", StringComparison.Ordinal);

        // Handlers are attached before awaiting InitializeAsync, so any change the filter service
        // raises while it runs already reaches HandleAiFilterChanged. Dispose detaches the same
        // handlers.
        AuthState.OnAuthChanged += HandleAuthChanged;
        AiFilter.OnChanged += HandleAiFilterChanged;
        // TopHeader is a passive consumer of the shared unread-count service.
        _unreadCount = NotificationPoller.CurrentUnreadCount;
        // The count was read just before subscribing, so the bell starts from the service's
        // current value instead of zero until the next event arrives.
        NotificationPoller.OnUnreadCountChanged += HandleUnreadCountChanged;
        // The first render can run while this await is pending, so the AI button may first draw
        // with whatever HideAiContent holds before initialization finishes.
        await AiFilter.InitializeAsync();
    }

    /// <summary>
    /// The event may be raised outside the component's dispatcher; InvokeAsync marshals
    /// StateHasChanged onto it. The returned task is not awaited.
    /// </summary>
    private void HandleAuthChanged()
    {
        _isLoggedIn = AuthState.IsLoggedIn;
        InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Keeps no state of its own; the next render rereads HideAiContent from the service.
    /// </summary>
    private void HandleAiFilterChanged()
    {
        InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Always navigates to the home route, whatever page came before.
    /// </summary>
    private void GoBack()
    {
        Navigation.NavigateTo("/home");
    }

    /// <summary>
    /// Keeps the current theme id and flips only the mode, choosing from IsDarkResolved: resolved
    /// dark switches to Light, anything else switches to Dark.
    /// </summary>
    private async Task ToggleTheme()
    {
        await ThemeService.SetThemeAsync(
            ThemeService.CurrentThemeId,
            ThemeService.IsDarkResolved ? GarreLor.Shared.Theming.ThemeMode.Light : GarreLor.Shared.Theming.ThemeMode.Dark);
    }

    /// <summary>
    /// Both run through EventCallbacks bound to this component, which re-renders after each
    /// handler, so no StateHasChanged call is needed here.
    /// </summary>
    private void ToggleAiPopover() => _showAiPopover = !_showAiPopover;
    private void CloseAiPopover() => _showAiPopover = false;

    /// <summary>
    /// A value that is not a bool counts as off. The popover is left open, so the switch can be
    /// flipped repeatedly.
    /// </summary>
    private async Task HandleAiToggleChange(ChangeEventArgs e)
    {
        var on = e.Value is bool b && b;
        await AiFilter.SetAsync(on);
    }

    /// <summary>
    /// Keys other than Escape are ignored; a completed task is returned because there is no
    /// asynchronous work.
    /// </summary>
    private Task HandleAiPopoverKeyDown(KeyboardEventArgs e)
    {
        if (e.Key == "Escape") CloseAiPopover();
        return Task.CompletedTask;
    }

    /// <summary>
    /// The count passed by the poller replaces the field outright; the re-render is marshalled like
    /// the other event handlers.
    /// </summary>
    private void HandleUnreadCountChanged(int count)
    {
        _unreadCount = count;
        InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Zero or negative gives the localized base label alone; a count of 3 gives the base label
    /// followed by " (3 unread)", with the number formatted in the current culture.
    /// </summary>
    private string GetBellAriaLabel()
    {
        var baseLabel = L["TopHeader_Notifications"].Value;
        return _unreadCount <= 0
            ? baseLabel
            : string.Format(CultureInfo.CurrentCulture, "{0} ({1} unread)", baseLabel, _unreadCount);
    }

    /// <summary>
    /// Reached only with positive counts from the render path: 7 becomes "7", 99 stays "99", and
    /// 100 or more becomes "99+". Invariant culture keeps the digits free of culture-specific
    /// formatting.
    /// </summary>
    private static string FormatBadge(int count) => count <= 99
        ? count.ToString(CultureInfo.InvariantCulture)
        : "99+";

    /// <summary>
    /// Removing the handlers stops the shared services from keeping a reference to this instance
    /// and from queuing renders on it after it has been removed.
    /// </summary>
    public void Dispose()
    {
        AuthState.OnAuthChanged -= HandleAuthChanged;
        AiFilter.OnChanged -= HandleAiFilterChanged;
        NotificationPoller.OnUnreadCountChanged -= HandleUnreadCountChanged;
    }
}
