/*
 * A routable Blazor page that builds its markup by hand in BuildRenderTree, loads the signed-in
 * user's notifications through the API client on first render and on pull-to-refresh, and keeps
 * the full list in _allNotifications. ApplyFilter derives the visible, month-grouped list from
 * that field and the active tab, and every change to the list calls it afterwards. Opening a row
 * marks it read locally and then navigates. Mark-all, dismiss and clear-read wait for the API,
 * change the local list only on success, and then ask NotificationPoller to refresh the shared
 * counter.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Pages.Notifications;

/// <summary>
/// Registered at /notifications; detail pages for promo items live under /notifications/promo/{id},
/// which NavigateToDetail targets.
/// </summary>
[Route("/notifications")]
public class NotificationCenter : ComponentBase
{
    [Inject] private IStringLocalizer<NotificationsResource> L { get; set; } = default!;
    [Inject] private INotificationPoller NotificationPoller { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;
    [Inject] private IGarreLorApiClient ApiClient { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;

    /// <summary>
    /// The list that every view is derived from. It starts empty so the computed flags and
    /// ApplyFilter work before the first load finishes, and it is replaced with a new list on every
    /// change rather than mutated.
    /// </summary>
    private IReadOnlyList<NotificationDto> _allNotifications = System.Array.Empty<NotificationDto>();

    /// <summary>
    /// Stays empty until LoadAsync completes, so the render before the load finishes shows no tab
    /// buttons.
    /// </summary>
    private List<TypeTab> _typeTabs = new();
    /// <summary>
    /// "all" disables filtering; any other value is compared by exact string equality with
    /// NotificationDto.Type.
    /// </summary>
    private string _activeType = "all";
    private List<NotifGroup> _groupedNotifications = new();

    /// <summary>
    /// These flags are recomputed on every read, so the hero buttons appear or disappear as soon as
    /// _allNotifications is replaced and the page re-renders.
    /// </summary>
    private bool _hasUnread => _allNotifications.Any(n => !n.IsRead);
    private bool _hasRead => _allNotifications.Any(n => n.IsRead);

    private record TypeTab(string Key, string Label);
    private record NotifGroup(string Key, IReadOnlyList<NotificationDto> Items);

    /// <summary>
    /// Sequence numbers are fixed per call site, and loop iterations reuse the same numbers, so
    /// Blazor matches repeated tabs, sections and rows by position when it diffs.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        RenderFragment pageTitle = b => b.AddContent(0, L["Notifications_PageTitle"].Value);
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", pageTitle);
        builder.CloseComponent();

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "notification-center");

        builder.OpenComponent<PullToRefresh>(4);
        // A refresh reruns LoadAsync, which reloads and re-filters but leaves _activeType alone,
        // so the selected tab survives a refresh.
        builder.AddComponentParameter(5, "OnRefresh", EventCallback.Factory.Create(this, LoadAsync));
        builder.CloseComponent();

        // The method group becomes a RenderFragment that PageHero invokes during its own render,
        // so the button state is read at that time.
        RenderFragment heroActions = BuildHeroActions;
        builder.OpenComponent<PageHero>(6);
        builder.AddComponentParameter(7, "Title", L["Notifications_Title"].Value);
        builder.AddAttribute(8, "Actions", heroActions);
        builder.CloseComponent();

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "os-page__content");

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "notification-center__tabs");
        builder.AddAttribute(13, "role", "tablist");
        builder.AddAttribute(14, "aria-label", "Filter notifications by type");
        foreach (var tab in _typeTabs)
        {
            var isActive = _activeType == tab.Key;
            builder.OpenElement(15, "button");
            builder.AddAttribute(16, "class", "notification-center__tab " + (isActive ? "notification-center__tab--active" : ""));
            builder.AddAttribute(17, "role", "tab");
            builder.AddAttribute(18, "aria-selected", isActive ? "true" : "false");
            // The lambda captures the per-iteration tab, so each button selects its own key.
            builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectType(tab.Key)));
            builder.AddContent(20, tab.Label);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "role", "tabpanel");
        builder.AddAttribute(23, "aria-label", "Notifications");
        builder.AddAttribute(24, "aria-live", "polite");
        // The empty state also shows while the first load is pending and whenever the active tab
        // matches nothing.
        if (_groupedNotifications.Count == 0)
        {
            BuildEmptyState(builder);
        }
        else
        {
            foreach (var group in _groupedNotifications)
            {
                builder.OpenElement(25, "section");
                builder.AddAttribute(26, "class", "notification-center__section");
                // The section is labelled by its h2, which gets the same id built from the
                // month-year key.
                builder.AddAttribute(27, "aria-labelledby", "group-v2-" + group.Key);

                builder.OpenElement(28, "h2");
                builder.AddAttribute(29, "class", "notification-center__group-title");
                builder.AddAttribute(30, "id", "group-v2-" + group.Key);
                builder.AddContent(31, group.Key);
                builder.CloseElement();

                builder.OpenElement(32, "ul");
                builder.AddAttribute(33, "class", "notification-center__list");
                builder.AddAttribute(34, "aria-label", group.Key + " notifications");
                foreach (var notif in group.Items)
                {
                    BuildNotificationRow(builder, notif);
                }
                builder.CloseElement();

                builder.CloseElement();
            }
        }
        // Closes the tabpanel, then the content wrapper, then the outer notification-center div.
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    private void BuildHeroActions(RenderTreeBuilder builder)
    {
        if (_hasUnread)
        {
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "type", "button");
            builder.AddAttribute(2, "class", "notification-center__mark-all");
            builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, MarkAllRead));
            // Disabled while a mark-all request is in flight; MarkAllRead also checks the flag
            // itself.
            builder.AddAttribute(4, "disabled", _markingAll);
            builder.AddAttribute(5, "data-testid", "notifications-mark-all-read");
            builder.AddContent(6, L["Notifications_MarkAllRead"].Value);
            builder.CloseElement();
        }
        if (_hasRead)
        {
            builder.OpenElement(7, "button");
            builder.AddAttribute(8, "type", "button");
            builder.AddAttribute(9, "class", "notification-center__clear-read");
            builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearRead));
            builder.AddAttribute(11, "disabled", _clearing);
            builder.AddAttribute(12, "data-testid", "notifications-clear-read");
            builder.AddContent(13, L["Notifications_ClearRead"].Value);
            builder.CloseElement();
        }
    }

    private void BuildEmptyState(RenderTreeBuilder builder)
    {
        // Decorative inline SVG passed as markup; aria-hidden keeps it out of the accessibility
        // tree.
        RenderFragment art = b => b.AddMarkupContent(0,
            "<svg width=\"40\" height=\"40\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\"><path d=\"M18 8A6 6 0 0 0 6 8c0 7-3 9-3 9h18s-3-2-3-9M13.73 21a2 2 0 0 1-3.46 0\"></path></svg>");

        RenderFragment action = b =>
        {
            b.OpenElement(0, "a");
            b.AddAttribute(1, "class", "notification-center__empty-link");
            b.AddAttribute(2, "href", "/settings/notifications");
            b.AddContent(3, L["Notifications_EmptyManagePrefs"].Value);
            b.AddMarkupContent(4,
                "<svg width=\"14\" height=\"14\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\"><path d=\"M9 18l6-6-6-6\"></path></svg>");
            b.CloseElement();
        };

        builder.OpenComponent<EmptyState>(0);
        // GetEmptyText chooses the message for the active tab, so an empty "follow" tab says
        // something different from an empty inbox.
        builder.AddComponentParameter(1, "Title", GetEmptyText());
        builder.AddAttribute(2, "Art", art);
        builder.AddAttribute(3, "Action", action);
        builder.CloseComponent();
    }

    private void BuildNotificationRow(RenderTreeBuilder builder, NotificationDto notif)
    {
        builder.OpenElement(0, "li");
        // Unread rows get an extra modifier class; read rows leave a trailing space in the class
        // string.
        builder.AddAttribute(1, "class", "notification-center__item " + (notif.IsRead ? "" : "notification-center__item--unread"));
        builder.AddAttribute(2, "data-testid", "notification-row");
        builder.AddAttribute(3, "data-notif-id", notif.Id);
        builder.AddAttribute(4, "data-unread", notif.IsRead ? "false" : "true");
        // A click, or Enter or Space handled in HandleNotifKeyDown, both go through
        // NavigateToDetail, so keyboard and mouse users get the same mark-read-then-navigate path.
        builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => NavigateToDetail(notif)));
        builder.AddAttribute(6, "role", "button");
        builder.AddAttribute(7, "tabindex", "0");
        builder.AddAttribute(8, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, e => HandleNotifKeyDown(e, notif)));
        builder.AddAttribute(9, "aria-label", notif.Title);

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "notification-center__item-type");
        builder.OpenElement(12, "span");
        // The raw type string becomes a CSS modifier, so unknown types still get a dot with a
        // class no style may match.
        builder.AddAttribute(13, "class", "notification-center__type-dot notification-center__type-dot--" + notif.Type);
        builder.AddAttribute(14, "aria-hidden", "true");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "notification-center__item-content");

        builder.OpenElement(17, "p");
        builder.AddAttribute(18, "class", "notification-center__item-title");
        builder.AddContent(19, notif.Title);
        if (!notif.IsRead)
        {
            builder.OpenElement(20, "span");
            builder.AddAttribute(21, "class", "notification-center__unread-dot");
            builder.AddAttribute(22, "aria-label", L["Notifications_Unread"].Value);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(23, "p");
        builder.AddAttribute(24, "class", "notification-center__item-preview");
        builder.AddContent(25, TruncateContent(notif.Content));
        builder.CloseElement();

        builder.OpenElement(26, "span");
        builder.AddAttribute(27, "class", "notification-center__item-date");
        // Uses the current culture for the month abbreviation, e.g. "05 Mar · 14:30".
        builder.AddContent(28, notif.Date.ToString("dd MMM · HH:mm"));
        builder.CloseElement();

        builder.CloseElement();

        builder.OpenElement(29, "span");
        builder.AddAttribute(30, "class", "notification-center__item-badge os-badge " + GetTypeBadgeClass(notif.Type));
        builder.AddContent(31, GetTypeLabel(notif.Type));
        builder.CloseElement();

        builder.OpenElement(32, "button");
        builder.AddAttribute(33, "type", "button");
        builder.AddAttribute(34, "class", "notification-center__dismiss");
        builder.AddAttribute(35, "data-testid", "notification-dismiss");
        builder.AddAttribute(36, "data-notif-id", notif.Id);
        builder.AddAttribute(37, "aria-label", L["Notifications_Dismiss"].Value);
        builder.AddAttribute(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DismissNotification(notif)));
        // Stopping propagation keeps a click or key press on the dismiss button from also reaching
        // the row's handlers and navigating away.
        builder.AddEventStopPropagationAttribute(39, "onclick", true);
        builder.AddEventStopPropagationAttribute(40, "onkeydown", true);
        builder.AddMarkupContent(41,
            "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"14\" height=\"14\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" aria-hidden=\"true\"><path d=\"M18 6L6 18M6 6l12 12\"></path></svg>");
        builder.CloseElement();

        builder.AddMarkupContent(42,
            "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"16\" height=\"16\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" class=\"notification-center__chevron\" aria-hidden=\"true\"><path d=\"M9 18l6-6-6-6\"></path></svg>");

        builder.CloseElement();
    }

    /// <summary>
    /// The initial load runs once per component instance; later reloads come only from
    /// pull-to-refresh.
    /// </summary>
    protected override async Task OnInitializedAsync() => await LoadAsync();

    private async Task LoadAsync()
    {
        _ = AuthState.IsLoggedIn;
        _allNotifications = await ApiClient.GetNotificationsAsync();

        // The tabs are rebuilt on each load; the localized strings convert implicitly to the
        // string labels TypeTab holds.
        _typeTabs = new()
        {
            new("all",     L["Notifications_All"]),
            new("comment", L["Notifications_Comments"]),
            new("follow",  L["Notifications_Follows"]),
            new("promo",   L["Notifications_Promotions"]),
            new("system",  L["Notifications_System"]),
        };

        ApplyFilter();
    }

    private void SelectType(string type) { _activeType = type; ApplyFilter(); }

    /// <summary>
    /// Filters by the active type, groups by culture-formatted "MMMM yyyy", and sorts items newest
    /// first within each group. Groups can be ordered by their first element because every element
    /// in a group shares one month. For example, items dated 20 Feb 2024, 3 Mar 2024 and 1 Mar 2024
    /// give "March 2024" (3 Mar, then 1 Mar) ahead of "February 2024".
    /// </summary>
    private void ApplyFilter()
    {
        var filtered = _activeType == "all"
            ? _allNotifications.ToList()
            : _allNotifications.Where(n => n.Type == _activeType).ToList();

        _groupedNotifications = filtered
            .GroupBy(n => n.Date.ToString("MMMM yyyy"))
            .OrderByDescending(g => g.First().Date)
            .Select(g => new NotifGroup(g.Key, g.OrderByDescending(n => n.Date).ToList()))
            .ToList();
    }

    private async Task HandleNotifKeyDown(KeyboardEventArgs e, NotificationDto notif)
    {
        // "Enter" or a single space triggers navigation; other keys are ignored.
        if (e.Key is "Enter" or " ")
            await NavigateToDetail(notif);
    }

    private async Task NavigateToDetail(NotificationDto notif)
    {
        if (!notif.IsRead)
        {
            _ = AuthState.IsLoggedIn;
            // The returned task is discarded rather than awaited, so the row shows as read locally
            // whatever the server answers.
            _ = ApiClient.MarkNotificationReadAsync(notif.Id);
            // The with-expression makes a copy with IsRead set, leaving the other entries as they
            // are. ApplyFilter then rebuilds the groups before navigation.
            _allNotifications = _allNotifications.Select(n =>
                n.Id == notif.Id ? n with { IsRead = true } : n).ToList();
            ApplyFilter();
        }

        // Navigate to detail
        if (notif.Type == "promo")
        {
            Navigation.NavigateTo($"/notifications/promo/{notif.Id}");
        }
        else if (!string.IsNullOrWhiteSpace(notif.ActionUrl))
        {
            Navigation.NavigateTo(notif.ActionUrl);
        }
    }

    /// <summary>
    /// Busy flag for MarkAllRead. It is also bound to the button's disabled attribute, so a second
    /// click during the request does nothing.
    /// </summary>
    private bool _markingAll;

    private async Task MarkAllRead()
    {
        if (_markingAll) return;
        _markingAll = true;
        try
        {
            _ = AuthState.IsLoggedIn;
            var ok = await ApiClient.MarkAllNotificationsReadAsync();
            // On failure nothing changes locally; the finally block still clears the busy flag.
            if (!ok) return;
            // Every entry is copied with IsRead true, which also makes _hasUnread false and hides
            // the mark-all button on the next render.
            _allNotifications = _allNotifications
                .Select(n => n with { IsRead = true })
                .ToList();
            ApplyFilter();
            // Refresh the layout-level badge — the per-row IsRead state already
            // updates locally but the navbar bell counter is owned by
            // NotificationPoller and would otherwise stay stale.
            NotificationPoller.RefreshAsync();
        }
        finally { _markingAll = false; }
    }

    /// <summary>
    /// There is no busy flag here. The row is removed locally only after the API returns true, and
    /// otherwise stays as it is.
    /// </summary>
    private async Task DismissNotification(NotificationDto notif)
    {
        _ = AuthState.IsLoggedIn;
        var ok = await ApiClient.DismissNotificationAsync(notif.Id);
        if (!ok) return;
        _allNotifications = _allNotifications.Where(n => n.Id != notif.Id).ToList();
        ApplyFilter();
        NotificationPoller.RefreshAsync();
    }

    /// <summary>
    /// Busy flag for ClearRead, set and cleared the same way as _markingAll.
    /// </summary>
    private bool _clearing;

    private async Task ClearRead()
    {
        if (_clearing) return;
        _clearing = true;
        try
        {
            _ = AuthState.IsLoggedIn;
            var cleared = await ApiClient.DismissReadNotificationsAsync();
            // A count of zero or less leaves the local list untouched and skips the poller
            // refresh.
            if (cleared <= 0) return;
            // Keeps only unread items, matching what the server reported removing; _hasRead then
            // turns false and the clear button disappears.
            _allNotifications = _allNotifications.Where(n => !n.IsRead).ToList();
            ApplyFilter();
            NotificationPoller.RefreshAsync();
        }
        finally { _clearing = false; }
    }

    /// <summary>
    /// Unknown or "all" tab keys fall back to the generic empty message.
    /// </summary>
    private string GetEmptyText() => _activeType switch
    {
        "comment" => L["Notifications_Empty_Comments"],
        "follow"  => L["Notifications_Empty_Follows"],
        "promo"   => L["Notifications_Empty_Promotions"],
        "system"  => L["Notifications_Empty_System"],
        _         => L["Notifications_Empty"],
    };

    /// <summary>
    /// "system" and any unrecognised type share the same info label.
    /// </summary>
    private string GetTypeLabel(string type) => type switch
    {
        "promo"   => L["Notifications_Promo"],
        "system"  => L["Notifications_Info"],
        "comment" => L["Notifications_Comment"],
        "follow"  => L["Notifications_Follow"],
        _         => L["Notifications_Info"],
    };

    /// <summary>
    /// An unknown type adds an empty class, so the badge keeps only the base os-badge styling.
    /// </summary>
    private static string GetTypeBadgeClass(string type) => type switch
    {
        "promo"   => "os-badge-warning",
        "system"  => "os-badge-success",
        "comment" => "os-badge-primary",
        "follow"  => "os-badge-info",
        _         => "",
    };

    /// <summary>
    /// Content of 80 characters or fewer is returned unchanged; a 100-character string becomes its
    /// first 77 characters plus "...", 80 in total.
    /// </summary>
    private static string TruncateContent(string content)
        => content.Length <= 80 ? content : content[..77] + "...";
}
