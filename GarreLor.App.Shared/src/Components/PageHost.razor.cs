/*
 * Wraps page content in a page-scoped AppErrorBoundary and, on reconnect, picks one recovery in
 * order: reset a boundary showing an error, remount the content after a failed load, or notify
 * listeners.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.DependencyInjection;
using GarreLor.App.Shared.Services.Offline;

namespace GarreLor.App.Shared.Components;
public class PageHost:ComponentBase{
protected override void BuildRenderTree(RenderTreeBuilder __builder){__builder.OpenComponent(0,typeof(AppErrorBoundary));__builder.AddComponentParameter(1,"Scope",(object)ErrorBoundaryScope.Page);__builder.AddAttribute(2,"ChildContent",(RenderFragment)(__builder2=>{__builder2.AddContent(3,ChildContent);}));__builder.SetKey(_generation);__builder.AddComponentReferenceCapture(4,(__value)=>{_boundary=(AppErrorBoundary)__value;});__builder.CloseComponent();}

[Parameter] public RenderFragment? ChildContent { get; set; }
[Inject] private IServiceProvider Services { get; set; } = default!;

private AppErrorBoundary? _boundary;
/// <summary>
/// Render key of the boundary; a new value makes Blazor discard the boundary and everything under
/// it and build them again.
/// </summary>
private int _generation;

public ReconnectOutcome HandleReconnected()
{

if (_boundary?.HasError == true)
{
_boundary.Recover();
return ReconnectOutcome.RecoveredFromError;
}

// With no PageReconnectSignal registered this is null, and the call ends as Notified with nobody
// told.
var signal = Services.GetService<PageReconnectSignal>();
if (signal?.HasFailedLoad == true)
{
_generation++;
StateHasChanged();
return ReconnectOutcome.Remounted;
}

signal?.RaiseReconnected();
return ReconnectOutcome.Notified;
}}
