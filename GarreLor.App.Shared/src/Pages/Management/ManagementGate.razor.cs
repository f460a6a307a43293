/*
 * Accepts nested content through ChildContent and holds no other state or logic.
 */
using Microsoft.AspNetCore.Components;

namespace GarreLor.App.Shared.Pages.Management;

public partial class ManagementGate : ComponentBase
{
    [Parameter] public RenderFragment? ChildContent { get; set; }
}
