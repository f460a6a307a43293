/*
 * Shows a guest's support ticket using the `ref`, `email` and `t` query values, and lets the guest
 * post replies while the ticket is not closed. OnInitializedAsync reads those three values once.
 * Only when all three are non-empty does it fetch the ticket; otherwise it leaves `_data` null.
 * BuildRenderTree picks one of three views from `_loading` and `_data`: a loading skeleton, an
 * invalid-link card, or the ticket itself. Submit posts the reply with the same three values, then
 * re-fetches the ticket so the message list and status include the new message. `_busy` and
 * `_error` carry the state of an in-flight reply into the next render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs.Support;

namespace GarreLor.App.Shared.Pages.Help;

// Anonymous ticket viewer reachable via the link the guest receives by email
// after submitting a ticket. URL carries ?ref={reference}&email={urlencoded}&t={token}.
[Route("/help/ticket")]
public class AnonymousTicket : ComponentBase
{
    [Inject] private IStringLocalizer<SupportResource> S { get; set; } = default!;
    [Inject] private IStringLocalizer<HelpResource> H { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private IGarreLorApiClient ApiClient { get; set; } = default!;

    /// <summary>
    /// Starts true so the render before OnInitializedAsync finishes shows the skeleton instead of
    /// the invalid-link card.
    /// </summary>
    private bool _loading = true;
    /// <summary>
    /// Copied from the URL once at init. Submit sends nothing if any of the three is null.
    /// </summary>
    private string? _reference;
    private string? _email;
    private string? _token;
    /// <summary>
    /// Null once loading ends when a link value was missing or the API returned null; the page then
    /// shows the invalid-link card. A failed refresh in Submit can also reset it to null.
    /// </summary>
    private SupportTicketDetailDto? _data;
    /// <summary>
    /// Holds the textarea text through the oninput binder. It is cleared only after the API accepts
    /// a reply, so text is kept for a retry.
    /// </summary>
    private string _replyText = "";
    /// <summary>
    /// Disables the submit button and swaps its label while Submit awaits. It is reset in a finally
    /// block.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// Shown above the submit button and cleared at the start of each Submit.
    /// </summary>
    private string? _error;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
        {
            // Before the ticket loads, and on an invalid link, the localized fallback title is
            // used.
            title.AddContent(2, _data?.Ticket.Subject ?? H["Help_Ticket_PageTitleFallback"].Value);
            title.AddMarkupContent(3, " — GarreLor");
        }));
        builder.CloseComponent();

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "ticket-detail-page ticket-detail-page--v2");
        builder.AddAttribute(7, "data-testid", "help-ticket-page");

        builder.OpenComponent<PageHero>(9);
        builder.AddComponentParameter(10, "Title", _data?.Ticket.Subject ?? H["Help_Ticket_PageTitleFallback"].Value);
        builder.AddComponentParameter(11, "Breadcrumb", (RenderFragment)(crumb =>
        {
            crumb.OpenElement(12, "a");
            crumb.AddAttribute(13, "class", "page-hero__back");
            crumb.AddAttribute(14, "href", "/help");
            crumb.AddAttribute(15, "data-testid", "help-ticket-back");
            crumb.AddMarkupContent(17, "← ");
            crumb.AddContent(18, H["Help_Breadcrumb_Help"].Value);
            crumb.CloseElement();
        }));
        builder.CloseComponent();

        // `_loading` wins first. With loading done, a null `_data` means the link could not be
        // resolved.
        if (_loading)
        {
            builder.OpenComponent<LoadingSkeleton>(19);
            builder.AddComponentParameter(20, "Variant", "text");
            builder.AddComponentParameter(21, "Count", 4);
            builder.CloseComponent();
        }
        else if (_data is null)
        {
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "ticket-detail-page__invalid os-card");
            builder.AddAttribute(24, "data-testid", "help-ticket-link-invalid");

            builder.OpenElement(26, "h2");
            builder.AddContent(28, S["Support_Anonymous_LinkInvalid_Title"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(29, " ");

            builder.OpenElement(30, "p");
            builder.AddContent(32, S["Support_Anonymous_LinkInvalid_Body_Before"].Value);
            builder.OpenElement(33, "a");
            builder.AddAttribute(34, "href", "/help/contact");
            builder.AddContent(36, S["Support_Anonymous_LinkInvalid_Body_Link"].Value);
            builder.CloseElement();
            builder.AddContent(37, S["Support_Anonymous_LinkInvalid_Body_After"].Value);
            builder.CloseElement();

            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(38, "section");
            builder.AddAttribute(39, "class", "os-page__section");

            builder.OpenElement(41, "div");
            builder.AddAttribute(42, "class", "ticket-detail-page__meta");
            builder.OpenElement(44, "span");
            builder.AddAttribute(45, "class", "ticket-detail-page__ref");
            builder.AddContent(47, _data.Ticket.Reference);
            builder.CloseElement();
            builder.AddMarkupContent(48, " ");
            builder.OpenElement(49, "span");
            builder.AddAttribute(50, "class", "ticket-detail-page__topic");
            builder.AddContent(52, _data.Ticket.Topic);
            builder.CloseElement();
            builder.AddMarkupContent(53, " ");
            builder.OpenElement(54, "span");
            // The raw status becomes a CSS modifier, so "awaiting-staff" yields
            // ticket-detail-page__status--awaiting-staff.
            builder.AddAttribute(55, "class", "ticket-detail-page__status ticket-detail-page__status--" + _data.Ticket.Status);
            builder.AddContent(57, StatusLabel(_data.Ticket.Status));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(58, " ");

            builder.OpenElement(59, "ol");
            builder.AddAttribute(60, "class", "ticket-detail-page__messages");
            foreach (var message in _data.Messages)
            {
                builder.OpenElement(62, "li");
                builder.AddAttribute(63, "class", "ticket-detail-page__message " + (message.IsStaffReply ? "ticket-detail-page__message--staff" : "ticket-detail-page__message--user"));

                builder.OpenElement(65, "div");
                builder.AddAttribute(66, "class", "ticket-detail-page__bubble os-card");

                builder.OpenElement(68, "header");
                builder.AddAttribute(69, "class", "ticket-detail-page__bubble-head");
                builder.OpenElement(71, "strong");
                // Staff messages always show the team label. Other messages use AuthorDisplayName,
                // then GuestName, then the localized "you" label.
                builder.AddContent(73, message.IsStaffReply
                    ? S["Support_Detail_TeamLabel"].Value
                    : message.AuthorDisplayName ?? message.GuestName ?? S["Support_Detail_YouLabel"].Value);
                builder.CloseElement();
                builder.AddMarkupContent(74, " ");
                builder.OpenElement(75, "small");
                builder.AddContent(77, message.CreatedAt.ToString("MMM d, HH:mm"));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(78, " ");

                builder.OpenElement(79, "div");
                builder.AddAttribute(80, "class", "ticket-detail-page__body os-prose");
                builder.AddContent(82, (MarkupString)message.BodyHtml);
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            // Only "closed" replaces the reply form with a contact link. Every other status,
            // "resolved" included, keeps the form.
            if (_data.Ticket.Status == "closed")
            {
                builder.OpenElement(83, "p");
                builder.AddAttribute(84, "class", "ticket-detail-page__closed");
                builder.AddContent(86, S["Support_Detail_Closed_Body_Before"].Value);
                builder.OpenElement(87, "a");
                builder.AddAttribute(88, "href", "/help/contact");
                builder.AddContent(90, S["Support_Detail_Closed_Body_Link"].Value);
                builder.CloseElement();
                builder.AddContent(91, S["Support_Detail_Closed_Body_After"].Value);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(92, "form");
                builder.AddAttribute(93, "class", "ticket-detail-page__reply os-card");
                // Submit is wired as the form's submit handler. The next line prevents the
                // browser's default post, so the page does not navigate away.
                builder.AddAttribute(94, "onsubmit", EventCallback.Factory.Create<EventArgs>(this, Submit));
                builder.AddEventPreventDefaultAttribute(95, "onsubmit", true);

                builder.OpenElement(97, "label");
                builder.AddAttribute(98, "for", "reply");
                builder.AddContent(100, S["Support_Reply_Label"].Value);
                builder.CloseElement();
                builder.AddMarkupContent(101, " ");

                builder.OpenElement(102, "textarea");
                builder.AddAttribute(103, "id", "reply");
                builder.AddAttribute(104, "rows", "5");
                // The browser blocks an empty submit. Submit separately ignores whitespace-only
                // text, which this attribute allows.
                builder.AddAttribute(105, "required");
                builder.AddAttribute(106, "value", BindConverter.FormatValue(_replyText));
                // Each keystroke writes into `_replyText`. SetUpdatesAttributeName marks `value`
                // as changed by the browser, so the renderer keeps it in sync.
                builder.AddAttribute(107, "oninput", EventCallback.Factory.CreateBinder(this, (string? value) => _replyText = value!, _replyText));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.AddMarkupContent(109, " ");

                builder.OpenElement(110, "small");
                builder.AddContent(112, S["Support_Reply_MarkdownHint"].Value);
                builder.CloseElement();

                if (!string.IsNullOrEmpty(_error))
                {
                    builder.OpenElement(113, "p");
                    builder.AddAttribute(114, "class", "ticket-detail-page__error");
                    builder.AddContent(116, _error);
                    builder.CloseElement();
                }

                builder.OpenElement(117, "button");
                builder.AddAttribute(118, "type", "submit");
                // While a reply is in flight the button is disabled, which prevents a second
                // submit.
                builder.AddAttribute(119, "disabled", _busy);
                builder.AddContent(121, _busy ? S["Support_Reply_Submit_Busy"].Value : S["Support_Reply_Submit"].Value);
                builder.CloseElement();

                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // Uri.Query keeps its leading '?', which ParseQueryString strips.
        var query = ParseQueryString(new Uri(Navigation.Uri).Query);
        query.TryGetValue("ref", out _reference);
        query.TryGetValue("email", out _email);
        query.TryGetValue("t", out _token);

        // With any value missing, no API call is made. `_data` stays null and the invalid-link
        // card appears.
        if (string.IsNullOrEmpty(_reference) || string.IsNullOrEmpty(_email) || string.IsNullOrEmpty(_token))
        {
            _loading = false;
            return;
        }

        // A null result is stored as-is and renders the invalid-link card.
        var data = await ApiClient.GetAnonymousSupportTicketAsync(_reference, _email, _token);
        _data = data;
        _loading = false;
    }

    private async Task Submit()
    {
        // An empty reply or an incomplete link returns silently, without setting an error.
        if (string.IsNullOrWhiteSpace(_replyText) || _reference is null || _email is null || _token is null) return;
        _busy = true;
        _error = null;
        try
        {
            // A null result counts as a failure. The localized error is shown and `_replyText` is
            // left untouched.
            var reply = await ApiClient.AddAnonymousSupportTicketMessageAsync(_reference, _email, _token, new(_replyText, false));
            if (reply is null)
            {
                _error = S["Support_Anonymous_Reply_Error"].Value;
                return;
            }
            // Cleared before the refresh so the textarea empties even if the refresh is slow.
            _replyText = "";
            // If the refresh returns null, `_data` becomes null and the page switches to the
            // invalid-link card.
            var refreshed = await ApiClient.GetAnonymousSupportTicketAsync(_reference, _email, _token);
            _data = refreshed;
        }
        finally
        {
            // Runs even when an API call throws, so the button re-enables. The exception still
            // propagates.
            _busy = false;
        }
    }

    /// <summary>
    /// Maps the four known status codes to localized labels. Any other code is displayed unchanged.
    /// </summary>
    private string StatusLabel(string status) => status switch
    {
        "awaiting-staff" => S["Support_Status_AwaitingStaff"].Value,
        "awaiting-user" => S["Support_Status_AwaitingUser"].Value,
        "resolved" => S["Support_Status_Resolved"].Value,
        "closed" => S["Support_Status_Closed"].Value,
        _ => status,
    };

    // Minimal querystring parser.
    private static Dictionary<string, string?> ParseQueryString(string query)
    {
        // Keys are compared ordinally, so "Ref" does not match the "ref" lookup.
        var result = new Dictionary<string, string?>(StringComparer.Ordinal);
        if (string.IsNullOrEmpty(query)) return result;
        var trimmed = query.StartsWith('?') ? query[1..] : query;
        // RemoveEmptyEntries skips the empty pieces from "&&" or a trailing '&'.
        foreach (var pair in trimmed.Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            // Splits on the first '=' only, so "t=a=b" yields key "t" with value "a=b".
            var eq = pair.IndexOf('=');
            if (eq < 0)
            {
                // A key without '=' maps to null, which OnInitializedAsync treats as missing.
                result[Uri.UnescapeDataString(pair)] = null;
            }
            else
            {
                // UnescapeDataString decodes %XX sequences but leaves '+' as '+', so "a%40b"
                // becomes "a@b". A repeated key keeps its last value.
                var key = Uri.UnescapeDataString(pair[..eq]);
                var value = Uri.UnescapeDataString(pair[(eq + 1)..]);
                result[key] = value;
            }
        }
        return result;
    }
}
