/*
 * Shows toasts pushed by IToastService as a live list of buttons. The OnToast subscription made in
 * OnInitialized and removed in Dispose feeds HandleToast, which appends an ActiveToast and starts
 * a six-second timer. The timer, the close control and a click on the toast all remove entries
 * from _active, and whichever runs first wins, because later removals find nothing and skip the
 * re-render. List changes go through InvokeAsync so they run on the component's dispatcher.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;

namespace GarreLor.App.Shared.Components;

/// <summary>
/// Renders the in-app toast stack. Subscribes
/// to <see cref="IToastService"/> and auto-dismisses each toast after
/// <see cref="AutoDismiss"/>. Click navigates to the toast's deep-link
/// action URL (when present) and dismisses.
/// </summary>
public class ToastContainer : ComponentBase, IDisposable
{
    private const string ScopeId = "b-d5rz7zedfc";

    [Inject] private IStringLocalizer<NotificationsResource> L { get; set; } = default!;
    [Inject] private IToastService Toasts { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;

    /// <summary>
    /// Render order is arrival order, with new toasts appended at the end.
    /// </summary>
    private readonly List<ActiveToast> _active = new();
    private static readonly TimeSpan AutoDismiss = TimeSpan.FromSeconds(6);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "toast-container");
        builder.AddAttribute(2, "role", "status");
        builder.AddAttribute(3, "aria-live", "polite");
        builder.AddAttribute(4, "aria-atomic", "false");
        builder.AddAttribute(5, "data-testid", "toast-container");
        builder.AddAttribute(6, ScopeId);
        foreach (var entry in _active)
        {
            builder.OpenElement(7, "button");
            // Builds modifier classes such as "toast toast--comment" directly from the type
            // string.
            builder.AddAttribute(8, "class", "toast toast--" + entry.Toast.Type);
            builder.AddAttribute(9, "type", "button");
            builder.AddAttribute(10, "data-testid", "toast");
            builder.AddAttribute(11, "data-toast-id", entry.Toast.Id);
            builder.AddAttribute(12, "data-toast-type", entry.Toast.Type);
            builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleClickAsync(entry)));
            builder.AddAttribute(14, "aria-label", entry.Toast.Title);
            builder.AddAttribute(15, ScopeId);

            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "toast__icon");
            builder.AddAttribute(18, "aria-hidden", "true");
            builder.AddAttribute(19, ScopeId);
            builder.AddContent(20, IconFor(entry.Toast.Type));
            builder.CloseElement();
            builder.AddMarkupContent(21, "\n");

            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "toast__body");
            builder.AddAttribute(24, ScopeId);
            builder.OpenElement(25, "span");
            builder.AddAttribute(26, "class", "toast__title");
            builder.AddAttribute(27, ScopeId);
            builder.AddContent(28, entry.Toast.Title);
            builder.CloseElement();
            builder.AddMarkupContent(29, "\n");
            builder.OpenElement(30, "span");
            builder.AddAttribute(31, "class", "toast__content");
            builder.AddAttribute(32, ScopeId);
            builder.AddContent(33, TruncateBody(entry.Toast.Body));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(34, "\n");

            builder.OpenElement(35, "span");
            builder.AddAttribute(36, "class", "toast__close");
            builder.AddAttribute(37, "role", "button");
            builder.AddAttribute(38, "tabindex", "0");
            builder.AddAttribute(39, "data-testid", "toast-dismiss");
            builder.AddAttribute(40, "aria-label", L["Toast_Dismiss"].Value);
            // Stops the click from bubbling to the enclosing toast button, which would otherwise
            // navigate to its action URL.
            builder.AddEventStopPropagationAttribute(41, "onclick", true);
            builder.AddAttribute(42, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Dismiss(entry)));
            builder.AddAttribute(43, ScopeId);
            builder.AddMarkupContent(44, "×");
            builder.CloseElement();

            builder.CloseElement();
        }
        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        Toasts.OnToast += HandleToast;
    }

    private void HandleToast(ToastNotification toast)
    {
        // The fresh Guid makes each entry unequal to every other, so value-equality removal cannot
        // take out a different toast that carries the same notification.
        var entry = new ActiveToast(toast, Guid.NewGuid());
        // The notification may be raised off the renderer's dispatcher, so the list change and the
        // render are queued onto it.
        InvokeAsync(() =>
        {
            _active.Add(entry);
            StateHasChanged();
        });
        // Started without awaiting, so each toast runs its own independent timer.
        _ = AutoDismissAsync(entry);
    }

    private async Task AutoDismissAsync(ActiveToast entry)
    {
        try
        {
            await Task.Delay(AutoDismiss);
            await InvokeAsync(() =>
            {
                // Remove is false when a click already removed the entry, so no extra render
                // happens.
                if (_active.Remove(entry)) StateHasChanged();
            });
        }
        catch (TaskCanceledException) { }
    }

    private async Task HandleClickAsync(ActiveToast entry)
    {
        // The URL is read before dismissing, and Dismiss only drops the entry from the list.
        var url = entry.Toast.ActionUrl;
        Dismiss(entry);
        // A blank or missing URL just dismisses the toast.
        if (!string.IsNullOrWhiteSpace(url))
        {
            Navigation.NavigateTo(url!);
        }
        await Task.CompletedTask;
    }

    private void Dismiss(ActiveToast entry)
    {
        // Remove returns false for an entry already gone, such as a close click after the timer
        // fired, so nothing re-renders.
        if (_active.Remove(entry))
        {
            InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Bodies over 120 characters keep 117 and gain an ellipsis, so a 200-character body shows as
    /// 118 characters.
    /// </summary>
    private static string TruncateBody(string body) =>
        body.Length <= 120 ? body : body.Substring(0, 117) + "…";

    /// <summary>
    /// Unrecognized types, including ones that differ only in case, fall back to the bell icon.
    /// </summary>
    private static string IconFor(string type) => type switch
    {
        "comment" => "💬",
        "follow" => "👤",
        "promo" => "🎉",
        "system" => "ℹ\uFE0F",
        "error" => "⚠\uFE0F",
        _ => "🔔",
    };

    public void Dispose()
    {
        Toasts.OnToast -= HandleToast;
    }

    /// <summary>
    /// Pairs a notification with a per-display key; records compare by value, which is why Key is
    /// needed to keep entries distinct.
    /// </summary>
    private sealed record ActiveToast(ToastNotification Toast, Guid Key);
}
