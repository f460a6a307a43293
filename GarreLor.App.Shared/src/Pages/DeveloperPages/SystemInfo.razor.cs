/*
 * Renders a developer diagnostics page at /developer/system-info, with a table of app version,
 * environment, form factor, UI culture, culture, local time zone and current UTC time.
 * OnInitialized reads the version and environment once into fields. BuildRenderTree sets the page
 * title and hands RenderPage to an AuthGate, under the Platform.Developer policy, as that gate's
 * child content. RenderPage calls RenderHeader and RenderRow to build the markup. Form factor,
 * cultures, time zone and time are read again on each render, while version and environment keep
 * the values captured at initialization.
 */
namespace GarreLor.App.Shared.Pages.DeveloperPages;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using System;
using System.Globalization;
using System.Reflection;

[Route("/developer/system-info")]
public class SystemInfo : ComponentBase
{
    /// <summary>
    /// Valueless attribute added to every element this component emits, so styles that select on it
    /// match; any new element needs it too.
    /// </summary>
    private const string CssScope = "b-01d3l31r1q";

    /// <summary>
    /// Inline SVG for the back button, inserted verbatim. It is aria-hidden because the button's
    /// aria-label gives the accessible name, and it carries the scope attribute itself because raw
    /// markup gets none added.
    /// </summary>
    private const string BackIconMarkup =
        "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\" b-01d3l31r1q><path d=\"M19 12H5M12 5l-7 7 7 7\" b-01d3l31r1q></path></svg>";

    /// <summary>
    /// Whitespace text emitted between table rows to keep the rendered markup indented.
    /// </summary>
    private const string RowSeparator = "\r\n                        ";

    [Inject]
    private IStringLocalizer<DeveloperResource> L { get; set; } = default!;
    [Inject]
    private NavigationManager Navigation { get; set; } = default!;

    [Inject]
    private ICultureService Culture { get; set; } = default!;

    [Inject]
    private IFormFactor FormFactor { get; set; } = default!;

    /// <summary>
    /// Replaced in OnInitialized; it stays "unknown" only when neither version source yields a
    /// value.
    /// </summary>
    private string _appVersion = "unknown";
    /// <summary>
    /// Null when neither environment variable is set, and the table then shows a dash.
    /// </summary>
    private string? _environment;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
        {
            title.AddContent(2, L["Developer_SystemInfoTitle"].Value);
            title.AddMarkupContent(3, " — ");
            title.AddContent(4, L["Developer_Title"].Value);
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(5, "\r\n\r\n");
        builder.OpenComponent<AuthGate>(6);
        builder.AddComponentParameter(7, "Policy", "Platform.Developer");
        builder.AddComponentParameter(8, "DeniedTestId", "developer-gate-denied");
        // The page body is handed over as a method group, so the gate decides where it is
        // rendered.
        builder.AddAttribute(9, "ChildContent", (RenderFragment)RenderPage);
        builder.CloseComponent();
    }

    private void RenderPage(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "os-page");
        builder.AddAttribute(2, "data-testid", "developer-system-info");
        builder.AddAttribute(3, CssScope);

        // The region gives RenderHeader its own sequence numbers starting at 0, so they cannot
        // clash with this method's numbers 0 to 37.
        builder.OpenRegion(4);
        RenderHeader(builder);
        builder.CloseRegion();

