/*
 * Shows the reader settings form as a modal overlay with a backdrop, a titled header and a close
 * button, and connects the form to the shared settings service. The service's Current value is
 * read on each render and passed down as the form's Value. Edits from the form go straight to the
 * service through SetAsync, and the popover re-renders when the service raises OnChanged. The
 * subscription is made before the service is initialized and removed on disposal. The parent owns
 * opening and closing; the popover only reports close requests through OnClose.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Components;

/// <summary>
/// Wrapper for <see cref="ReaderSettingsForm"/> that adds the overlay
/// chrome: backdrop, titled header, close button. Subscribes to
/// <see cref="IReaderSettingsService.OnChanged"/> so the form re-renders
/// whenever the settings change, wherever the change came from.
/// </summary>
public class ReaderSettingsPopover : ComponentBase, IDisposable
{
    private const string CloseIconMarkup =
        "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\">" +
        "<line x1=\"18\" y1=\"6\" x2=\"6\" y2=\"18\"></line>" +
        "<line x1=\"6\" y1=\"6\" x2=\"18\" y2=\"18\"></line></svg>";

    /// <summary>Whether the popover is shown — parent owns the value.</summary>
    [Parameter]
    public bool IsOpen { get; set; }

    /// <summary>Fired on close (backdrop click, close button, or Esc).</summary>
    [Parameter]
    public EventCallback OnClose { get; set; }

    [Inject] private IReaderSettingsService Settings { get; set; } = default!;
    [Inject] private IStringLocalizer<ComponentsResource> L { get; set; } = default!;

    /// <summary>
    /// No local copy is kept, so each render passes the service's latest Current to the form.
    /// </summary>
    private ReaderSettingsDto Value => Settings.Current;

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // When closed, nothing is rendered, but the component stays alive and subscribed to the
        // service.
        if (!IsOpen)
        {
            return;
        }

        string title = L["Component_ReaderSettings_Title"];

        // The backdrop is a sibling of the dialog, not its parent, so clicks inside the dialog
        // never reach the backdrop's close handler.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "reader-settings-popover__backdrop");
        builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleClose));
        builder.CloseElement();

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "reader-settings-popover");
        builder.AddAttribute(5, "role", "dialog");
        builder.AddAttribute(6, "aria-modal", "true");
        builder.AddAttribute(7, "data-testid", "reader-settings-popover");
        builder.AddAttribute(8, "aria-label", title);
        // Together with tabindex -1 this makes the dialog focusable and lets key events from it
        // and its children arrive here, so Escape closes it only while focus is inside.
        builder.AddAttribute(9, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, HandleKeyDown));
        builder.AddAttribute(10, "tabindex", "-1");

        builder.OpenElement(11, "header");
        builder.AddAttribute(12, "class", "reader-settings-popover__header");
        builder.OpenElement(13, "h2");
        builder.AddAttribute(14, "class", "reader-settings-popover__title");
        builder.AddContent(15, title);
        builder.CloseElement();
        builder.OpenElement(16, "button");
        builder.AddAttribute(17, "type", "button");
        builder.AddAttribute(18, "class", "reader-settings-popover__close");
        builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleClose));
        builder.AddAttribute(20, "aria-label", "Close");
        builder.AddMarkupContent(21, CloseIconMarkup);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "reader-settings-popover__body");
        builder.OpenComponent<ReaderSettingsForm>(24);
        builder.AddComponentParameter(25, nameof(ReaderSettingsForm.Value), Value);
        builder.AddComponentParameter(26, nameof(ReaderSettingsForm.ValueChanged),
            EventCallback.Factory.Create<ReaderSettingsDto>(this, HandleChanged));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <inheritdoc />
    protected override async Task OnInitializedAsync()
    {
        // Subscribing before InitializeAsync means that a change raised while the service
        // initializes still triggers a re-render.
        Settings.OnChanged += HandleServiceChanged;
        await Settings.InitializeAsync();
    }

    /// <summary>
    /// The popover does not re-render here; the new value appears once it renders again and reads
    /// Current.
    /// </summary>
    private Task HandleChanged(ReaderSettingsDto next) => Settings.SetAsync(next);

    /// <summary>
    /// InvokeAsync runs StateHasChanged on the renderer's context, since the event may be raised
    /// from outside it.
    /// </summary>
    private void HandleServiceChanged() => InvokeAsync(StateHasChanged);

    private Task HandleClose() => OnClose.InvokeAsync();

    private async Task HandleKeyDown(KeyboardEventArgs e)
    {
        if (e.Key == "Escape")
        {
            await HandleClose();
        }
    }

    /// <inheritdoc />
    public void Dispose()
    {
        // Removes the handler added in OnInitializedAsync, so the service no longer calls into
        // this instance after disposal.
        Settings.OnChanged -= HandleServiceChanged;
    }
}
