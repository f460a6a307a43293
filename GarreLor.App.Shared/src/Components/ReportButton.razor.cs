/*
 * Renders a report trigger button and, next to it, a ReportDialog that receives the target
 * identifiers unchanged. The private _open flag links the two: a click on the button sets it, and
 * the dialog's OnClose callback clears it. Both handlers are EventCallbacks bound to this
 * component, so Blazor re-renders it after each one and passes the new value to the dialog as
 * IsVisible.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.CompilerServices;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;

namespace GarreLor.App.Shared.Components;

/// <summary>
/// "Report this content" badge-button.
/// Renders a small badge-style button; clicking opens <see cref="ReportDialog" />.
/// </summary>
public class ReportButton : ComponentBase
{
    /// <summary>
    /// Added as raw markup rather than built element by element. The icon is aria-hidden, so
    /// assistive technology reads the button's aria-label instead.
    /// </summary>
    private const string FlagIconMarkup =
        "<span class=\"report-btn__icon\" aria-hidden=\"true\"><svg viewBox=\"0 0 16 16\" width=\"16\" height=\"16\" fill=\"currentColor\" focusable=\"false\"><path d=\"M3 1.5a.5.5 0 0 1 .5-.5h9.07a.5.5 0 0 1 .39.81L11.04 4.5l1.92 2.69a.5.5 0 0 1-.39.81H4v6.5a.5.5 0 0 1-1 0V1.5zm1 6.5h7.07L9.4 5.5a.5.5 0 0 1 0-.5L11.07 2H4v6z\"></path></svg></span>";

    [Inject] private IStringLocalizer<ReportResource> L { get; set; } = null!;

    [Parameter]
    [EditorRequired]
    public string TargetKind { get; set; } = string.Empty;

    [Parameter]
    [EditorRequired]
    public int TargetId { get; set; }

    [Parameter] public int? TargetVersionId { get; set; }

    [Parameter] public int? RootStoryId { get; set; }

    /// <summary>When true, render an icon-only variant (used inside chapter list rows).</summary>
    [Parameter] public bool IconOnly { get; set; }

    /// <summary>Optional explicit label override (defaults to localized "Report this content").</summary>
    [Parameter] public string? Label { get; set; }

    /// <summary>
    /// This flag is the only state the component changes itself; it starts false, so the dialog
    /// begins hidden.
    /// </summary>
    private bool _open;

    /// <summary>
    /// A non-null Label replaces both the visible text and the aria text; otherwise each reads its
    /// own localized key.
    /// </summary>
    private string LabelText => Label ?? L["Report_TriggerLabel"];
    private string AriaLabelText => Label ?? L["Report_TriggerAriaLabel"];

    private void Open() => _open = true;
    private void Close() => _open = false;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // With IconOnly true this yields "report-btn report-btn--icon".
        var buttonClass = "report-btn " + (IconOnly ? "report-btn--icon" : "");
        var ariaLabel = AriaLabelText;

        // Sequence numbers are fixed per source position so the render diff can match frames
        // between renders. The conditional label always keeps 9 to 11.
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "report-btn-host");

        builder.OpenElement(2, "button");
        builder.AddAttribute(3, "type", "button");
        builder.AddAttribute(4, "class", buttonClass);
        builder.AddAttribute(5, "aria-label", ariaLabel);
        builder.AddAttribute(6, "title", ariaLabel);
        builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Open));
        builder.AddMarkupContent(8, FlagIconMarkup);

        if (!IconOnly)
        {
            builder.OpenElement(9, "span");
            builder.AddAttribute(10, "class", "report-btn__label");
            builder.AddContent(11, LabelText);
            builder.CloseElement();
        }

        // Closes the button first, then the host span, matching the two OpenElement calls.
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(12, "\r\n\r\n");

        // The dialog is emitted on every render, and IsVisible alone decides whether it shows.
        builder.OpenComponent<ReportDialog>(13);
        builder.AddComponentParameter(14, "TargetKind", RuntimeHelpers.TypeCheck<string>(TargetKind));
        builder.AddComponentParameter(15, "TargetId", RuntimeHelpers.TypeCheck<int>(TargetId));
        builder.AddComponentParameter(16, "TargetVersionId", RuntimeHelpers.TypeCheck<int?>(TargetVersionId));
        builder.AddComponentParameter(17, "RootStoryId", RuntimeHelpers.TypeCheck<int?>(RootStoryId));
        builder.AddComponentParameter(18, "IsVisible", RuntimeHelpers.TypeCheck<bool>(_open));
        builder.AddComponentParameter(19, "OnClose", RuntimeHelpers.TypeCheck<EventCallback>(EventCallback.Factory.Create(this, Close)));
        builder.CloseComponent();
    }
}
