/*
 * Builds the app shell's markup: a themed root holding the optional animated backdrop, session and
 * version banners, sidebar, main column and overlay hosts, followed by a separate error dialog
 * outside that root. The page body is wrapped in a page-host component whose reference is kept, so
 * the offline indicator's reconnect callback can be forwarded to it. The service provider injected
 * here is what the boot partial uses to resolve optional starter-set services.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.App.Shared.Services.Offline;
using GarreLor.Shared.Configuration;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Layout;

/// <summary>
/// App shell (top header, sidebar, content). The boot concerns live in the
/// partial <c>AppLayout.razor.AuthChecksCompletionGate.cs</c> (auth +
/// profile-completion + starter set).
/// </summary>
public partial class AppLayout : LayoutComponentBase, IDisposable, IAsyncDisposable
{
    [Inject] private IServiceProvider ServiceProvider { get; set; } = null!;
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "app-layout");
        // The theme attribute is recomputed on each render from _isDark, which is null until the
        // boot partial has read the theme service, so the first render happens before the theme is
        // known.
        __builder.AddAttribute(2, "data-theme", LayoutThemeAttribute.For(_isDark));
        // The backdrop component is rendered only when at least one of the two flags is on; each
        // flag then reaches it as its own data attribute.
        if (Flags.AnimatedBackgroundLight || Flags.AnimatedBackgroundDark)
        {
            __builder.OpenComponent<AnimatedBackground>(4);
            __builder.CloseComponent();
        }
        __builder.OpenComponent<GarreLor.App.Shared.Components.SessionExpiredBanner>(5);
        __builder.CloseComponent();
        // The whitespace runs between components are static markup and only reproduce the
        // template's spacing.
        __builder.AddMarkupContent(6, "\r\n    ");
        __builder.OpenComponent<GarreLor.App.Shared.Components.VersionUpdateNotice>(7);
        __builder.CloseComponent();
        __builder.AddMarkupContent(8, "\r\n\r\n    ");
        __builder.OpenElement(9, "div");
        __builder.AddAttribute(10, "class", "app-sidebar");
        __builder.OpenComponent<SideNav>(12);
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.AddMarkupContent(13, "\r\n\r\n    ");
        __builder.OpenElement(14, "div");
        __builder.AddAttribute(15, "class", "app-main");
        // The skip link targets the main element below, whose tabindex of -1 lets it take focus
        // programmatically without entering the tab order.
        __builder.AddMarkupContent(17, "<a href=\"#main-content\" class=\"skip-link\">Skip to main content</a>\r\n\r\n        ");
        __builder.OpenComponent<TopHeader>(18);
        __builder.CloseComponent();
        __builder.AddMarkupContent(19, "\r\n        ");
        __builder.OpenComponent<TestModeBanner>(20);
        __builder.CloseComponent();
        __builder.AddMarkupContent(21, "\r\n        ");
        __builder.OpenComponent<GarreLor.App.Shared.Components.OfflineIndicator>(22);
        // When the connection comes back, the offline indicator calls HandleReconnected, which
        // forwards to the captured page host.
        __builder.AddComponentParameter(23, "OnReconnected", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, HandleReconnected)));
        __builder.CloseComponent();
        __builder.AddMarkupContent(24, "\r\n        ");
        __builder.OpenElement(25, "main");
        __builder.AddAttribute(26, "id", "main-content");
        __builder.AddAttribute(27, "class", "app-content");
        __builder.AddAttribute(28, "tabindex", "-1");
        __builder.OpenElement(30, "div");
        __builder.AddAttribute(31, "class", "os-page-enter");
        // The page host wraps Body inside the page-enter div; its instance is captured into
        // _pageHost, which the reconnect handler reads.
        __builder.OpenComponent<GarreLor.App.Shared.Components.PageHost>(33);
        __builder.AddComponentParameter(34, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            __builder2.AddContent(35, Body);
        }
        ));
        __builder.AddComponentReferenceCapture(36, __value => _pageHost = (GarreLor.App.Shared.Components.PageHost)__value);
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.CloseElement();
        // The legal footer appears only when the form-factor service reports exactly the string
        // Web; any other value omits it.
        if (FormFactor.GetFormFactor() == "Web")
        {
            __builder.OpenComponent<GarreLor.App.Shared.Components.LegalFooter>(37);
            __builder.CloseComponent();
        }
        // Audio player, assistant launcher and bottom navigation sit inside the main column, after
        // the page content.
        __builder.OpenComponent<GarreLor.App.Shared.Components.GlobalAudioPlayer>(38);
        __builder.CloseComponent();
        __builder.AddMarkupContent(39, "\r\n        ");
        __builder.OpenComponent<GarreLor.App.Shared.Components.Assistant.AssistantLauncher>(40);
        __builder.CloseComponent();
        __builder.AddMarkupContent(41, "\r\n        ");
        __builder.OpenComponent<BottomNav>(42);
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.AddMarkupContent(43, "\r\n\r\n    ");
        // Toasts, trophy celebrations, the onboarding tour and locale capture render after the
        // main column but still inside the themed root.
        __builder.OpenComponent<GarreLor.App.Shared.Components.ToastContainer>(44);
        __builder.CloseComponent();
        __builder.AddMarkupContent(45, "\r\n    ");
        __builder.OpenComponent<GarreLor.App.Shared.Components.TrophyCelebrationHost>(46);
        __builder.CloseComponent();
        __builder.AddMarkupContent(47, "\r\n    ");
        __builder.OpenComponent<GarreLor.App.Shared.Components.Onboarding.TourHost>(48);
        __builder.CloseComponent();
        __builder.AddMarkupContent(49, "\r\n    ");
        __builder.OpenComponent<GarreLor.App.Shared.Components.LocaleCapture>(50);
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.AddMarkupContent(51, "\r\n\r\n");
        // The element with id blazor-error-ui is the one the Blazor client script reveals on an
        // unhandled error; it sits after the themed root, and its texts come from the general
        // resource strings.
        __builder.OpenElement(52, "div");
        __builder.AddAttribute(53, "id", "blazor-error-ui");
        __builder.AddAttribute(54, "data-nosnippet");
        __builder.OpenElement(56, "div");
        __builder.AddAttribute(57, "class", "blazor-error-card");
        // The card is marked as a modal alert dialog, labelled by the heading and described by the
        // message paragraph, whose ids match below.
        __builder.AddAttribute(58, "role", "alertdialog");
        __builder.AddAttribute(59, "aria-modal", "true");
        __builder.AddAttribute(60, "aria-labelledby", "blazor-error-title");
        __builder.AddAttribute(61, "aria-describedby", "blazor-error-message");
        __builder.AddMarkupContent(63, "<div class=\"blazor-error-icon\" aria-hidden=\"true\"><svg xmlns=\"http://www.w3.org/2000/svg\" width=\"24\" height=\"24\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.75\" stroke-linecap=\"round\" stroke-linejoin=\"round\"><path d=\"M12 9v4\"></path>\r\n                <path d=\"M10.36 3.6 2.5 17.1A1.9 1.9 0 0 0 4.14 20h15.72a1.9 1.9 0 0 0 1.64-2.9L13.64 3.6a1.9 1.9 0 0 0-3.28 0Z\"></path>\r\n                <path d=\"M12 17h.01\"></path></svg></div>\r\n        ");
        __builder.OpenElement(64, "h2");
        __builder.AddAttribute(65, "id", "blazor-error-title");
        __builder.AddAttribute(66, "class", "blazor-error-title");
        __builder.AddContent(68, (LG)["General_ErrorTitle"]);
        __builder.CloseElement();
        __builder.AddMarkupContent(69, "\r\n        ");
        __builder.OpenElement(70, "p");
        __builder.AddAttribute(71, "id", "blazor-error-message");
        __builder.AddAttribute(72, "class", "blazor-error-message");
        __builder.AddContent(74, (LG)["General_ErrorOccurred"]);
        __builder.CloseElement();
        __builder.AddMarkupContent(75, "\r\n        ");
        __builder.OpenElement(76, "p");
        __builder.AddAttribute(77, "class", "blazor-error-hint");
        __builder.AddContent(79, (LG)["General_ErrorReloadHint"]);
        __builder.CloseElement();
        __builder.AddMarkupContent(80, "\r\n        ");
        __builder.OpenElement(81, "a");
        // The reload link is a plain anchor; its href of . resolves to the directory of the
        // current URL.
        __builder.AddAttribute(82, "href", ".");
        __builder.AddAttribute(83, "class", "reload blazor-error-reload");
        __builder.AddContent(85, (LG)["General_Reload"]);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
    }

    private void HandleReconnected()
    {
        // Null-conditional because the reference is set only once the page host has rendered; a
        // reconnect before that is dropped.
        _pageHost?.HandleReconnected();
    }
}
