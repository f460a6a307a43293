/*
 * Renders the reader settings page: a title, a back link to the profile, a settings form and a
 * text preview styled from the current settings. The page holds no settings of its own, since
 * every render reads them from the injected settings service. The form's edits go to that service.
 * The page subscribes to the service's change event on init and re-renders when it fires. Dispose
 * removes that handler.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Pages.Profile;

[Route("/profile/reader-settings")]
public class ReaderSettings : ComponentBase, IDisposable
{
    /// <summary>
    /// Attribute name added with no value to each element this component renders, so that styles
    /// selected by this attribute match those elements.
    /// </summary>
    private const string ScopeAttribute = "b-45xnlunrl4";

    /// <summary>
    /// Added as raw markup, so the leading line breaks and spaces reach the DOM as they are.
    /// </summary>
    private const string PreviewText =
        "\r\n                Lorem ipsum dolor sit amet, consectetur adipiscing elit. Sed do eiusmod tempor" +
        "\r\n                incididunt ut labore et dolore magna aliqua. Ut enim ad minim veniam, quis" +
        "\r\n                nostrud exercitation ullamco laboris nisi ut aliquip ex ea commodo consequat." +
        "\r\n            ";

    [Inject] private IStringLocalizer<ProfileResource> L { get; set; } = null!;
    [Inject] private IStringLocalizer<ComponentsResource> LC { get; set; } = null!;
    [Inject] private IReaderSettingsService Settings { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;

    /// <summary>
    /// Read again on each access, so each render and the preview style use the service's latest
    /// settings.
    /// </summary>
    private ReaderSettingsDto Value => Settings.Current;

    /// <summary>
    /// The literal sequence numbers let the renderer match frames between renders, so each one must
    /// stay fixed to its call site.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        string title = LC["Component_ReaderSettings_Title"];
        string preview = LC["Component_ReaderSettings_Preview"];

        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(content => content.AddContent(2, title)));
        builder.CloseComponent();

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "reader-settings-page");
        builder.AddAttribute(5, "data-testid", "reader-settings-page");
        builder.AddAttribute(6, ScopeAttribute);

        builder.OpenComponent<PageHero>(7);
        builder.AddComponentParameter(8, "Title", title);
        builder.AddAttribute(9, "Breadcrumb", (RenderFragment)(crumb =>
        {
            crumb.OpenElement(10, "a");
            crumb.AddAttribute(11, "class", "page-hero__back");
            crumb.AddAttribute(12, "href", "/profile");
            crumb.AddAttribute(13, "data-testid", "reader-settings-back");
            crumb.AddAttribute(14, ScopeAttribute);
            crumb.AddMarkupContent(15, "← ");
            crumb.AddContent(16, (string)L["ReaderSettings_BackToProfile"]);
            crumb.CloseElement();
        }));
        builder.CloseComponent();

        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "os-page__content");
        builder.AddAttribute(19, ScopeAttribute);

        builder.OpenElement(20, "section");
        builder.AddAttribute(21, "class", "os-page__section");
        builder.AddAttribute(22, ScopeAttribute);
        builder.OpenComponent<ReaderSettingsForm>(23);
        builder.AddComponentParameter(24, "Value", Value);
        // Creating the callback with this as receiver makes the page re-render after each change
        // the form reports.
        builder.AddComponentParameter(25, "ValueChanged",
            EventCallback.Factory.Create<ReaderSettingsDto>(this, HandleChanged));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(26, "section");
        builder.AddAttribute(27, "class", "os-page__section");
        builder.AddAttribute(28, "aria-label", preview);
        builder.AddAttribute(29, ScopeAttribute);

        builder.OpenElement(30, "h2");
        builder.AddAttribute(31, "class", "os-page__section-heading");
        builder.AddAttribute(32, ScopeAttribute);
        builder.AddContent(33, preview);
        builder.CloseElement();

        builder.OpenElement(34, "p");
        builder.AddAttribute(35, "class", "reader-settings-page__preview-text");
        // For example, FontFamily "sans", FontSize 18 and LineHeight "relaxed" give "font-family:
        // system-ui, -apple-system, 'Segoe UI', sans-serif; font-size: 18px; line-height: 1.85;".
        builder.AddAttribute(36, "style", PreviewStyle);
        builder.AddAttribute(37, ScopeAttribute);
        builder.AddMarkupContent(38, PreviewText);
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // Subscribing before the await means a change the service raises during initialization
        // still triggers a re-render.
        Settings.OnChanged += HandleServiceChanged;
        await Settings.InitializeAsync();
    }

    /// <summary>
    /// Only forwards the new value to the service; this page keeps no copy of it.
    /// </summary>
    private Task HandleChanged(ReaderSettingsDto next) => Settings.SetAsync(next);

    /// <summary>
    /// InvokeAsync moves the re-render onto the renderer's context, since the event may fire from
    /// elsewhere.
    /// </summary>
    private void HandleServiceChanged() => InvokeAsync(StateHasChanged);

    private string PreviewStyle =>
        $"font-family: {MapFamily(Value.FontFamily)}; " +
        $"font-size: {Value.FontSize}px; " +
        $"line-height: {MapLineHeight(Value.LineHeight)};";

    /// <summary>
    /// Any value other than "sans" or "dyslexic", including null, falls back to the serif stack.
    /// </summary>
    private static string MapFamily(string family) => family switch
    {
        "sans" => "system-ui, -apple-system, 'Segoe UI', sans-serif",
        "dyslexic" => "'OpenDyslexic', Georgia, serif",
        _ => "Georgia, 'Times New Roman', serif",
    };

    /// <summary>
    /// Unrecognised or null values get the middle spacing of 1.6.
    /// </summary>
    private static string MapLineHeight(string lh) => lh switch
    {
        "compact" => "1.4",
        "relaxed" => "1.85",
        _ => "1.6",
    };

    public void Dispose()
    {
        // Detaches the handler so that the service stops calling into a disposed component.
        Settings.OnChanged -= HandleServiceChanged;
    }
}
