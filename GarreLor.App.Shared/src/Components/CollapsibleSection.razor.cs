/*
 * Renders a native details/summary accordion whose open or closed state the browser handles, so
 * the content still expands without any script. The summary holds a static chevron, the title, an
 * optional lede and an optional status chip whose tone maps to a modifier class. ChildContent goes
 * in the body. After the first render the component tries once to import a script module and call
 * its apply export. Any failure on that path is swallowed, so the markup keeps working on its own.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;

namespace GarreLor.App.Shared.Components;

/// <summary>
/// Native &lt;details&gt;/&lt;summary&gt; accordion with a rotating chevron, a title,
/// an optional lede, and an optional state chip. The disclosure behaviour is the browser's,
/// so it works without JS. After the first interactive render a script module is imported
/// and applied when a JS runtime is available.
/// </summary>
public class CollapsibleSection : ComponentBase
{
    private const string ModulePath = "./_content/GarreLor.App.Shared/js/collapsibleSections.js";
    private const string CssScope = "b-m2zu5eqfgm";

    /// <summary>
    /// This is raw markup, so the scope attribute is written inline in the string; elements added
    /// through AddAttribute get it from CssScope instead. The trailing line breaks and spaces are
    /// part of the emitted markup.
    /// </summary>
    private const string ChevronMarkup =
        "<span class=\"os-collapsible__chevron\" aria-hidden=\"true\" b-m2zu5eqfgm>"
        + "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" "
        + "stroke-width=\"2\" stroke-linecap=\"round\" stroke-linejoin=\"round\" b-m2zu5eqfgm>"
        + "<polyline points=\"9 18 15 12 9 6\" b-m2zu5eqfgm></polyline></svg></span>\r\n\r\n        ";

    /// <summary>
    /// Ensures the module import is attempted at most once per component instance, even if it
    /// fails.
    /// </summary>
    private bool _moduleLoadAttempted;

    [Parameter, EditorRequired]
    public string SectionId { get; set; } = string.Empty;

    [Parameter, EditorRequired]
    public string Title { get; set; } = string.Empty;

    [Parameter]
    public string? Lede { get; set; }

    [Parameter]
    public string? StatusChip { get; set; }

    [Parameter]
    public CollapsibleChipTone ChipTone { get; set; } = CollapsibleChipTone.Neutral;

    [Parameter]
    public bool DefaultOpen { get; set; }

    [Parameter]
    public string? Class { get; set; }

    [Parameter]
    public string? TestId { get; set; }

    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "details");
        // A null Class adds nothing, which leaves a trailing space after the base class.
        __builder.AddAttribute(1, "class", "os-collapsible " + (Class ?? string.Empty));
        __builder.AddAttribute(2, "id", "section-" + SectionId);
        // A boolean attribute value of true renders a bare open attribute, and false leaves it
        // off, so DefaultOpen only sets the starting state and the user can toggle freely
        // afterwards.
        __builder.AddAttribute(3, "open", DefaultOpen);
        __builder.AddAttribute(4, "data-os-collapsible", SectionId);
        // When no TestId is given it defaults to "collapsible-" plus SectionId. For example,
        // SectionId "billing" gives "collapsible-billing", next to the element id
        // "section-billing".
        __builder.AddAttribute(5, "data-testid", TestId ?? "collapsible-" + SectionId);
        __builder.AddAttribute(6, CssScope);

        __builder.OpenElement(7, "summary");
        __builder.AddAttribute(8, "class", "os-collapsible__summary");
        __builder.AddAttribute(9, CssScope);
        __builder.AddMarkupContent(10, ChevronMarkup);

        __builder.OpenElement(11, "span");
        __builder.AddAttribute(12, "class", "os-collapsible__titles");
        __builder.AddAttribute(13, CssScope);
        __builder.OpenElement(14, "span");
        __builder.AddAttribute(15, "class", "os-collapsible__title");
        __builder.AddAttribute(16, CssScope);
        __builder.AddContent(17, Title);
        __builder.CloseElement();

        // Null, empty and whitespace-only ledes are all omitted; the same rule applies to
        // StatusChip below.
        if (!string.IsNullOrWhiteSpace(Lede))
        {
            __builder.OpenElement(18, "span");
            __builder.AddAttribute(19, "class", "os-collapsible__lede");
            __builder.AddAttribute(20, CssScope);
            __builder.AddContent(21, Lede);
            __builder.CloseElement();
        }

        __builder.CloseElement();

        if (!string.IsNullOrWhiteSpace(StatusChip))
        {
            __builder.OpenElement(22, "span");
            __builder.AddAttribute(23, "class", "os-collapsible__chip " + ChipClass());
            __builder.AddAttribute(24, "data-testid", "collapsible-chip-" + SectionId);
            __builder.AddAttribute(25, CssScope);
            __builder.AddContent(26, StatusChip);
            __builder.CloseElement();
        }

        __builder.CloseElement();
        __builder.AddMarkupContent(27, "\r\n\r\n    ");

        __builder.OpenElement(28, "div");
        __builder.AddAttribute(29, "class", "os-collapsible__body");
        __builder.AddAttribute(30, CssScope);
        __builder.AddContent(31, ChildContent);
        __builder.CloseElement();

        __builder.CloseElement();
    }

    /// <summary>
    /// Neutral, and any other unlisted tone, maps to no modifier, so the chip keeps its base
    /// styling.
    /// </summary>
    private string ChipClass() => ChipTone switch
    {
        CollapsibleChipTone.Active => "os-collapsible__chip--active",
        CollapsibleChipTone.Warning => "os-collapsible__chip--warning",
        _ => string.Empty
    };

    /// <summary>
    /// The runtime is resolved through the provider with GetService, so a host that has not
    /// registered IJSRuntime gets null instead of an injection error.
    /// </summary>
    [Inject]
    private IServiceProvider Services { get; set; } = default!;

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // firstRender is true only once per instance, and the flag adds a guard that also covers a
        // failed first attempt.
        if (!firstRender || _moduleLoadAttempted)
        {
            return;
        }

        // The flag is set before any await, so a render that finishes while the import is pending
        // cannot start a second attempt.
        _moduleLoadAttempted = true;
        var jsRuntime = Services.GetService<IJSRuntime>();
        if (jsRuntime is null)
        {
            return;
        }

        // Disconnected circuits, script errors and invalid-operation failures are all swallowed,
        // as is any other exception. Whatever fails, the section keeps its native disclosure
        // behaviour and the render does not fault.
        try
        {
            // Calls the browser's dynamic import with the module path, then invokes that module's
            // apply export once.
            var module = await jsRuntime.InvokeAsync<IJSObjectReference>("import", ModulePath);
            await module.InvokeVoidAsync("apply");
        }
        catch (JSDisconnectedException)
        {
        }
        catch (JSException)
        {
        }
        catch (InvalidOperationException)
        {
        }
        catch
        {
        }
    }
}
