namespace GarreLor.App.Shared.Pages.Moderation;

using Microsoft.AspNetCore.Components;

/// <summary>
/// Platform-wide moderation gate. Renders its content only when the current user holds the
/// 'Community.Manage' capability; non-moderators see an access-denied state.
/// </summary>
public partial class ModerationGate : ComponentBase
{
    /// <summary>
    /// Content shown to moderators with the 'Community.Manage' capability.
    /// </summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }
}
