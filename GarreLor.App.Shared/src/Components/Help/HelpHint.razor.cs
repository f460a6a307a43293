/*
 * Renders a small icon button that opens HelpArticleModal for HelpKey, and renders nothing at all
 * while the contextual help flag is off. _open is the modal's IsVisible: Open sets it, the modal's
 * OnClose clears it. The modal reports the loaded article title back so the button's accessible
 * name can name that article.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;
using GarreLor.Shared.Configuration;

namespace GarreLor.App.Shared.Components.Help;

/// <summary>
/// Compact help icon button. Not a
/// tooltip — opens readable help (<see cref="HelpArticleModal"/>) fetched by
/// slug when flag-on. Renders nothing while <see cref="IFeatureFlags.ContextualHelpEnabled"/>
/// is off.
/// </summary>
public class HelpHint : ComponentBase
{
    /// <summary>
    /// Passed to the modal as IsVisible.
    /// </summary>
    private bool _open;
    /// <summary>
    /// Null until the modal's first fetch completes; a failed fetch sets it back to null.
    /// </summary>
    private string? _articleTitle;

    /// <summary>Registry key forwarded to the help modal (e.g. <c>checkout.reservation</c>).</summary>
    [Parameter, EditorRequired] public string HelpKey { get; set; } = string.Empty;

    [Inject] private IFeatureFlags Flags { get; set; } = null!;
    [Inject] private IStringLocalizer<ComponentsResource> L { get; set; } = null!;

    /// <summary>
    /// Loaded article title when the modal resolved one; otherwise the generic
    /// hint-label fallback.
    /// </summary>
    private string AriaLabel =>
        !string.IsNullOrEmpty(_articleTitle)
            ? string.Format(L["Help_Hint_Label"].Value, _articleTitle)
            : L["Help_Hint_LabelFallback"];

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // When the flag is off, neither the button nor the modal is rendered, so no article is
        // fetched.
        if (Flags.ContextualHelpEnabled)
        {
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "type", "button");
            builder.AddAttribute(2, "class", "help-hint");
            // The key is part of the test id, so several hints on one page can be told apart.
            builder.AddAttribute(3, "data-testid", "help-hint-" + HelpKey);
            // Before the first open, or after a failed load, the generic fallback label is used;
            // once a title is known, it is formatted into Help_Hint_Label.
            builder.AddAttribute(4, "aria-label", AriaLabel);
            builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Open));
            builder.AddAttribute(6, "b-hf7xk0u2zc");
            builder.AddMarkupContent(7, "<svg class=\"help-hint__icon\" aria-hidden=\"true\" viewBox=\"0 0 16 16\" width=\"16\" height=\"16\" b-hf7xk0u2zc><circle cx=\"8\" cy=\"8\" r=\"7\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.4\" b-hf7xk0u2zc></circle>\r\n            <path d=\"M5.6 6.1a2.4 2.4 0 1 1 3.4 2.2c-.8.5-1.2.9-1.2 1.7\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.4\" stroke-linecap=\"round\" b-hf7xk0u2zc></path>\r\n            <circle cx=\"8\" cy=\"11.6\" r=\"0.9\" fill=\"currentColor\" b-hf7xk0u2zc></circle></svg>");
            builder.CloseElement();
            builder.OpenComponent<HelpArticleModal>(8);
            builder.AddComponentParameter(9, "IsVisible", _open);
            // The help key doubles as the article slug.
            builder.AddComponentParameter(10, "Slug", HelpKey);
            builder.AddComponentParameter(11, "OnClose", EventCallback.Factory.Create(this, Close));
            builder.AddComponentParameter(12, "OnArticleTitleResolved", EventCallback.Factory.Create<string?>(this, HandleArticleTitleResolved));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Because the handler goes through an EventCallback bound to this component, HelpHint
    /// re-renders afterwards and passes the new IsVisible to the modal.
    /// </summary>
    private void Open()
    {
        _open = true;
    }

    private Task Close()
    {
        _open = false;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Called through an EventCallback, so the re-render that follows refreshes the button's
    /// aria-label.
    /// </summary>
    private void HandleArticleTitleResolved(string? title)
    {
        _articleTitle = title;
    }
}
