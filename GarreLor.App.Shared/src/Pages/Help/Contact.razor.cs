/*
 * Renders the public support contact page as a hand-built render tree and turns its form into a
 * support ticket through the API client. OnInitialized reads the login state once and pre-fills
 * the subject and body from the page's query string. BuildRenderTree then shows either the form
 * or, once _submitted holds a ticket, a confirmation with the ticket's reference. Input events
 * write straight into the private FormState, Submit builds the request from it, and _busy and
 * _error drive the button label and the error line on the next render. Guest name and email fields
 * are rendered and sent only when the user is not logged in.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs.Support;


namespace GarreLor.App.Shared.Pages.Help;

/// <summary>
/// Public contact form — guests can submit a ticket without an account.
/// </summary>
[Route("/help/contact")]
public class Contact : ComponentBase
{
    /// <summary>
    /// Attribute name added with no value to every element this component renders, in the
    /// b-prefixed form that Blazor CSS isolation uses to match scoped styles.
    /// </summary>
    private const string Scope = "b-x8w99piv2k";

    [Inject] private IStringLocalizer<SupportResource> S { get; set; } = default!;
    [Inject] private IStringLocalizer<HelpResource> H { get; set; } = default!;
    /// <summary>
    /// Read once, in OnInitialized. A login or logout after that does not change which fields or
    /// success text this instance shows.
    /// </summary>
    [Inject] private IAuthState AuthState { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private IGarreLorApiClient ApiClient { get; set; } = default!;

    /// <summary>
    /// True while Submit awaits the API. It disables the submit button and swaps its label to the
    /// busy text.
    /// </summary>
    private bool _busy;
    private bool _isAuthenticated;
    /// <summary>
    /// A null or empty value hides the error paragraph. Submit clears it at the start of each
    /// attempt and sets it only when the API returns no ticket.
    /// </summary>
    private string? _error;
    /// <summary>
    /// Once non-null, the whole form is replaced by the success section. Nothing here sets it back
    /// to null, so the form does not reappear on this component instance.
    /// </summary>
    private SupportTicketDto? _submitted;
    /// <summary>
    /// A single mutable instance that the input binders and the query-string prefill write into.
    /// The reference is readonly, but its properties change as the user types.
    /// </summary>
    private readonly FormState _form = new();

    private sealed class FormState
    {
        public string GuestName { get; set; } = "";
        public string GuestEmail { get; set; } = "";
        /// <summary>
        /// Starts as "other", the value of the last option. The select therefore shows a valid
        /// choice and Submit has a topic even if the user never touches it.
        /// </summary>
        public string Topic { get; set; } = "other";
        public string Subject { get; set; } = "";
        public string BodyMarkdown { get; set; } = "";
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // PageTitle receives its content as a fragment with its own builder. Its sequence number 2
        // belongs to that fragment's tree, not to the outer one.
        RenderFragment pageTitle = title => title.AddContent(2, S["Support_Contact_PageTitle"].Value);
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", pageTitle);
        builder.CloseComponent();

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "contact-page contact-page--v2");
        builder.AddAttribute(6, "data-testid", "help-contact-page");
        builder.AddAttribute(7, Scope);

        // Passed to PageHero as its Breadcrumb parameter, so PageHero decides where the back link
        // is placed. The numbers 11–17 are sequence positions inside this fragment only.
        RenderFragment breadcrumb = crumb =>
        {
            crumb.OpenElement(11, "a");
            crumb.AddAttribute(12, "class", "page-hero__back");
            crumb.AddAttribute(13, "href", "/help");
            crumb.AddAttribute(14, "data-testid", "help-contact-back");
            crumb.AddAttribute(15, Scope);
            crumb.AddMarkupContent(16, "← ");
            crumb.AddContent(17, H["Help_Breadcrumb_Help"].Value);
            crumb.CloseElement();
        };
        builder.OpenComponent<PageHero>(8);
        builder.AddComponentParameter(9, "Title", S["Support_Contact_Title"].Value);
        builder.AddAttribute(10, "Breadcrumb", breadcrumb);
        builder.CloseComponent();

        builder.OpenElement(19, "p");
        builder.AddAttribute(20, "class", "contact-page__intro");
        builder.AddAttribute(21, Scope);
        builder.AddContent(22, S["Support_Contact_Intro_Before"].Value);
        builder.OpenElement(23, "a");
        builder.AddAttribute(24, "href", "/help");
        builder.AddAttribute(25, Scope);
        builder.AddContent(26, S["Support_Contact_Intro_HelpCenterLink"].Value);
        builder.CloseElement();
        builder.AddContent(27, S["Support_Contact_Intro_Or"].Value);
        builder.OpenElement(28, "a");
        builder.AddAttribute(29, "href", "/help/faq");
        builder.AddAttribute(30, Scope);
        builder.AddContent(31, S["Support_Contact_Intro_FaqLink"].Value);
        builder.CloseElement();
        builder.AddContent(32, S["Support_Contact_Intro_After"].Value);
        builder.CloseElement();

        // The property pattern both checks for null and captures the ticket, so the success branch
        // can read Reference without a second null check.
        if (_submitted is { } ticket)
        {
            builder.OpenElement(33, "section");
            builder.AddAttribute(34, "class", "contact-page__success os-card");
            builder.AddAttribute(35, Scope);

            builder.OpenElement(36, "h2");
            builder.AddAttribute(37, Scope);
            builder.AddContent(38, S["Support_Success_Title"].Value);
            builder.CloseElement();

            builder.OpenElement(40, "p");
            builder.AddAttribute(41, Scope);
            builder.AddContent(42, S["Support_Success_Intro"].Value);
            builder.CloseElement();

            builder.OpenElement(44, "p");
            builder.AddAttribute(45, "class", "contact-page__ref");
            builder.AddAttribute(46, Scope);
            builder.OpenElement(47, "code");
            builder.AddAttribute(48, Scope);
            builder.AddContent(49, ticket.Reference);
            builder.CloseElement();
            builder.CloseElement();

            // Logged-in users are pointed to their ticket list. Guests instead see the email they
            // typed, which is still held in _form after submission.
            if (_isAuthenticated)
            {
                builder.OpenElement(50, "p");
                builder.AddAttribute(51, Scope);
                builder.AddContent(52, S["Support_Success_AuthLink_Before"].Value);
                builder.OpenElement(53, "a");
                builder.AddAttribute(54, "href", "/profile/tickets");
                builder.AddAttribute(55, Scope);
                builder.AddContent(56, S["Support_Success_AuthLink_Text"].Value);
                builder.CloseElement();
                builder.AddContent(57, S["Support_Success_AuthLink_After"].Value);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(58, "p");
                builder.AddAttribute(59, Scope);
                builder.AddContent(60, S["Support_Success_GuestEmail_Before"].Value);
                builder.OpenElement(61, "strong");
                builder.AddAttribute(62, Scope);
                builder.AddContent(63, _form.GuestEmail);
                builder.CloseElement();
                builder.AddContent(64, S["Support_Success_GuestEmail_After"].Value);
                builder.CloseElement();
            }

            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(65, "form");
            builder.AddAttribute(66, "class", "contact-page__form os-card");
            // Created with this component as receiver, so Blazor re-renders the component when the
            // Submit task finishes and the new _busy, _error and _submitted values appear.
            builder.AddAttribute(67, "onsubmit", EventCallback.Factory.Create<EventArgs>(this, Submit));
            // Prevents the browser's default form submission, which would otherwise navigate or
            // reload the page, so only the Submit callback runs.
            builder.AddEventPreventDefaultAttribute(68, "onsubmit", true);
            builder.AddAttribute(69, Scope);

            // Name and email inputs exist only for guests, so their required and maxlength checks
            // apply only then. Submit sends null for both when the user is logged in.
            if (!_isAuthenticated)
            {
                builder.OpenElement(70, "div");
                builder.AddAttribute(71, "class", "contact-page__field");
                builder.AddAttribute(72, Scope);
                builder.OpenElement(73, "label");
                builder.AddAttribute(74, "for", "name");
                builder.AddAttribute(75, Scope);
                builder.AddContent(76, S["Support_Contact_Field_Name"].Value);
                builder.CloseElement();
                builder.OpenElement(78, "input");
                builder.AddAttribute(79, "id", "name");
                builder.AddAttribute(80, "required");
                builder.AddAttribute(81, "maxlength", "120");
                builder.AddAttribute(82, "value", BindConverter.FormatValue(_form.GuestName));
                // This is the value plus oninput binder pair, which updates _form.GuestName on
                // every keystroke. SetUpdatesAttributeName tells the renderer that this event
                // changes the element's value attribute.
                builder.AddAttribute(83, "oninput", EventCallback.Factory.CreateBinder(this, value => _form.GuestName = value, _form.GuestName));
                builder.SetUpdatesAttributeName("value");
                builder.AddAttribute(84, Scope);
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(86, "div");
                builder.AddAttribute(87, "class", "contact-page__field");
                builder.AddAttribute(88, Scope);
                builder.OpenElement(89, "label");
                builder.AddAttribute(90, "for", "email");
                builder.AddAttribute(91, Scope);
                builder.AddContent(92, S["Support_Contact_Field_Email"].Value);
                builder.CloseElement();
                builder.OpenElement(94, "input");
                builder.AddAttribute(95, "id", "email");
                builder.AddAttribute(96, "type", "email");
                builder.AddAttribute(97, "required");
                builder.AddAttribute(98, "maxlength", "254");
                builder.AddAttribute(99, "value", BindConverter.FormatValue(_form.GuestEmail));
                builder.AddAttribute(100, "oninput", EventCallback.Factory.CreateBinder(this, value => _form.GuestEmail = value, _form.GuestEmail));
                builder.SetUpdatesAttributeName("value");
                builder.AddAttribute(101, Scope);
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(102, "div");
            builder.AddAttribute(103, "class", "contact-page__field");
            builder.AddAttribute(104, Scope);
            builder.OpenElement(105, "label");
            builder.AddAttribute(106, "for", "topic");
            builder.AddAttribute(107, Scope);
            builder.AddContent(108, S["Support_Contact_Field_Topic"].Value);
            builder.CloseElement();
            builder.OpenElement(110, "select");
            builder.AddAttribute(111, "id", "topic");
            builder.AddAttribute(112, "required");
            builder.AddAttribute(113, "value", BindConverter.FormatValue(_form.Topic));
            // The select binds on onchange rather than oninput, so _form.Topic updates when a new
            // option is picked.
            builder.AddAttribute(114, "onchange", EventCallback.Factory.CreateBinder(this, value => _form.Topic = value, _form.Topic));
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(115, Scope);
            // Each call uses four sequence numbers starting at the given one. The starts are
            // spaced five apart (116–119, 121–124, … 141–144), so no two options share a sequence
            // number and 145 is left free before the next field at 146.
            AddTopicOption(builder, 116, "account", "Support_Contact_Topic_Account");
            AddTopicOption(builder, 121, "billing", "Support_Contact_Topic_Billing");
            AddTopicOption(builder, 126, "content", "Support_Contact_Topic_Content");
            AddTopicOption(builder, 131, "technical", "Support_Contact_Topic_Technical");
            AddTopicOption(builder, 136, "abuse", "Support_Contact_Topic_Abuse");
            AddTopicOption(builder, 141, "other", "Support_Contact_Topic_Other");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(146, "div");
            builder.AddAttribute(147, "class", "contact-page__field");
            builder.AddAttribute(148, Scope);
            builder.OpenElement(149, "label");
            builder.AddAttribute(150, "for", "subject");
            builder.AddAttribute(151, Scope);
            builder.AddContent(152, S["Support_Contact_Field_Subject"].Value);
            builder.CloseElement();
            builder.OpenElement(154, "input");
            builder.AddAttribute(155, "id", "subject");
            builder.AddAttribute(156, "required");
            builder.AddAttribute(157, "maxlength", "200");
            builder.AddAttribute(158, "value", BindConverter.FormatValue(_form.Subject));
            builder.AddAttribute(159, "oninput", EventCallback.Factory.CreateBinder(this, value => _form.Subject = value, _form.Subject));
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(160, Scope);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(162, "div");
            builder.AddAttribute(163, "class", "contact-page__field");
            builder.AddAttribute(164, Scope);
            builder.OpenElement(165, "label");
            builder.AddAttribute(166, "for", "body");
            builder.AddAttribute(167, Scope);
            builder.AddContent(168, S["Support_Contact_Field_Body"].Value);
            builder.CloseElement();
            builder.OpenElement(170, "textarea");
            builder.AddAttribute(171, "id", "body");
            builder.AddAttribute(172, "required");
            builder.AddAttribute(173, "rows", "8");
            builder.AddAttribute(174, "placeholder", S["Support_Contact_Field_Body_Placeholder"].Value);
            builder.AddAttribute(175, "value", BindConverter.FormatValue(_form.BodyMarkdown));
            builder.AddAttribute(176, "oninput", EventCallback.Factory.CreateBinder(this, value => _form.BodyMarkdown = value, _form.BodyMarkdown));
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(177, Scope);
            builder.CloseElement();
            builder.OpenElement(179, "small");
            builder.AddAttribute(180, Scope);
            builder.AddContent(181, S["Support_Contact_MarkdownHint"].Value);
            builder.CloseElement();
            builder.CloseElement();

            if (!string.IsNullOrEmpty(_error))
            {
                builder.OpenElement(182, "p");
                builder.AddAttribute(183, "class", "contact-page__error");
                builder.AddAttribute(184, Scope);
                builder.AddContent(185, _error);
                builder.CloseElement();
            }

            builder.OpenElement(186, "button");
            builder.AddAttribute(187, "type", "submit");
            builder.AddAttribute(188, "class", "contact-page__submit");
            // A boolean attribute value. Blazor leaves the disabled attribute out entirely when
            // _busy is false.
            builder.AddAttribute(189, "disabled", _busy);
            builder.AddAttribute(190, Scope);
            builder.AddContent(191, _busy ? S["Support_Contact_Submit_Busy"].Value : S["Support_Contact_Submit"].Value);
            builder.CloseElement();

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Emits one option element. It uses sequence, sequence+1, sequence+2 and sequence+3, and
    /// callers must space their starts so these ranges do not overlap.
    /// </summary>
    private void AddTopicOption(RenderTreeBuilder builder, int sequence, string value, string labelKey)
    {
        builder.OpenElement(sequence, "option");
        builder.AddAttribute(sequence + 1, "value", value);
        builder.AddAttribute(sequence + 2, Scope);
        builder.AddContent(sequence + 3, S[labelKey].Value);
        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        // Captured before the first render, so the initial render already knows whether to include
        // the guest fields.
        _isAuthenticated = AuthState.IsLoggedIn;

        // Prefill from query params.
        var q = new Uri(Navigation.Uri).Query;
        // Only subject and body are read. A key that is missing, has no '=', or holds only
        // whitespace leaves the default empty field unchanged.
        var pre = ParseQueryString(q);
        if (pre.TryGetValue("subject", out var presetSubject) && !string.IsNullOrWhiteSpace(presetSubject))
            _form.Subject = presetSubject;
        if (pre.TryGetValue("body", out var presetBody) && !string.IsNullOrWhiteSpace(presetBody))
            _form.BodyMarkdown = presetBody;
    }

    /// <summary>
    /// Splits a query string into a case-sensitive key/value map. A leading '?' is removed, empty
    /// segments between '&amp;' are skipped, and both key and value are percent-decoded. For
    /// "?subject=Hi%20there&amp;body=&amp;x", the result is subject→"Hi there", body→"" and x→null.
    /// When a key repeats, the later value wins.
    /// </summary>
    private static Dictionary<string, string?> ParseQueryString(string query)
    {
        var dict = new Dictionary<string, string?>(StringComparer.Ordinal);
        if (string.IsNullOrEmpty(query)) return dict;
        // The query passed from OnInitialized comes from Uri.Query and starts with '?' when it is
        // not empty.
        var raw = query.StartsWith('?') ? query.Substring(1) : query;
        foreach (var pair in raw.Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            var eq = pair.IndexOf('=');
            if (eq < 0)
            {
                // A segment with no '=' is stored as a key with a null value, so callers can tell
                // "present without a value" apart from "absent".
                dict[Uri.UnescapeDataString(pair)] = null;
                continue;
            }
            // Only the first '=' splits the pair. For "a=b=c", the key is "a" and the value is
            // "b=c". Uri.UnescapeDataString decodes percent escapes only, so a '+' stays a literal
            // plus.
            var key = Uri.UnescapeDataString(pair[..eq]);
            var value = Uri.UnescapeDataString(pair[(eq + 1)..]);
            dict[key] = value;
        }
        return dict;
    }

    /// <summary>
    /// Runs from the form's onsubmit. It clears any earlier error, sends the form contents, and
    /// stores the returned ticket, which switches the view to the success section.
    /// </summary>
    private async Task Submit()
    {
        _busy = true;
        _error = null;
        try
        {
            // Guest name and email are included only when the user is not logged in. Otherwise
            // both are sent as null and the other three fields are sent unchanged.
            var request = new CreateSupportTicketRequest(
                topic: _form.Topic,
                subject: _form.Subject,
                bodyMarkdown: _form.BodyMarkdown,
                guestEmail: _isAuthenticated ? null : _form.GuestEmail,
                guestName: _isAuthenticated ? null : _form.GuestName);

            // An exception from the API call is not caught here. It propagates to the caller after
            // the finally block has reset _busy.
            var result = await ApiClient.CreateSupportTicketAsync(request);
            _submitted = result;
            // A null result keeps the form visible with the localized error message, and the
            // user's input stays in _form so they can try again.
            if (_submitted is null)
            {
                _error = S["Support_Contact_Error"].Value;
            }
        }
        finally
        {
            // Runs on success, on a null result and on an exception, so the submit button is
            // always re-enabled afterwards.
            _busy = false;
        }
    }
}
