/*
 * Emits link markup for the named stylesheets into the document head, built by PageStylesheetSets
 * with each key resolved through Assets and added unencoded as a MarkupString.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace GarreLor.App.Shared.Components;

public class PageStylesheets:ComponentBase{
protected override void BuildRenderTree(RenderTreeBuilder __builder){__builder.OpenComponent(0,typeof(HeadContent));__builder.AddAttribute(1,"ChildContent",(RenderFragment)(__builder2=>{__builder2.AddContent(2,(MarkupString)PageStylesheetSets.BuildLinkMarkup(Stylesheets,key=>Assets[key]));}));__builder.CloseComponent();}

/// <summary>
/// EditorRequired only warns at design time; the value is not checked when rendering.
/// </summary>
[Parameter, EditorRequired] public IReadOnlyList<string> Stylesheets { get; set; } = default!;
}
