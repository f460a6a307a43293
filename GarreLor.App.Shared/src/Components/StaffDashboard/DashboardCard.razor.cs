using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;

namespace GarreLor.App.Shared.Components.StaffDashboard;

/// <summary>
/// The shared wrapper card behind every dashboard card on /management: it owns
/// the loading/error states once, so the individual card components only supply
/// the <see cref="Title"/>, the <see cref="DashboardCardState"/>, and a
/// <see cref="ChildContent"/> body to show when the data has arrived.
/// </summary>
public class DashboardCard : ComponentBase
{
    [Inject] private IStringLocalizer<StaffDashboardResource> L { get; set; } = null!;

    /// <summary>The card's headline, already localized by the caller.</summary>
    [Parameter, EditorRequired] public string Title { get; set; } = null!;

    /// <summary>The element's <c>data-testid</c>, so every card carries a deterministic id.</summary>
    [Parameter, EditorRequired] public string TestId { get; set; } = null!;

    /// <summary>Whether the card is still loading, loaded, or failed.</summary>
    [Parameter] public DashboardCardState State { get; set; }

    /// <summary>Retries the card's data load after a failure; unused while loading/loaded.</summary>
    [Parameter] public EventCallback OnRetry { get; set; }

    /// <summary>The card's body, shown once its data has loaded.</summary>
    [Parameter] public RenderFragment? ChildContent { get; set; }

    /// <summary>Optional footer content (for example a link to a fuller view).</summary>
    [Parameter] public RenderFragment? Footer { get; set; }

    /// <summary>Whether the card spans both grid columns instead of one.</summary>
    [Parameter] public bool Wide { get; set; }

    /// <summary>
    /// The trailing space after os-card stays when the card is narrow; CSS class matching ignores
    /// it.
    /// </summary>
    private string WideModifier => Wide ? "dashboard-card--wide" : string.Empty;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Any state other than Loading or Failed, including Empty and the default value, falls
        // through to the body branch.
        var isLoading = State == DashboardCardState.Loading;

        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "dashboard-card os-card " + WideModifier);
        builder.AddAttribute(2, "data-testid", TestId);
        // Screen readers get aria-busy only while the skeleton is shown, so the content swap is
        // announced once.
        builder.AddAttribute(3, "aria-busy", isLoading ? "true" : "false");

        builder.OpenElement(4, "h2");
        builder.AddAttribute(5, "class", "dashboard-card__title");
        builder.AddContent(6, Title);
        builder.CloseElement();

        // Loading, Failed and content are exclusive: exactly one of the three blocks renders under
        // the title.
        if (isLoading)
        {
            builder.OpenComponent<LoadingSkeleton>(7);
            builder.AddComponentParameter(8, "Variant", "block");
            builder.AddComponentParameter(9, "Count", 3);
            builder.AddComponentParameter(10, "Height", "2.5rem");
            builder.CloseComponent();
        }
        else if (State == DashboardCardState.Failed)
        {
            builder.OpenComponent<ErrorState>(11);
            builder.AddComponentParameter(12, "Description", L["Dashboard_LoadFailed"].Value);
            // Wrapped with this card as receiver so the retry click is dispatched through this
            // component's render cycle as well as the owner's.
            builder.AddComponentParameter(13, "OnRetry", EventCallback.Factory.Create(this, OnRetry));
            builder.AddComponentParameter(14, "RetryLabel", L["Dashboard_Retry"].Value);
            builder.CloseComponent();
        }
        else
        {
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "dashboard-card__body");
            // A null ChildContent renders nothing here, leaving an empty body div.
            builder.AddContent(17, ChildContent);
            builder.CloseElement();

            // The footer appears only in the content state, so a link never sits under a skeleton
            // or an error.
            if (Footer is not null)
            {
                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "class", "dashboard-card__footer");
                builder.AddContent(20, Footer);
                builder.CloseElement();
            }
        }

        builder.CloseElement();
    }
}
