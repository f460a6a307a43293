/*
 * Shows a localized access-denied message on help pages, with the body text chosen by which
 * audience the page requires.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;
using GarreLor.Domain.Entities.Support;

namespace GarreLor.App.Shared.Pages.Help;

public partial class HelpAccessDenied : ComponentBase
{
    [Parameter, EditorRequired]
    public RequiredAudience Audience { get; set; }

    /// <summary>
    /// Each known audience maps to its own resource key; any other value falls back to the
    /// Management text.
    /// </summary>
    private string BodyText => Audience switch
    {
        RequiredAudience.Management => H["Help_AccessDenied_Body_Management"],
        RequiredAudience.Moderation => H["Help_AccessDenied_Body_Moderation"],
        RequiredAudience.Developer => H["Help_AccessDenied_Body_Developer"],
        _ => H["Help_AccessDenied_Body_Management"]
    };

    [Inject] private IStringLocalizer<HelpResource> H { get; set; } = null!;
}
