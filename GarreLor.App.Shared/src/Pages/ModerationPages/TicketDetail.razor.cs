/*
 * Shows one support ticket to moderators: it loads the ticket and its message thread from the API,
 * then renders a header with status and priority selects, the thread, and a reply form, all
 * wrapped in an AuthGate that receives the "Community.Manage" policy. OnParametersSetAsync fills
 * _data and copies the ticket's status and priority into the fields the selects are bound to.
 * Changing a select writes the field and then sends an update whose returned ticket replaces only
 * the Ticket part of _data. Submitting the form posts the reply and reloads the whole ticket. All
 * handlers report failures through the shared _error field, which is shown only inside the reply
 * form.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs.Support;

namespace GarreLor.App.Shared.Pages.ModerationPages;

/// <summary>
/// Single support ticket with full conversation thread, staff
/// reply (with public/internal flag) and status / priority
/// controls. Path is /moderation/tickets/{id}.
/// </summary>
[Route("/moderation/tickets/{TicketId:int}")]
public class TicketDetail : ComponentBase
{
    /// <summary>
    /// Added as a bare attribute to every element built here, and written out verbatim inside each
    /// literal markup string, so the two must be kept identical or styling will not match.
    /// </summary>
    private const string CssScope = "b-51htpuk1y3";

    /// <summary>
    /// Null while loading, and also when the API returned no ticket; RenderPage tells these two
    /// cases apart using _loading.
    /// </summary>
    private SupportTicketDetailDto? _data;
    /// <summary>
    /// Starts true so the first render, which happens before the fetch finishes, shows "Loading…"
    /// instead of "Ticket not found".
    /// </summary>
    private bool _loading = true;
    private bool _busy;
    private string _replyText = "";
    private bool _replyInternal;
    /// <summary>
    /// Must equal one of the option values in RenderControls; it is overwritten from the ticket
    /// once the ticket loads.
    /// </summary>
    private string _status = "awaiting-staff";
    /// <summary>
    /// Same rule as _status, checked against the priority options low, normal, high and urgent.
    /// </summary>
    private string _priority = "normal";
    /// <summary>
    /// Set by Submit, UpdateStatus and UpdatePriority; cleared when a later reply or update
    /// succeeds.
    /// </summary>
    private string? _error;

    [Inject] private NavigationManager Navigation { get; set; } = null!;
    [Inject] private IAuthState AuthState { get; set; } = null!;
    [Inject] private IGarreLorApiClient ApiClient { get; set; } = null!;

    [Parameter] public int TicketId { get; set; }

    /// <summary>
    /// Sequence numbers passed to the builder are fixed per source position and must not be reused
    /// for different content, because the renderer diffs frames by them; each helper below owns its
    /// own range.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        // The title falls back to "Ticket" until _data arrives, then becomes the subject followed
        // by " — Moderation — GarreLor".
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
        {
            title.AddContent(2, _data?.Ticket.Subject ?? "Ticket");
            title.AddMarkupContent(3, " — Moderation — GarreLor");
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(4, "\r\n\r\n");

        builder.OpenComponent<AuthGate>(5);
        builder.AddComponentParameter(6, "Policy", "Community.Manage");
        builder.AddComponentParameter(7, "DeniedTestId", "moderation-gate-denied");
        // The page body is handed over as a RenderFragment, so it is built only when AuthGate
        // renders its child content.
        builder.AddAttribute(8, "ChildContent", (RenderFragment)RenderPage);
        builder.CloseComponent();
    }

    private void RenderPage(RenderTreeBuilder builder)
    {
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "mod-ticket-detail os-page");
        builder.AddAttribute(11, CssScope);

        RenderBreadcrumb(builder);

        // The breadcrumb is rendered in all three states, while header, thread and form appear
        // only once a ticket has loaded.
        if (_loading)
        {
            builder.AddMarkupContent(22, "<p b-51htpuk1y3>Loading…</p>");
        }
        else if (_data is null)
        {
            builder.AddMarkupContent(23, "<h1 b-51htpuk1y3>Ticket not found</h1>");
        }
        else
        {
            RenderHeader(builder, _data);
            RenderThread(builder, _data);
            RenderReplyForm(builder);
        }

        builder.CloseElement();
    }

    private void RenderBreadcrumb(RenderTreeBuilder builder)
    {
        builder.OpenElement(12, "nav");
        builder.AddAttribute(13, "class", "mod-ticket-detail__breadcrumb");
        builder.AddAttribute(14, CssScope);
        builder.AddMarkupContent(15, "<a href=\"/moderation\" b-51htpuk1y3>Moderation</a>\r\n            ");
        builder.AddMarkupContent(16, "<span b-51htpuk1y3>/</span>\r\n            ");
        builder.AddMarkupContent(17, "<a href=\"/moderation/tickets\" b-51htpuk1y3>Tickets</a>\r\n            ");
        builder.AddMarkupContent(18, "<span b-51htpuk1y3>/</span>\r\n            ");
        builder.OpenElement(19, "span");
        builder.AddAttribute(20, CssScope);
        // While loading or when no ticket is found, the last crumb shows the numeric route id
        // (e.g. 42) instead of the ticket reference.
        builder.AddContent(21, _data?.Ticket.Reference ?? TicketId.ToString());
        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderHeader(RenderTreeBuilder builder, SupportTicketDetailDto data)
    {
        var ticket = data.Ticket;

        builder.OpenElement(24, "header");
        builder.AddAttribute(25, "class", "mod-ticket-detail__header");
        builder.AddAttribute(26, CssScope);

        builder.OpenElement(27, "h1");
        builder.AddAttribute(28, CssScope);
        builder.AddContent(29, ticket.Subject);
        builder.CloseElement();
        builder.AddMarkupContent(30, "\r\n                ");

        builder.OpenElement(31, "div");
        builder.AddAttribute(32, "class", "mod-ticket-detail__meta");
        builder.AddAttribute(33, CssScope);

        builder.OpenElement(34, "span");
        builder.AddAttribute(35, CssScope);
        builder.OpenElement(36, "code");
        builder.AddAttribute(37, CssScope);
        builder.AddContent(38, ticket.Reference);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(39, "\r\n                    ");

        builder.OpenElement(40, "span");
        builder.AddAttribute(41, CssScope);
        builder.AddContent(42, ticket.Topic);
        builder.CloseElement();
        builder.AddMarkupContent(43, "\r\n                    ");

        builder.OpenElement(44, "span");
        builder.AddAttribute(45, CssScope);
        builder.AddContent(46, "From: ");
        // Because + binds tighter than ??, the fallback is the whole concatenation: with no
        // AuthorDisplayName it shows GuestName followed by the email in angle brackets, and a null
        // GuestName becomes an empty string, leaving just " <email>".
        builder.AddContent(47, ticket.AuthorDisplayName ?? ticket.GuestName + " <" + ticket.GuestEmail + ">");
        builder.CloseElement();
        builder.AddMarkupContent(48, "\r\n                    ");

        builder.OpenElement(49, "span");
        builder.AddAttribute(50, CssScope);
        builder.AddContent(51, "Opened ");
        builder.AddContent(52, ticket.CreatedAt.ToString("MMM d, HH:mm"));
        builder.CloseElement();

        builder.CloseElement();
        builder.AddMarkupContent(53, "\r\n\r\n                ");

        RenderControls(builder);

        builder.CloseElement();
    }

    private void RenderControls(RenderTreeBuilder builder)
    {
        builder.OpenElement(54, "div");
        builder.AddAttribute(55, "class", "mod-ticket-detail__controls");
        builder.AddAttribute(56, CssScope);

        builder.OpenElement(57, "label");
        builder.AddAttribute(58, CssScope);
        builder.AddMarkupContent(59, "Status:\r\n                        ");
        builder.OpenElement(60, "select");
        builder.AddAttribute(61, "data-testid", "moderation-ticket-status");
        // The binder writes the chosen option into _status and returns UpdateStatus's task;
        // because the callback targets this component, it re-renders once that task completes.
        builder.AddAttribute(62, "value", BindConverter.FormatValue(_status));
        builder.AddAttribute(63, "onchange", EventCallback.Factory.CreateBinder(this, (string value) =>
        {
            _status = value;
            return UpdateStatus();
        }, _status));
        // Marks "value" as the attribute the change event updates, so the renderer keeps its copy
        // in step with what the user picked.
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(64, CssScope);
        builder.OpenElement(65, "option");
        builder.AddAttribute(66, "value", "awaiting-staff");
        builder.AddAttribute(67, CssScope);
        builder.AddContent(68, "Needs staff");
        builder.CloseElement();
        builder.AddMarkupContent(69, "\r\n                            ");
        builder.OpenElement(70, "option");
        builder.AddAttribute(71, "value", "awaiting-user");
        builder.AddAttribute(72, CssScope);
        builder.AddContent(73, "Awaiting user");
        builder.CloseElement();
        builder.AddMarkupContent(74, "\r\n                            ");
        builder.OpenElement(75, "option");
        builder.AddAttribute(76, "value", "resolved");
        builder.AddAttribute(77, CssScope);
        builder.AddContent(78, "Resolved");
        builder.CloseElement();
        builder.AddMarkupContent(79, "\r\n                            ");
        builder.OpenElement(80, "option");
        builder.AddAttribute(81, "value", "closed");
        builder.AddAttribute(82, CssScope);
        builder.AddContent(83, "Closed");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(84, "\r\n                    ");

        builder.OpenElement(85, "label");
        builder.AddAttribute(86, CssScope);
        builder.AddMarkupContent(87, "Priority:\r\n                        ");
        builder.OpenElement(88, "select");
        builder.AddAttribute(89, "value", BindConverter.FormatValue(_priority));
        // Works like the status select, but feeds UpdatePriority.
        builder.AddAttribute(90, "onchange", EventCallback.Factory.CreateBinder(this, (string value) =>
        {
            _priority = value;
            return UpdatePriority();
        }, _priority));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(91, CssScope);
        builder.OpenElement(92, "option");
        builder.AddAttribute(93, "value", "low");
        builder.AddAttribute(94, CssScope);
        builder.AddContent(95, "Low");
        builder.CloseElement();
        builder.AddMarkupContent(96, "\r\n                            ");
        builder.OpenElement(97, "option");
        builder.AddAttribute(98, "value", "normal");
        builder.AddAttribute(99, CssScope);
        builder.AddContent(100, "Normal");
        builder.CloseElement();
        builder.AddMarkupContent(101, "\r\n                            ");
        builder.OpenElement(102, "option");
        builder.AddAttribute(103, "value", "high");
        builder.AddAttribute(104, CssScope);
        builder.AddContent(105, "High");
        builder.CloseElement();
        builder.AddMarkupContent(106, "\r\n                            ");
        builder.OpenElement(107, "option");
        builder.AddAttribute(108, "value", "urgent");
        builder.AddAttribute(109, CssScope);
        builder.AddContent(110, "Urgent");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    private void RenderThread(RenderTreeBuilder builder, SupportTicketDetailDto data)
    {
        builder.OpenElement(111, "ol");
        builder.AddAttribute(112, "class", "mod-ticket-detail__messages");
        builder.AddAttribute(113, "data-testid", "moderation-ticket-thread");
        builder.AddAttribute(114, CssScope);

        // Messages render in the order the DTO lists them; the loop reuses sequence numbers
        // 115–135 on every pass, and that is valid for repeated content.
        foreach (var message in data.Messages)
        {
            // Example: an internal staff note gets the classes "mod-ticket-detail__message
            // mod-ticket-detail__message--staff mod-ticket-detail__message--internal"; a
            // non-internal message ends with a trailing space where the internal class would be.
            var roleClass = message.IsStaffReply
                ? "mod-ticket-detail__message--staff"
                : "mod-ticket-detail__message--user";
            var internalClass = message.IsInternalNote ? "mod-ticket-detail__message--internal" : "";
            // Staff messages fall back to "GarreLor team"; user messages try the display name,
            // then the guest name, then "User".
            var author = message.IsStaffReply
                ? message.AuthorDisplayName ?? "GarreLor team"
                : message.AuthorDisplayName ?? message.GuestName ?? "User";

            builder.OpenElement(115, "li");
            builder.AddAttribute(116, "data-testid", "moderation-ticket-message");
            builder.AddAttribute(117, "class", "mod-ticket-detail__message " + roleClass + " " + internalClass);
            builder.AddAttribute(118, CssScope);

            builder.OpenElement(119, "div");
            builder.AddAttribute(120, "class", "mod-ticket-detail__bubble os-card");
            builder.AddAttribute(121, CssScope);

            builder.OpenElement(122, "header");
            builder.AddAttribute(123, CssScope);
            builder.OpenElement(124, "strong");
            builder.AddAttribute(125, CssScope);
            builder.AddContent(126, author);
            builder.CloseElement();
            if (message.IsInternalNote)
            {
                builder.AddMarkupContent(127, "<span class=\"mod-ticket-detail__internal-tag\" b-51htpuk1y3>Internal note</span>");
            }
            builder.OpenElement(128, "small");
            builder.AddAttribute(129, CssScope);
            builder.AddContent(130, message.CreatedAt.ToString("MMM d, HH:mm"));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(131, "\r\n                            ");

            builder.OpenElement(132, "div");
            builder.AddAttribute(133, "class", "os-prose");
            builder.AddAttribute(134, CssScope);
            // The body is cast to MarkupString, so it is inserted as raw HTML instead of being
            // escaped as text.
            builder.AddContent(135, (MarkupString)message.BodyHtml);
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private void RenderReplyForm(RenderTreeBuilder builder)
    {
        builder.OpenElement(136, "form");
        builder.AddAttribute(137, "class", "mod-ticket-detail__reply os-card");
        // Submit is wired as the form's submit handler, and the next line stops the browser's own
        // form submission so the page does not navigate.
        builder.AddAttribute(138, "onsubmit", EventCallback.Factory.Create<EventArgs>(this, Submit));
        builder.AddEventPreventDefaultAttribute(139, "onsubmit", true);
        builder.AddAttribute(140, CssScope);
        builder.AddMarkupContent(141, "<label for=\"reply\" b-51htpuk1y3>Reply</label>\r\n                ");

        builder.OpenElement(142, "textarea");
        builder.AddAttribute(143, "id", "reply");
        builder.AddAttribute(144, "data-testid", "moderation-ticket-reply");
        builder.AddAttribute(145, "rows", "6");
        builder.AddAttribute(146, "required");
        builder.AddAttribute(147, "value", BindConverter.FormatValue(_replyText));
        // Binds on input, not change, so _replyText stays current keystroke by keystroke and
        // Submit always sees the latest text.
        builder.AddAttribute(148, "oninput", EventCallback.Factory.CreateBinder(this, (string value) => _replyText = value, _replyText));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(149, CssScope);
        builder.CloseElement();
        builder.AddMarkupContent(150, "\r\n                ");

        builder.OpenElement(151, "label");
        builder.AddAttribute(152, "class", "mod-ticket-detail__internal-toggle");
        builder.AddAttribute(153, CssScope);
        builder.OpenElement(154, "input");
        builder.AddAttribute(155, "type", "checkbox");
        builder.AddAttribute(156, "data-testid", "moderation-ticket-internal");
        builder.AddAttribute(157, "checked", BindConverter.FormatValue(_replyInternal));
        builder.AddAttribute(158, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => _replyInternal = value, _replyInternal));
        builder.SetUpdatesAttributeName("checked");
        builder.AddAttribute(159, CssScope);
        builder.CloseElement();
        builder.AddMarkupContent(160, "\r\n                    Save as internal note (not visible to user)\r\n                ");
        builder.CloseElement();
        builder.AddMarkupContent(161, "\r\n                ");
        builder.AddMarkupContent(162, "<small b-51htpuk1y3>Markdown is supported.</small>");

        if (!string.IsNullOrEmpty(_error))
        {
            builder.OpenElement(163, "p");
            builder.AddAttribute(164, "class", "mod-ticket-detail__error");
            builder.AddAttribute(165, CssScope);
            builder.AddContent(166, _error);
            builder.CloseElement();
        }

        builder.OpenElement(167, "button");
        builder.AddAttribute(168, "type", "submit");
        builder.AddAttribute(169, "data-testid", "moderation-ticket-send");
        // Disabled while a reply is in flight, which keeps a second click from posting the same
        // reply twice.
        builder.AddAttribute(170, "disabled", _busy);
        builder.AddAttribute(171, CssScope);
        builder.AddContent(172, _busy ? "Sending…" : "Send reply");
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Runs on first load and again whenever TicketId changes, so moving to another ticket resets
    /// _loading and fetches afresh.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        _ = AuthState.IsLoggedIn;
        _loading = true;
        _data = await ApiClient.GetModeratorTicketAsync(TicketId);
        // When no ticket comes back, _status and _priority keep their earlier values, but the
        // controls are not rendered in that state.
        if (_data is not null)
        {
            _status = _data.Ticket.Status;
            _priority = _data.Ticket.Priority;
        }
        _loading = false;
    }

    private async Task Submit()
    {
        // An empty or whitespace-only reply returns quietly, with no error and no request sent.
        if (string.IsNullOrWhiteSpace(_replyText)) return;
        _busy = true;
        _error = null;
        try
        {
            _ = AuthState.IsLoggedIn;
            var result = await ApiClient.AddSupportTicketMessageAsync(
                TicketId,
                new CreateSupportTicketMessageRequest(_replyText, _replyInternal));
            // On a null result the typed text and the internal flag are kept, so the moderator can
            // try again without retyping.
            if (result is null)
            {
                _error = "Reply failed.";
                return;
            }
            _replyText = "";
            _replyInternal = false;
            _ = AuthState.IsLoggedIn;
            // Reloads the full ticket so the thread includes the new message; if this reload
            // returns null, the page switches to "Ticket not found".
            _data = await ApiClient.GetModeratorTicketAsync(TicketId);
            // Only status is refreshed after a reply, because posting a message may change the
            // ticket's status on the server side.
            if (_data is not null) _status = _data.Ticket.Status;
        }
        finally
        {
            // Runs even when the API call throws, so the button becomes usable again; the
            // exception itself still propagates to the caller.
            _busy = false;
        }
    }

    private async Task UpdateStatus()
    {
        _ = AuthState.IsLoggedIn;
        // The request sets only Status, leaving Priority unset.
        var result = await ApiClient.UpdateModeratorTicketAsync(
            TicketId, new UpdateSupportTicketRequest { Status = _status });
        // The record with-expression keeps the loaded Messages and replaces only Ticket with the
        // server's copy; on failure _status keeps the value the moderator chose.
        if (result is not null && _data is not null)
        {
            _data = _data with { Ticket = result };
            _error = null;
        }
        else
        {
            _error = "Could not update the ticket status — please retry.";
        }
    }

    private async Task UpdatePriority()
    {
        _ = AuthState.IsLoggedIn;
        // Mirrors UpdateStatus, sending only Priority and sharing the same _error field for its
        // message.
        var result = await ApiClient.UpdateModeratorTicketAsync(
            TicketId, new UpdateSupportTicketRequest { Priority = _priority });
        if (result is not null && _data is not null)
        {
            _data = _data with { Ticket = result };
            _error = null;
        }
        else
        {
            _error = "Could not update the ticket priority — please retry.";
        }
    }
}
