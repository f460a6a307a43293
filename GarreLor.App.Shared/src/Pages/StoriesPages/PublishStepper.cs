using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;

namespace GarreLor.App.Shared.Pages.StoriesPages;

/// <summary>
/// Progress strip shown at the top of the publish flow: details (1), cover (2), audio and
/// review (3). Steps before <see cref="CurrentStep"/> are marked done, the current one active.
/// </summary>
public class PublishStepper : ComponentBase
{
    private static readonly string[] StepKeys =
    {
        "PublishStepper_Details",
        "PublishStepper_Cover",
        "PublishStepper_Review",
    };

    [Inject] private IStringLocalizer<StoriesResource> L { get; set; } = default!;

    /// <summary>One-based index of the step the page belongs to.</summary>
    [Parameter] public int CurrentStep { get; set; } = 1;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "ol");
        builder.AddAttribute(1, "class", "publish-stepper");
        for (var i = 0; i < StepKeys.Length; i++)
        {
            var step = i + 1;
            var state = step < CurrentStep ? "done" : step == CurrentStep ? "active" : "upcoming";
            builder.OpenElement(2, "li");
            builder.SetKey(step);
            builder.AddAttribute(3, "class", $"publish-stepper__step publish-stepper__step--{state}");
            if (step == CurrentStep)
                builder.AddAttribute(4, "aria-current", "step");
            builder.OpenElement(5, "span");
            builder.AddAttribute(6, "class", "publish-stepper__number");
            builder.AddContent(7, step);
            builder.CloseElement();
            builder.OpenElement(8, "span");
            builder.AddAttribute(9, "class", "publish-stepper__label");
            builder.AddContent(10, L[StepKeys[i]].Value);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}
