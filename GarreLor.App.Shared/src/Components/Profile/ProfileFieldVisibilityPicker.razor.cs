using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;
using GarreLor.Shared.Profile;

namespace GarreLor.App.Shared.Components.Profile;

/// <summary>
/// A single-select dropdown bound to a profile-field visibility value.
/// Three options only (Public / FollowersOnly / OnlyMe).
/// </summary>
public class ProfileFieldVisibilityPicker : ComponentBase
{
    /// <summary>
    /// This localizer supplies the display text for the three options. The option values stay as
    /// fixed enum names.
    /// </summary>
    [Inject] private IStringLocalizer<ComponentsResource> L { get; set; } = default!;

    /// <summary>
    /// The currently selected visibility.
    /// </summary>
    [Parameter] public ProfileFieldVisibility Value { get; set; }

    /// <summary>
    /// Two-way-bound callback (`Value="@…" ValueChanged="@…"`) fired when the
    /// author picks a different option; the page owns the backing field and
    /// pushes it back through Value's setter.
    /// </summary>
    [Parameter] public EventCallback<ProfileFieldVisibility> ValueChanged { get; set; }

    /// <summary>
    /// Aria-label for the select — typically the parent row's label so a
    /// screen reader announces "Gender visibility, Public visible (dropdown)".
    /// </summary>
    [Parameter] public string AriaLabel { get; set; }

    /// <summary>
    /// Optional test hook. When not set, no testid attribute is rendered.
    /// </summary>
    [Parameter] public string TestId { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "select");
        builder.AddAttribute(1, "class", "os-input profile-field-visibility-picker");
        // A null TestId makes Blazor leave the attribute out entirely.
        builder.AddAttribute(2, "data-testid", TestId);
        builder.AddAttribute(3, "aria-label", AriaLabel);
        // The select is bound through the enum name, which must match one of the option values
        // below. Otherwise no option appears selected.
        builder.AddAttribute(4, "value", Value.ToString());
        builder.AddAttribute(5, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, HandleChangeAsync));

        builder.OpenElement(6, "option");
        builder.AddAttribute(7, "value", "Public");
        builder.AddContent(8, L["ProfileVisibility_Public"]);
        builder.CloseElement();
        builder.AddMarkupContent(9, "\r\n    ");

        builder.OpenElement(10, "option");
        builder.AddAttribute(11, "value", "FollowersOnly");
        builder.AddContent(12, L["ProfileVisibility_FollowersOnly"]);
        builder.CloseElement();
        builder.AddMarkupContent(13, "\r\n    ");

        builder.OpenElement(14, "option");
        builder.AddAttribute(15, "value", "OnlyMe");
        builder.AddContent(16, L["ProfileVisibility_OnlyMe"]);
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// The change event carries the option value as a string. Anything that does not parse, or
    /// parses to a number outside the enum, is ignored so no undefined visibility reaches the page.
    /// </summary>
    private async Task HandleChangeAsync(ChangeEventArgs e)
    {
        // IsDefined is needed because TryParse accepts numeric strings: for example "7" parses
        // even when no member has the value 7.
        if (Enum.TryParse<ProfileFieldVisibility>(e.Value as string, out var visibility)
            && Enum.IsDefined(visibility))
        {
            await ValueChanged.InvokeAsync(visibility);
        }
    }
}
