/*
 * Shows staff behind the Platform.Staff gate four counts from the rohtext.org import overview:
 * imported stories, imported authors, open AI failures and DLQ messages. It also links to the
 * failures and DLQ pages. The overview is fetched once after the first render and again from the
 * Retry button, and a null result switches to the error panel with Retry. Text is fixed German
 * markup, and every element carries the CssScope attribute.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs.Rohtext;
using System.Threading.Tasks;

namespace GarreLor.App.Shared.Pages.Management.Rohtext;

[Route("/management/rohtext")]
public class Index : ComponentBase
{
    /// <summary>
    /// Added as a value-less attribute to every element, both through AddAttribute and inside the
    /// raw markup strings, so styles keyed to it match all of them.
    /// </summary>
    private const string CssScope = "b-x0tmf9or6v";

    [Inject] private IGarreLorApiClient Api { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;
    [Inject] private ILogger<Index> Logger { get; set; } = default!;

    /// <summary>
    /// Null before the first load and whenever GetRohtextOverviewAsync returns null. _loading
    /// separates the two cases.
    /// </summary>
    private RohtextOverviewDto? _overview;

    /// <summary>
    /// Starts true so the first render shows the loading text rather than the error panel.
    /// </summary>
    private bool _loading = true;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent",
            (RenderFragment)(title => title.AddMarkupContent(2, "rohtext.org Import — GarreLor")));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\r\n\r\n");
        builder.OpenComponent<AuthGate>(4);
        builder.AddComponentParameter(5, "Policy", "Platform.Staff");
        builder.AddComponentParameter(6, "DeniedTestId", "management-gate-denied");
        builder.AddAttribute(7, "ChildContent", (RenderFragment)BuildPageContent);
        builder.CloseComponent();
    }

    private void BuildPageContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "rohtext-management os-page");
        builder.AddAttribute(10, "data-testid", "rohtext-management-page");
        builder.AddAttribute(11, CssScope);
        builder.AddMarkupContent(12,
            $"<header class=\"rohtext-management__header\" {CssScope}><h1 {CssScope}>rohtext.org Import</h1>\r\n"
            + $"            <p class=\"rohtext-management__lede\" {CssScope}>Übersicht und Verwaltung des rohtext.org-Katalogimports.</p></header>");

        if (_loading)
        {
            builder.AddMarkupContent(13, $"<p class=\"rohtext-management__loading\" {CssScope}>Wird geladen …</p>");
        }
        else if (_overview is null)
        {
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "rohtext-management__error");
            builder.AddAttribute(16, "data-testid", "rohtext-load-error");
            builder.AddAttribute(17, CssScope);
            builder.AddMarkupContent(18,
                $"<p {CssScope}>\r\n"
                + "                    Übersicht konnte nicht geladen werden. Bitte erneut versuchen —\r\n"
                + "                    die genaue Ursache (Auth oder Server) steht im Server-Log bzw. Sentry.\r\n"
                + "                </p>\r\n                ");
            builder.OpenElement(19, "button");
            builder.AddAttribute(20, "type", "button");
            builder.AddAttribute(21, "class", "os-btn");
            builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ReloadAsync));
            builder.AddAttribute(23, "data-testid", "rohtext-retry");
            builder.AddAttribute(24, CssScope);
            builder.AddMarkupContent(25, "\r\n                    Erneut laden\r\n                ");
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "rohtext-management__grid");
            builder.AddAttribute(28, "data-testid", "rohtext-metric-cards");
            builder.AddAttribute(29, CssScope);

            // Each card sits in its own region, so BuildMetricCard's inner numbers 0 to 9 can
            // repeat. The outer numbers 30, 41, 52 and 63 leave gaps for the whitespace markup
            // between cards.
            builder.OpenRegion(30);
            BuildMetricCard(builder, "rohtext-metric-stories", _overview.ImportedStoryCount, "Stories importiert");
            builder.CloseRegion();
            builder.AddMarkupContent(40, "\r\n                ");

            builder.OpenRegion(41);
            BuildMetricCard(builder, "rohtext-metric-authors", _overview.ImportedAuthorCount, "Autoren importiert");
            builder.CloseRegion();
            builder.AddMarkupContent(51, "\r\n                ");

            builder.OpenRegion(52);
            BuildMetricCard(builder, "rohtext-metric-failures", _overview.PendingFailureCount, "AI-Failures (offen)");
            builder.CloseRegion();
            builder.AddMarkupContent(62, "\r\n                ");

            builder.OpenRegion(63);
            BuildMetricCard(builder, "rohtext-metric-dlq", _overview.DlqMessageCount, "DLQ-Nachrichten");
            builder.CloseRegion();

            builder.CloseElement();

            builder.AddMarkupContent(73,
                $"<nav class=\"rohtext-management__nav\" {CssScope}>"
                + $"<a class=\"rohtext-management__nav-link\" href=\"/management/rohtext/failures\" data-testid=\"rohtext-nav-failures\" {CssScope}>\r\n"
                + "                    AI-Failures verwalten →\r\n"
                + "                </a>\r\n                "
                + $"<a class=\"rohtext-management__nav-link\" href=\"/management/rohtext/dlq\" data-testid=\"rohtext-nav-dlq\" {CssScope}>\r\n"
                + "                    DLQ-Nachrichten verwalten →\r\n"
                + "                </a></nav>");
        }

        builder.CloseElement();
    }

    /// <summary>
    /// value is an object, so any count type renders through AddContent. label is placed inside a
    /// markup string, so it is emitted as markup, and every caller passes a fixed literal.
    /// </summary>
    private static void BuildMetricCard(RenderTreeBuilder builder, string testId, object value, string label)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "rohtext-management__card");
        builder.AddAttribute(2, "data-testid", testId);
        builder.AddAttribute(3, CssScope);
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "rohtext-management__metric");
        builder.AddAttribute(6, CssScope);
        builder.AddContent(7, value);
        builder.CloseElement();
        builder.AddMarkupContent(8, "\r\n                    ");
        builder.AddMarkupContent(9, $"<div class=\"rohtext-management__label\" {CssScope}>{label}</div>");
        builder.CloseElement();
    }

    /// <summary>
    /// Fetching waits for the first render, so the loading text paints first. Later renders skip
    /// this method.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender)
        {
            return;
        }
        await LoadAsync();
    }

    /// <summary>
    /// Retry handler. Going through LoadAsync shows the loading text again before the request is
    /// sent.
    /// </summary>
    private async Task ReloadAsync() => await LoadAsync();

    private async Task LoadAsync()
    {
        _loading = true;
        // Rendering before the await lets a retry visibly return from the error panel to the
        // loading state.
        StateHasChanged();
        _ = AuthState.IsLoggedIn;
        // A null result counts as a failed load. _loading is cleared, so the error panel with
        // Retry renders and a warning is logged.
        _overview = await Api.GetRohtextOverviewAsync();
        _loading = false;
        if (_overview is null)
        {
            Logger.LogWarning(
                "Rohtext management overview returned null — the API call failed; see the "
                + "GetRohtextOverviewAsync log line for the HTTP status and cause.");
        }
        StateHasChanged();
    }
}
