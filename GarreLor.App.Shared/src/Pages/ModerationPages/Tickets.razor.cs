/*
 * A routed Blazor component that lists support tickets for moderators and narrows them by status.
 * Its markup is built by hand in BuildRenderTree, which wraps the page body, produced by
 * RenderPage and RenderTable, in an AuthGate for the "Community.Manage" policy. The fetch happens
 * in OnInitializedAsync and again after each filter click, and it does not depend on what the gate
 * shows. _statusFilter, _page and _loading are the shared state: Load writes them and the render
 * methods only read them.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs.Support;

namespace GarreLor.App.Shared.Pages.ModerationPages;

/// <summary>
/// Moderator inbox for support tickets. Filters by status; clicking a row
/// opens the ticket's detail page.
/// </summary>
[Route("/moderation/tickets")]
public class Tickets : ComponentBase
{
    /// <summary>
    /// Added as a valueless attribute to every element this component opens; the literal markup
    /// strings below carry the same attribute written inline, so both must change together.
    /// </summary>
    private const string Scope = "b-yoas2fku9y";

    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;
    [Inject] private IGarreLorApiClient ApiClient { get; set; } = default!;

    /// <summary>
    /// Placeholder so the render methods can read Items and Total before the first fetch returns;
    /// Total starts at 0.
    /// </summary>
    private ModeratorTicketsPage _page = new(Array.Empty<SupportTicketDto>(), 0, 0, 50);
    private bool _loading = true;
    /// <summary>
    /// Sent to the API unchanged, so the first load asks for two statuses at once. IsActive
    /// compares whole strings, so this combined value matches no button's Value until one is
    /// clicked.
    /// </summary>
    private string _statusFilter = "awaiting-staff,awaiting-user";

    /// <summary>
    /// Button order here is the order shown in the nav; each Value becomes the status argument of
    /// the fetch when its button is clicked.
    /// </summary>
    private readonly FilterOption[] _statusFilters =
    [
        new("Needs staff", "awaiting-staff"),
        new("Awaiting user", "awaiting-user"),
        new("Resolved", "resolved"),
        new("Closed", "closed"),
        new("All", "all"),
    ];

    private record FilterOption(string Label, string Value);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed per source position so the renderer can diff trees; a loop
        // reuses the same numbers on each pass, and new calls need numbers that are not already in
        // use.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
            title.AddMarkupContent(2, "Support tickets — Moderation — GarreLor")));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\r\n\r\n");
        builder.OpenComponent<AuthGate>(4);
        builder.AddComponentParameter(5, "Policy", "Community.Manage");
        builder.AddComponentParameter(6, "DeniedTestId", "moderation-gate-denied");
        // RenderPage is handed over as a delegate, so the whole page body renders wherever
        // AuthGate places its ChildContent.
        builder.AddAttribute(7, "ChildContent", (RenderFragment)RenderPage);
        builder.CloseComponent();
    }

    private void RenderPage(RenderTreeBuilder builder)
    {
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "mod-tickets os-page");
        builder.AddAttribute(10, Scope);

        builder.OpenElement(11, "header");
        builder.AddAttribute(12, "class", "mod-tickets__header");
        builder.AddAttribute(13, Scope);
        builder.OpenElement(14, "button");
        builder.AddAttribute(15, "class", "os-page__back-btn");
        builder.AddAttribute(16, "type", "button");
        builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigation.NavigateTo("/moderation")));
        builder.AddAttribute(18, "aria-label", "Back to moderation");
        builder.AddAttribute(19, Scope);
        builder.AddMarkupContent(20, "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" b-yoas2fku9y><path d=\"M19 12H5M12 5l-7 7 7 7\" b-yoas2fku9y></path></svg>");
        builder.CloseElement();
        builder.AddMarkupContent(21, "\r\n            ");
        builder.OpenElement(22, "div");
        builder.AddAttribute(23, Scope);
        builder.AddMarkupContent(24, "<h1 b-yoas2fku9y>Support tickets</h1>\r\n                ");
        builder.OpenElement(25, "p");
        builder.AddAttribute(26, "class", "mod-tickets__count");
        builder.AddAttribute(27, Scope);
        // Pluralisation is derived from Total alone: 1 gives "1 ticket", while 0 or 3 give "0
        // tickets" and "3 tickets".
        builder.AddContent(28, _page.Total);
        builder.AddContent(29, " ticket");
        builder.AddContent(30, _page.Total == 1 ? "" : "s");
        builder.AddMarkupContent(31, " match the current filter\r\n                ");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(32, "\r\n\r\n        ");

        builder.OpenElement(33, "nav");
        builder.AddAttribute(34, "class", "mod-tickets__filters");
        builder.AddAttribute(35, Scope);
        foreach (var f in _statusFilters)
        {
            builder.OpenElement(36, "button");
            builder.AddAttribute(37, "type", "button");
            builder.AddAttribute(38, "class", "mod-tickets__filter " + (IsActive(f.Value) ? "mod-tickets__filter--active" : ""));
            // The foreach variable is new on each pass, so each button's lambda keeps its own
            // option value.
            builder.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetStatusFilter(f.Value)));
            builder.AddAttribute(40, Scope);
            builder.AddContent(41, f.Label);
            builder.CloseElement();
        }
        builder.CloseElement();

        // Loading takes priority over the empty check, so the stale or placeholder items are never
        // shown while a fetch is in flight.
        if (_loading)
        {
            builder.AddMarkupContent(42, "<p b-yoas2fku9y>Loading…</p>");
        }
        else if (_page.Items.Count == 0)
        {
            builder.AddMarkupContent(43, "<p class=\"mod-tickets__empty\" b-yoas2fku9y>No tickets in this view.</p>");
        }
        else
        {
            RenderTable(builder);
        }

        builder.CloseElement();
    }

    private void RenderTable(RenderTreeBuilder builder)
    {
        builder.OpenElement(44, "div");
        builder.AddAttribute(45, "class", "mod-tickets__table-wrap");
        builder.AddAttribute(46, Scope);
        builder.OpenElement(47, "table");
        builder.AddAttribute(48, "class", "mod-tickets__table");
        builder.AddAttribute(49, Scope);
        builder.AddMarkupContent(50, "<thead b-yoas2fku9y><tr b-yoas2fku9y><th b-yoas2fku9y>Reference</th>\r\n                        <th b-yoas2fku9y>Subject</th>\r\n                        <th b-yoas2fku9y>Topic</th>\r\n                        <th b-yoas2fku9y>Status</th>\r\n                        <th b-yoas2fku9y>Priority</th>\r\n                        <th b-yoas2fku9y>Last activity</th></tr></thead>\r\n                ");
        builder.OpenElement(51, "tbody");
        builder.AddAttribute(52, Scope);
        foreach (var t in _page.Items)
        {
            builder.OpenElement(53, "tr");
            // Clicking anywhere in the row calls Open with the ticket captured for that row.
            builder.AddAttribute(54, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Open(t)));
            builder.AddAttribute(55, "class", "mod-tickets__row");
            builder.AddAttribute(56, Scope);

            builder.OpenElement(57, "td");
            builder.AddAttribute(58, Scope);
            builder.OpenElement(59, "code");
            builder.AddAttribute(60, Scope);
            builder.AddContent(61, t.Reference);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(62, "\r\n                            ");

            builder.OpenElement(63, "td");
            builder.AddAttribute(64, Scope);
            builder.OpenElement(65, "strong");
            builder.AddAttribute(66, Scope);
            builder.AddContent(67, t.Subject);
            builder.CloseElement();
            builder.AddMarkupContent(68, "\r\n                                ");
            builder.OpenElement(69, "small");
            builder.AddAttribute(70, Scope);
            // The first non-null of the author's display name and the guest name is shown, and
            // "Anonymous" when both are null.
            builder.AddContent(71, t.AuthorDisplayName ?? t.GuestName ?? "Anonymous");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(72, "\r\n                            ");

            builder.OpenElement(73, "td");
            builder.AddAttribute(74, Scope);
            builder.AddContent(75, t.Topic);
            builder.CloseElement();
            builder.AddMarkupContent(76, "\r\n                            ");

            builder.OpenElement(77, "td");
            builder.AddAttribute(78, Scope);
            builder.OpenElement(79, "span");
            // The raw status becomes a CSS modifier, for example "awaiting-staff" gives
            // "mod-tickets__status--awaiting-staff", while the visible text comes from
            // StatusLabel.
            builder.AddAttribute(80, "class", "mod-tickets__status mod-tickets__status--" + t.Status);
            builder.AddAttribute(81, Scope);
            builder.AddContent(82, StatusLabel(t.Status));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(83, "\r\n                            ");

            builder.OpenElement(84, "td");
            builder.AddAttribute(85, Scope);
            builder.OpenElement(86, "span");
            builder.AddAttribute(87, "class", "mod-tickets__priority mod-tickets__priority--" + t.Priority);
            builder.AddAttribute(88, Scope);
            builder.AddContent(89, t.Priority);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(90, "\r\n                            ");

            builder.OpenElement(91, "td");
            builder.AddAttribute(92, Scope);
            // Formatted with the current culture as an abbreviated month, a day without a leading
            // zero, and a 24-hour time.
            builder.AddContent(93, t.LastActivityAt.ToString("MMM d, HH:mm"));
            builder.CloseElement();

            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    private bool IsActive(string value) => _statusFilter == value;

    /// <summary>
    /// Blazor renders once before this awaited task finishes, so the "Loading…" text appears on
    /// first paint.
    /// </summary>
    protected override async Task OnInitializedAsync() => await Load();

    /// <summary>
    /// Called from a filter button. The new value is stored before Load so the fetch and the
    /// active-button highlight both use it.
    /// </summary>
    private async Task SetStatusFilter(string v)
    {
        _statusFilter = v;
        await Load();
    }

    /// <summary>
    /// The fetch runs on every call, with no cache and no topic filter.
    /// </summary>
    private async Task Load()
    {
        _ = AuthState.IsLoggedIn;
        // Setting _loading before the await lets the render that runs when the event handler
        // yields show the loading text, and the render after it finishes show the new page.
        _loading = true;
        _page = await ApiClient.GetModeratorTicketsAsync(status: _statusFilter, topic: null);
        _loading = false;
    }

    /// <summary>
    /// The detail route is built from the ticket's Id, not from its Reference.
    /// </summary>
    private void Open(SupportTicketDto t) =>
        Navigation.NavigateTo($"/moderation/tickets/{t.Id}");

    /// <summary>
    /// Maps the four known status strings to display text. Any other value, such as one added on
    /// the server later, is shown as the raw string.
    /// </summary>
    private static string StatusLabel(string status) => status switch
    {
        TicketStatus.AwaitingStaff => "Needs staff",
        TicketStatus.AwaitingUser => "Awaiting user",
        TicketStatus.Resolved => "Resolved",
        TicketStatus.Closed => "Closed",
        _ => status,
    };

    /// <summary>
    /// Holds the wire values the switch matches against. These must equal both the Value strings in
    /// _statusFilters and the statuses the API returns.
    /// </summary>
    private static class TicketStatus
    {
        public const string AwaitingStaff = "awaiting-staff";
        public const string AwaitingUser = "awaiting-user";
        public const string Resolved = "resolved";
        public const string Closed = "closed";
    }
}