        builder.AddMarkupContent(5, "\r\n\r\n        ");

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "os-page__content");
        builder.AddAttribute(8, CssScope);
        builder.OpenElement(9, "section");
        builder.AddAttribute(10, "class", "os-page__section");
        builder.AddAttribute(11, "aria-labelledby", "developer-system-info-heading");
        builder.AddAttribute(12, CssScope);

        builder.OpenElement(13, "h2");
        builder.AddAttribute(14, "id", "developer-system-info-heading");
        builder.AddAttribute(15, "class", "os-page__section-heading");
        builder.AddAttribute(16, CssScope);
        builder.AddContent(17, L["Developer_SystemInfo_Heading"].Value);
        builder.CloseElement();

        builder.AddMarkupContent(18, "\r\n\r\n                ");

        builder.OpenElement(19, "table");
        builder.AddAttribute(20, "class", "developer-claims");
        builder.AddAttribute(21, "data-testid", "developer-system-info-table");
        builder.AddAttribute(22, CssScope);
        builder.OpenElement(23, "tbody");
        builder.AddAttribute(24, CssScope);

        // Each row takes its own outer sequence number (25, 27, ... 37) because RenderRow reuses
        // the inner numbers 0 to 7 inside its region.
        RenderRow(builder, 25, L["Developer_SystemInfo_AppVersion"].Value, _appVersion);
        builder.AddMarkupContent(26, RowSeparator);
        RenderRow(builder, 27, L["Developer_SystemInfo_Environment"].Value, _environment ?? "—");
        builder.AddMarkupContent(28, RowSeparator);
        RenderRow(builder, 29, L["Developer_SystemInfo_FormFactor"].Value, FormFactor.GetFormFactor());
        builder.AddMarkupContent(30, RowSeparator);
        RenderRow(builder, 31, L["Developer_SystemInfo_UICulture"].Value, CultureInfo.CurrentUICulture.Name);
        builder.AddMarkupContent(32, RowSeparator);
        RenderRow(builder, 33, L["Developer_SystemInfo_Culture"].Value, Culture.CurrentCulture);
        builder.AddMarkupContent(34, RowSeparator);
        RenderRow(builder, 35, L["Developer_SystemInfo_TimeZone"].Value, TimeZoneInfo.Local.Id);
        builder.AddMarkupContent(36, RowSeparator);
        // The "u" format gives the universal sortable form "yyyy-MM-dd HH:mm:ssZ". The value is
        // fixed at render time and changes only when the page renders again.
        RenderRow(builder, 37, L["Developer_SystemInfo_UtcNow"].Value, DateTime.UtcNow.ToString("u"));

        // Closes tbody, table, section, content div and page div, in that order, matching the five
        // elements still open.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "header");
        builder.AddAttribute(1, "class", "os-page__header");
        builder.AddAttribute(2, CssScope);

        builder.OpenElement(3, "button");
        builder.AddAttribute(4, "class", "os-page__back-btn");
        builder.AddAttribute(5, "type", "button");
        // Passing this as the receiver ties the callback to the component, so it re-renders after
        // the click handler runs.
        builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigation.NavigateTo("/developer")));
        builder.AddAttribute(7, "aria-label", L["Developer_BackToProfile"].Value);
        builder.AddAttribute(8, CssScope);
        builder.AddMarkupContent(9, BackIconMarkup);
        builder.CloseElement();

        builder.AddMarkupContent(10, "\r\n            ");

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "os-page__header-text");
        builder.AddAttribute(13, CssScope);

        builder.OpenElement(14, "h1");
        builder.AddAttribute(15, "class", "os-page__title");
        builder.AddAttribute(16, CssScope);
        builder.AddContent(17, L["Developer_SystemInfo_Heading"].Value);
        builder.CloseElement();

        builder.AddMarkupContent(18, "\r\n                ");

        builder.OpenElement(19, "p");
        builder.AddAttribute(20, "class", "os-page__subtitle");
        builder.AddAttribute(21, CssScope);
        builder.AddContent(22, L["Developer_SystemInfo_Description"].Value);
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Writes one tr holding a label th and a value td inside a region keyed by sequence. Because
    /// of the region, every row can use the same inner numbers. The value is typed object so that
    /// non-string values can be passed straight to AddContent.
    /// </summary>
    private static void RenderRow(RenderTreeBuilder builder, int sequence, string label, object? value)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "tr");
        builder.AddAttribute(1, CssScope);
        builder.OpenElement(2, "th");
        builder.AddAttribute(3, CssScope);
        builder.AddContent(4, label);
        builder.CloseElement();
        builder.OpenElement(5, "td");
        builder.AddAttribute(6, CssScope);
        builder.AddContent(7, value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    protected override void OnInitialized()
    {
        // GetEntryAssembly can return null, so this component's own assembly is used instead.
        var asm = System.Reflection.Assembly.GetEntryAssembly() ?? typeof(SystemInfo).Assembly;
        var info = asm.GetCustomAttribute<System.Reflection.AssemblyInformationalVersionAttribute>();
        _appVersion = info?.InformationalVersion ?? asm.GetName().Version?.ToString() ?? "unknown";
        // ASPNETCORE_ENVIRONMENT wins when both are set; DOTNET_ENVIRONMENT is read only when the
        // first is null.
        _environment =
            Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT")
            ?? Environment.GetEnvironmentVariable("DOTNET_ENVIRONMENT");
    }
}
