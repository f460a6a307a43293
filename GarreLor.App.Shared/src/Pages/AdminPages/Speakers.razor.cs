/*
 * Renders and drives the admin page at /admin/speakers, where speaker profiles are listed,
 * created, edited and invited, behind an AuthGate that checks the "Voice.Manage" policy. The page
 * is built by hand with RenderTreeBuilder, with each helper wrapped in its own region so its
 * sequence numbers can start again at 0. After the first render the list is fetched once from
 * IGarreLorApiClient, and each later create, save or invite fetches it again. The fields hold the
 * create form, a single shared edit form keyed by the open row's id, and per-row invite drafts and
 * links. The _busy flag disables the submit buttons while any call is pending.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Domain.Entities;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Pages.AdminPages;

[Route("/admin/speakers")]
public class Speakers : ComponentBase
{
    [Inject] private IAuthState AuthState { get; set; } = null!;
    [Inject] private IGarreLorApiClient ApiClient { get; set; } = null!;
    [Inject] private IStringLocalizer<SpeakersResource> L { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;
    [Inject] private IToastService Toast { get; set; } = null!;
    [Inject] private IJSRuntime JS { get; set; } = null!;
    [Inject] private ILogger<Speakers> Logger { get; set; } = null!;

    /// <summary>
    /// Set on the first load so OnAfterRenderAsync starts the initial fetch only once.
    /// </summary>
    private bool _loaded;
    /// <summary>
    /// Starts true so the first render shows the loading text instead of the empty-list message
    /// before any fetch has run.
    /// </summary>
    private bool _loading = true;
    /// <summary>
    /// Shared by every API action; while true the create, save, invite and resend buttons render
    /// disabled.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// Replaced as a whole after each fetch, and set to an empty array when a fetch throws.
    /// </summary>
    private IReadOnlyList<AdminSpeakerDto> _speakers = Array.Empty<AdminSpeakerDto>();
    private readonly CreateForm _create = new();
    /// <summary>
    /// Shown above the create form when non-empty; cleared at the start of each CreateAsync call.
    /// </summary>
    private string? _createError;

    /// <summary>
    /// Id of the one row whose edit form is open, or null; only one row can be edited at a time
    /// because _edit is a single shared form.
    /// </summary>
    private int? _editingId;
    /// <summary>
    /// Filled from the chosen row by ToggleEdit and read by SaveEditAsync, so switching rows
    /// overwrites any unsaved edits.
    /// </summary>
    private readonly EditForm _edit = new();

    /// <summary>Per-row invite email drafts (speaker id → typed address).</summary>
    private readonly Dictionary<int, string> _inviteEmails = new();

    /// <summary>Per-row freshly generated invite link (speaker id → absolute URL).</summary>
    private readonly Dictionary<int, string> _inviteUrls = new();

    /// <summary>
    /// The page title gets the localized title plus a fixed suffix; all page content goes inside
    /// AuthGate as its ChildContent.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
        {
            title.AddContent(2, L["Admin_PageTitle"].Value);
            title.AddMarkupContent(3, " — GarreLor");
        }));
        builder.CloseComponent();

        builder.OpenComponent<AuthGate>(4);
        builder.AddComponentParameter(5, "Policy", "Voice.Manage");
        builder.AddComponentParameter(6, "DeniedTestId", "management-gate-denied");
        builder.AddAttribute(7, "ChildContent", (RenderFragment)BuildPage);
        builder.CloseComponent();
    }

    /// <summary>
    /// The list area shows one of three states, and the create section is always rendered below it.
    /// </summary>
    private void BuildPage(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "admin-speakers os-page");
        builder.AddAttribute(2, "data-testid", "admin-speakers");

        builder.OpenElement(3, "header");
        builder.AddAttribute(4, "class", "admin-speakers__header");
        builder.OpenElement(5, "button");
        builder.AddAttribute(6, "class", "os-page__back-btn");
        builder.AddAttribute(7, "type", "button");
        builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Navigation.NavigateTo("/admin")));
        builder.AddAttribute(9, "aria-label", L["Admin_BackToAdmin"].Value);
        builder.AddMarkupContent(10, "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2.5\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\"><path d=\"M19 12H5M12 5l-7 7 7 7\"></path></svg>");
        builder.CloseElement();
        builder.OpenElement(11, "h1");
        builder.AddContent(12, L["Admin_Title"].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(13, "p");
        builder.AddAttribute(14, "class", "admin-speakers__subtitle");
        builder.AddContent(15, L["Admin_Subtitle"].Value);
        builder.CloseElement();

        // The loading text shows only while there are no rows yet; during a reload with rows
        // already present, the table stays visible.
        if (_loading && _speakers.Count == 0)
        {
            builder.OpenElement(16, "p");
            builder.AddAttribute(17, "class", "admin-speakers__loading");
            builder.AddContent(18, L["Admin_Loading"].Value);
            builder.CloseElement();
        }
        else if (_speakers.Count == 0)
        {
            builder.OpenElement(19, "p");
            builder.AddAttribute(20, "class", "admin-speakers__empty");
            builder.AddAttribute(21, "data-testid", "speakers-empty");
            builder.AddContent(22, L["Admin_Empty"].Value);
            builder.CloseElement();
        }
        else
        {
            // Each helper runs in its own region, so the helper's sequence numbers (starting at 0)
            // cannot clash with those of this method.
            builder.OpenRegion(23);
            RenderTable(builder);
            builder.CloseRegion();
        }

        builder.OpenRegion(24);
        RenderCreateSection(builder);
        builder.CloseRegion();

        builder.CloseElement();
    }

    /// <summary>
    /// The header has five columns, which the colspan of 5 in RenderEditRow must match.
    /// </summary>
    private void RenderTable(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "admin-speakers__table-wrap");
        builder.OpenElement(2, "table");
        builder.AddAttribute(3, "class", "admin-speakers__table");

        builder.OpenElement(4, "thead");
        builder.OpenElement(5, "tr");
        builder.OpenElement(6, "th");
        builder.AddContent(7, L["Admin_Col_Name"].Value);
        builder.CloseElement();
        builder.OpenElement(8, "th");
        builder.AddContent(9, L["Admin_Col_Slug"].Value);
        builder.CloseElement();
        builder.OpenElement(10, "th");
        builder.AddContent(11, L["Admin_Col_Status"].Value);
        builder.CloseElement();
        builder.OpenElement(12, "th");
        builder.AddContent(13, L["Admin_Col_Invited"].Value);
        builder.CloseElement();
        builder.OpenElement(14, "th");
        builder.AddContent(15, L["Admin_Col_Actions"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(16, "tbody");
        foreach (var speaker in _speakers)
        {
            // The region sits inside the loop, so each row reuses the same sequence numbers in its
            // own scope. Rows are not keyed, so they are matched by position.
            builder.OpenRegion(17);
            RenderSpeakerRow(builder, speaker);
            builder.CloseRegion();
        }
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Renders one data row and, when this speaker is the one being edited, a second row just after
    /// it that holds the edit form.
    /// </summary>
    private void RenderSpeakerRow(RenderTreeBuilder builder, AdminSpeakerDto speaker)
    {
        builder.OpenElement(0, "tr");
        builder.AddAttribute(1, "class", "admin-speakers__row");
        builder.AddAttribute(2, "data-testid", "speaker-row");

        builder.OpenElement(3, "td");
        builder.OpenElement(4, "strong");
        builder.AddContent(5, speaker.DisplayName);
        builder.CloseElement();
        // Seeded speakers get an extra chip next to their name.
        if (speaker.IsSeeded)
        {
            builder.OpenElement(6, "span");
            builder.AddAttribute(7, "class", "admin-speakers__chip admin-speakers__chip--seeded");
            builder.AddAttribute(8, "data-testid", "speaker-seeded");
            builder.AddContent(9, L["Admin_Seeded"].Value);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(10, "td");
        builder.AddContent(11, speaker.Slug);
        builder.CloseElement();

        builder.OpenElement(12, "td");
        builder.OpenElement(13, "span");
        builder.AddAttribute(14, "class", "admin-speakers__chip");
        builder.AddContent(15, StatusLabel(speaker.Status));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(16, "td");
        builder.OpenElement(17, "span");
        // The chip class and the data-lifecycle attribute both come from Lifecycle. For example,
        // an Active-status speaker gets "admin-speakers__chip--ok".
        builder.AddAttribute(18, "class", "admin-speakers__chip " + LifecycleChipClass(speaker));
        builder.AddAttribute(19, "data-testid", "speaker-lifecycle");
        builder.AddAttribute(20, "data-lifecycle", Lifecycle(speaker));
        builder.AddContent(21, LifecycleLabel(speaker));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(22, "td");
        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "admin-speakers__row-actions");

        builder.OpenElement(25, "button");
        builder.AddAttribute(26, "type", "button");
        builder.AddAttribute(27, "class", "os-btn os-btn-outline os-btn-sm");
        builder.AddAttribute(28, "data-testid", "speaker-edit-toggle");
        builder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleEdit(speaker)));
        builder.AddContent(30, L["Admin_Edit"].Value);
        builder.CloseElement();

        // The action column depends on the linked user. With no UserId it shows an email field and
        // an invite button. With a UserId but no AcceptedAtUtc it shows a resend button. With both
        // set, only the edit button remains.
        if (speaker.UserId is null)
        {
            builder.OpenElement(31, "span");
            builder.AddAttribute(32, "class", "admin-speakers__invite");
            builder.OpenElement(33, "input");
            builder.AddAttribute(34, "type", "email");
            builder.AddAttribute(35, "class", "admin-speakers__input");
            builder.AddAttribute(36, "data-testid", "speaker-invite-email");
            builder.AddAttribute(37, "placeholder", L["Admin_InviteEmailPlaceholder"].Value);
            // Shows the stored draft for this row, or "". Change events write back into
            // _inviteEmails under the row's id, so drafts survive re-renders.
            builder.AddAttribute(38, "value", InviteEmail(speaker.Id));
            builder.AddAttribute(39, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => SetInviteEmail(speaker.Id, e.Value?.ToString())));
            builder.CloseElement();
            builder.OpenElement(40, "button");
            builder.AddAttribute(41, "type", "button");
            builder.AddAttribute(42, "class", "os-btn os-btn-primary os-btn-sm");
            builder.AddAttribute(43, "data-testid", "speaker-invite-submit");
            builder.AddAttribute(44, "disabled", _busy);
            builder.AddAttribute(45, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => InviteAsync(speaker)));
            builder.AddContent(46, L["Admin_Invite"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (speaker.AcceptedAtUtc is null)
        {
            builder.OpenElement(47, "button");
            builder.AddAttribute(48, "type", "button");
            builder.AddAttribute(49, "class", "os-btn os-btn-outline os-btn-sm");
            builder.AddAttribute(50, "data-testid", "speaker-resend");
            builder.AddAttribute(51, "disabled", _busy);
            builder.AddAttribute(52, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ResendAsync(speaker)));
            builder.AddContent(53, L["Admin_Resend"].Value);
            builder.CloseElement();
            // The copy button appears only once an invite link has been created or resent for this
            // speaker while this component instance has been alive, because _inviteUrls is not
            // loaded from the server.
            if (_inviteUrls.ContainsKey(speaker.Id))
            {
                builder.OpenElement(54, "button");
                builder.AddAttribute(55, "type", "button");
                builder.AddAttribute(56, "class", "os-btn os-btn-outline os-btn-sm");
                builder.AddAttribute(57, "data-testid", "speaker-copy-link");
                builder.AddAttribute(58, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CopyInviteLinkAsync(speaker.Id)));
                builder.AddContent(59, L["Admin_CopyLink"].Value);
                builder.CloseElement();
            }
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // Compares a nullable int with the id, so when _editingId is null no row matches.
        if (_editingId == speaker.Id)
        {
            builder.OpenRegion(60);
            RenderEditRow(builder, speaker);
            builder.CloseRegion();
        }
    }

    /// <summary>
    /// Each field binds to _edit through a setter lambda. Changes stay local until Save calls
    /// SaveEditAsync; Cancel only closes the row.
    /// </summary>
    private void RenderEditRow(RenderTreeBuilder builder, AdminSpeakerDto speaker)
    {
        builder.OpenElement(0, "tr");
        builder.AddAttribute(1, "class", "admin-speakers__edit-row");
        builder.OpenElement(2, "td");
        // Spans all five table columns, so the form takes the full row width.
        builder.AddAttribute(3, "colspan", "5");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "admin-speakers__edit");
        builder.AddAttribute(6, "data-testid", "speaker-edit-form");

        RenderTextField(builder, 7, "Admin_Field_Name", "input", "speaker-edit-name", _edit.DisplayName, v => _edit.DisplayName = v);
        RenderTextField(builder, 8, "Admin_Field_HeadlineEn", "input", null, _edit.HeadlineEn, v => _edit.HeadlineEn = v);
        RenderTextField(builder, 9, "Admin_Field_HeadlineDe", "input", null, _edit.HeadlineDe, v => _edit.HeadlineDe = v);
        RenderTextField(builder, 10, "Admin_Field_BioEn", "textarea", null, _edit.BioEn, v => _edit.BioEn = v);
        RenderTextField(builder, 11, "Admin_Field_BioDe", "textarea", null, _edit.BioDe, v => _edit.BioDe = v);
        RenderTextField(builder, 12, "Admin_Field_Languages", "input", null, _edit.LanguagesCsv, v => _edit.LanguagesCsv = v);
        RenderTextField(builder, 13, "Admin_Field_Specialties", "input", null, _edit.SpecialtiesCsv, v => _edit.SpecialtiesCsv = v);
        // Passes a null test id, so this rate input gets no data-testid, unlike the one in the
        // create form.
        RenderRateField(builder, 14, null, _edit.RateEur, v => _edit.RateEur = v);
        RenderRateModelField(builder, 15, null, _edit.RateModel, v => _edit.RateModel = v);

        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "admin-speakers__field");
        builder.OpenElement(18, "label");
        builder.AddContent(19, L["Admin_Field_Status"].Value);
        builder.CloseElement();
        builder.OpenElement(20, "select");
        builder.AddAttribute(21, "class", "admin-speakers__input");
        builder.AddAttribute(22, "data-testid", "speaker-edit-status");
        // The select shows the current status, and its change event is parsed back to
        // SpeakerStatus by the binder. SetUpdatesAttributeName tells the renderer that this
        // handler updates "value", which keeps the element and the field in sync.
        builder.AddAttribute(23, "value", BindConverter.FormatValue(_edit.Status));
        builder.AddAttribute(24, "onchange", EventCallback.Factory.CreateBinder<SpeakerStatus>(this, v => _edit.Status = v, _edit.Status));
        builder.SetUpdatesAttributeName("value");
        // One option per SpeakerStatus value, in enum order, with labels from StatusLabel.
        foreach (var status in Enum.GetValues<SpeakerStatus>())
        {
            builder.OpenElement(25, "option");
            builder.AddAttribute(26, "value", status);
            builder.AddContent(27, StatusLabel(status));
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(28, "div");
        builder.AddAttribute(29, "class", "admin-speakers__edit-actions");
        builder.OpenElement(30, "button");
        builder.AddAttribute(31, "type", "button");
        builder.AddAttribute(32, "class", "os-btn os-btn-primary os-btn-sm");
        builder.AddAttribute(33, "data-testid", "speaker-edit-save");
        builder.AddAttribute(34, "disabled", _busy);
        // Captures the row's id at render time, so the save targets the row whose form was open.
        builder.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SaveEditAsync(speaker.Id)));
        builder.AddContent(36, L["Admin_Save"].Value);
        builder.CloseElement();
        builder.OpenElement(37, "button");
        builder.AddAttribute(38, "type", "button");
        builder.AddAttribute(39, "class", "os-btn os-btn-outline os-btn-sm");
        builder.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelEdit));
        builder.AddContent(41, L["Admin_Cancel"].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The section shows the last create error, if any, and then a grid of fields bound to _create.
    /// </summary>
    private void RenderCreateSection(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "admin-speakers__create os-card");
        builder.AddAttribute(2, "data-testid", "speaker-create");

        builder.OpenElement(3, "h2");
        builder.AddAttribute(4, "class", "admin-speakers__create-title");
        builder.AddContent(5, L["Admin_CreateHeading"].Value);
        builder.CloseElement();

        if (!string.IsNullOrEmpty(_createError))
        {
            builder.OpenElement(6, "p");
            builder.AddAttribute(7, "class", "admin-speakers__error");
            builder.AddAttribute(8, "data-testid", "speaker-create-error");
            builder.AddContent(9, _createError);
            builder.CloseElement();
        }

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "admin-speakers__form-grid");
        RenderTextField(builder, 12, "Admin_Field_Name", "input", "speaker-create-name", _create.DisplayName, v => _create.DisplayName = v);
        RenderTextField(builder, 13, "Admin_Field_Slug", "input", "speaker-create-slug", _create.Slug, v => _create.Slug = v);
        RenderTextField(builder, 14, "Admin_Field_HeadlineEn", "input", "speaker-create-headline-en", _create.HeadlineEn, v => _create.HeadlineEn = v);
        RenderTextField(builder, 15, "Admin_Field_HeadlineDe", "input", "speaker-create-headline-de", _create.HeadlineDe, v => _create.HeadlineDe = v);
        RenderTextField(builder, 16, "Admin_Field_BioEn", "textarea", "speaker-create-bio-en", _create.BioEn, v => _create.BioEn = v);
        RenderTextField(builder, 17, "Admin_Field_BioDe", "textarea", "speaker-create-bio-de", _create.BioDe, v => _create.BioDe = v);
        RenderTextField(builder, 18, "Admin_Field_Languages", "input", "speaker-create-languages", _create.LanguagesCsv, v => _create.LanguagesCsv = v);
        RenderTextField(builder, 19, "Admin_Field_Specialties", "input", "speaker-create-specialties", _create.SpecialtiesCsv, v => _create.SpecialtiesCsv = v);
        RenderRateField(builder, 20, "speaker-create-rate", _create.RateEur, v => _create.RateEur = v);
        RenderRateModelField(builder, 21, "speaker-create-rate-model", _create.RateModel, v => _create.RateModel = v);
        builder.CloseElement();

        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "class", "admin-speakers__create-actions");
        builder.OpenElement(24, "button");
        builder.AddAttribute(25, "type", "button");
        builder.AddAttribute(26, "class", "os-btn os-btn-primary");
        builder.AddAttribute(27, "data-testid", "speaker-create-submit");
        builder.AddAttribute(28, "disabled", _busy);
        builder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CreateAsync));
        // The button text switches to the in-progress label while any action has _busy set, not
        // only during a create.
        builder.AddContent(30, _busy ? L["Admin_Creating"].Value : L["Admin_Create"].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// element is "input" or "textarea" at every call site. testId is added only when given. The
    /// binder hands the new text to setter, which writes it into the form object that owns the
    /// field.
    /// </summary>
    private void RenderTextField(RenderTreeBuilder builder, int sequence, string labelKey, string element,
        string? testId, string? value, Action<string?> setter)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "admin-speakers__field");
        builder.OpenElement(2, "label");
        builder.AddContent(3, L[labelKey].Value);
        builder.CloseElement();
        builder.OpenElement(4, element);
        builder.AddAttribute(5, "class", "admin-speakers__input");
        if (testId is not null)
        {
            builder.AddAttribute(6, "data-testid", testId);
        }
        builder.AddAttribute(7, "value", BindConverter.FormatValue(value));
        builder.AddAttribute(8, "onchange", EventCallback.Factory.CreateBinder(this, setter, value));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// The rate is in euros as a decimal. The invariant culture is used for both display and
    /// parsing, so the browser's number input always sees a dot decimal separator (for example
    /// "12.5") whatever the current culture.
    /// </summary>
    private void RenderRateField(RenderTreeBuilder builder, int sequence, string? testId, decimal value, Action<decimal> setter)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "admin-speakers__field");
        builder.OpenElement(2, "label");
        builder.AddContent(3, L["Admin_Field_RateEur"].Value);
        builder.CloseElement();
        builder.OpenElement(4, "input");
        builder.AddAttribute(5, "type", "number");
        builder.AddAttribute(6, "class", "admin-speakers__input");
        if (testId is not null)
        {
            builder.AddAttribute(7, "data-testid", testId);
        }
        builder.AddAttribute(8, "value", BindConverter.FormatValue(value, CultureInfo.InvariantCulture));
        builder.AddAttribute(9, "onchange", EventCallback.Factory.CreateBinder(this, setter, value, CultureInfo.InvariantCulture));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Lists every SpeakerRateModel value as an option, labelled by RateModelLabel.
    /// </summary>
    private void RenderRateModelField(RenderTreeBuilder builder, int sequence, string? testId,
        SpeakerRateModel value, Action<SpeakerRateModel> setter)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "admin-speakers__field");
        builder.OpenElement(2, "label");
        builder.AddContent(3, L["Admin_Field_RateModel"].Value);
        builder.CloseElement();
        builder.OpenElement(4, "select");
        builder.AddAttribute(5, "class", "admin-speakers__input");
        if (testId is not null)
        {
            builder.AddAttribute(6, "data-testid", testId);
        }
        builder.AddAttribute(7, "value", BindConverter.FormatValue(value));
        builder.AddAttribute(8, "onchange", EventCallback.Factory.CreateBinder<SpeakerRateModel>(this, setter, value));
        builder.SetUpdatesAttributeName("value");
        foreach (var model in Enum.GetValues<SpeakerRateModel>())
        {
            builder.OpenElement(9, "option");
            builder.AddAttribute(10, "value", model);
            builder.AddContent(11, RateModelLabel(model));
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// The list loads after the first render rather than during initialization. The _loaded flag
    /// makes sure the fetch starts only once.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender || _loaded) return;
        _loaded = true;
        await LoadAsync();
    }

    /// <summary>
    /// Used for both the initial load and every refresh after a change. On failure it logs and
    /// leaves an empty list, so the empty-state message appears. The finally block clears _loading
    /// and schedules a re-render through InvokeAsync.
    /// </summary>
    private async Task LoadAsync()
    {
        _ = AuthState.IsLoggedIn;
        _loading = true;
        try
        {
            _speakers = await ApiClient.GetAdminSpeakersAsync();
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Failed to load admin speaker list");
            _speakers = Array.Empty<AdminSpeakerDto>();
        }
        finally
        {
            _loading = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Name and slug must be non-blank. If not, a validation message is set and no call is made;
    /// the event callback's re-render then shows the message. Null optional text fields are sent as
    /// "", and the CSV fields are split into lists.
    /// </summary>
    private async Task CreateAsync()
    {
        _createError = null;
        if (string.IsNullOrWhiteSpace(_create.DisplayName) ||
            string.IsNullOrWhiteSpace(_create.Slug))
        {
            _createError = L["Admin_Create_Validation"].Value;
            return;
        }
        _ = AuthState.IsLoggedIn;
        _busy = true;
        try
        {
            // Name and slug are trimmed. The rate is sent in cents; for example, 12.5 becomes
            // 1250.
            var dto = new CreateSpeakerDto(
                _create.DisplayName.Trim(), _create.Slug.Trim(),
                _create.HeadlineEn ?? "", _create.HeadlineDe ?? "",
                _create.BioEn ?? "", _create.BioDe ?? "",
                SplitCsv(_create.LanguagesCsv), SplitCsv(_create.SpecialtiesCsv),
                ToCents(_create.RateEur), _create.RateModel);
            var id = await ApiClient.CreateSpeakerAsync(dto);
            // A null id counts as failure: the form keeps what was typed and the generic create
            // error is shown.
            if (id is null)
            {
                _createError = L["Admin_Create_Error"].Value;
                return;
            }
            // The form is reset only after a successful create, and the list is then reloaded so
            // the new speaker appears.
            _create.Reset();
            await LoadAsync();
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Failed to create speaker");
            _createError = L["Admin_Create_Error"].Value;
        }
        finally
        {
            _busy = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Clicking Edit on the row that is already open closes it. Otherwise the shared form is loaded
    /// from that row's DTO, which discards any unsaved edits on another row.
    /// </summary>
    private void ToggleEdit(AdminSpeakerDto s)
    {
        if (_editingId == s.Id)
        {
            _editingId = null;
            return;
        }
        _editingId = s.Id;
        _edit.DisplayName = s.DisplayName;
        _edit.HeadlineEn = s.HeadlineEn;
        _edit.HeadlineDe = s.HeadlineDe;
        _edit.BioEn = s.BioEn;
        _edit.BioDe = s.BioDe;
        // Lists are joined with ", " for editing and split again by SplitCsv on save. For example,
        // ["en","de"] becomes "en, de" and then ["en","de"] again.
        _edit.LanguagesCsv = string.Join(", ", s.Languages);
        _edit.SpecialtiesCsv = string.Join(", ", s.Specialties);
        // Turns cents into euros as a decimal; for example, 1250 becomes 12.50.
        _edit.RateEur = s.IndicativeRateCents / 100m;
        _edit.RateModel = s.RateModel;
        _edit.Status = s.Status;
    }

    private void CancelEdit() => _editingId = null;

    /// <summary>
    /// Builds the update from the shared edit form. Unlike create, it does not check for a blank
    /// name, and a null name is sent trimmed as "".
    /// </summary>
    private async Task SaveEditAsync(int id)
    {
        _ = AuthState.IsLoggedIn;
        _busy = true;
        try
        {
            var dto = new UpdateSpeakerDto(
                (_edit.DisplayName ?? "").Trim(),
                _edit.HeadlineEn ?? "", _edit.HeadlineDe ?? "",
                _edit.BioEn ?? "", _edit.BioDe ?? "",
                SplitCsv(_edit.LanguagesCsv), SplitCsv(_edit.SpecialtiesCsv),
                ToCents(_edit.RateEur), _edit.RateModel, _edit.Status);
            await ApiClient.UpdateSpeakerAsync(id, dto);
            // The form closes only when the update call returns without throwing. On an exception
            // it stays open with the typed values, and only a warning is logged.
            _editingId = null;
            await LoadAsync();
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Failed to update speaker {Id}", id);
        }
        finally
        {
            _busy = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    // ----- Invite flow -----

    private string InviteEmail(int id) => _inviteEmails.TryGetValue(id, out var v) ? v : "";

    /// <summary>
    /// A null value from the change event is stored as "", so InviteEmail never returns null.
    /// </summary>
    private void SetInviteEmail(int id, string? value) => _inviteEmails[id] = value ?? "";

    /// <summary>
    /// A blank trimmed email returns at once with no call and no message. On a non-null result, the
    /// row's draft is removed, the returned link is kept for the copy button, and the list is
    /// reloaded. A null result changes nothing.
    /// </summary>
    private async Task InviteAsync(AdminSpeakerDto s)
    {
        var email = InviteEmail(s.Id).Trim();
        if (string.IsNullOrEmpty(email)) return;
        _ = AuthState.IsLoggedIn;
        _busy = true;
        try
        {
            var result = await ApiClient.InviteSpeakerAsync(s.Id, new InviteSpeakerDto(email));
            if (result is not null)
            {
                _inviteEmails.Remove(s.Id);
                _inviteUrls[s.Id] = result.InviteUrl;
                await LoadAsync();
            }
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Failed to invite speaker {Id}", s.Id);
        }
        finally
        {
            _busy = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Unlike invite, every outcome shows a toast: success stores the new link and confirms, while
    /// a null result or an exception shows the failure text.
    /// </summary>
    private async Task ResendAsync(AdminSpeakerDto s)
    {
        _ = AuthState.IsLoggedIn;
        _busy = true;
        try
        {
            var result = await ApiClient.ResendSpeakerInviteAsync(s.Id);
            if (result is not null)
            {
                _inviteUrls[s.Id] = result.InviteUrl;
                ShowToast(L["Admin_Resend_Success"].Value, "system");
            }
            else
            {
                ShowToast(L["Admin_Resend_Failure"].Value, "error");
            }
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Failed to resend invite for speaker {Id}", s.Id);
            ShowToast(L["Admin_Resend_Failure"].Value, "error");
        }
        finally
        {
            _busy = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Does nothing when no link is stored for the speaker. Otherwise it calls the JS function
    /// "garrelorShare.copy" and shows a success or failure toast from its bool result. A JS
    /// exception is logged and also reported as a failure.
    /// </summary>
    private async Task CopyInviteLinkAsync(int speakerId)
    {
        if (!_inviteUrls.TryGetValue(speakerId, out var url) || string.IsNullOrEmpty(url)) return;
        try
        {
            var ok = await JS.InvokeAsync<bool>("garrelorShare.copy", url);
            ShowToast(ok
                ? L["Admin_CopyLink_Success"].Value
                : L["Admin_CopyLink_Failure"].Value,
                ok ? "system" : "error");
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Failed to copy invite link for speaker {Id}", speakerId);
            ShowToast(L["Admin_CopyLink_Failure"].Value, "error");
        }
    }

    /// <summary>
    /// Each toast id is built from the current UTC tick count, and every toast uses the localized
    /// page title. type is "system" or "error" at every call site.
    /// </summary>
    private void ShowToast(string body, string type) =>
        Toast.Show(new ToastNotification(
            $"speaker-admin-{DateTime.UtcNow.Ticks}",
            L["Admin_Title"].Value,
            body,
            null,
            type));

    /// <summary>
    /// A display-only stage derived from the DTO, separate from SpeakerStatus.
    /// </summary>
    private enum SpeakerLifecycle { Draft, Invited, Accepted, Active }

    /// <summary>
    /// Checks run in order of precedence. Status Active wins even if the invite was never accepted.
    /// Otherwise AcceptedAtUtc is checked before UserId. For example, a speaker with a UserId, no
    /// AcceptedAtUtc and Draft status is shown as Invited.
    /// </summary>
    private static SpeakerLifecycle Lifecycle(AdminSpeakerDto s)
    {
        if (s.Status == SpeakerStatus.Active) return SpeakerLifecycle.Active;
        if (s.AcceptedAtUtc is not null) return SpeakerLifecycle.Accepted;
        if (s.UserId is not null) return SpeakerLifecycle.Invited;
        return SpeakerLifecycle.Draft;
    }

    private string LifecycleLabel(AdminSpeakerDto s) => Lifecycle(s) switch
    {
        SpeakerLifecycle.Active => L["Admin_Lifecycle_Active"].Value,
        SpeakerLifecycle.Accepted => L["Admin_Lifecycle_Accepted"].Value,
        SpeakerLifecycle.Invited => L["Admin_Lifecycle_Invited"].Value,
        _ => L["Admin_Lifecycle_Draft"].Value,
    };

    /// <summary>
    /// Active and Accepted share the ok style; Invited and Draft share the warn style.
    /// </summary>
    private static string LifecycleChipClass(AdminSpeakerDto s) => Lifecycle(s) switch
    {
        SpeakerLifecycle.Active => "admin-speakers__chip--ok",
        SpeakerLifecycle.Accepted => "admin-speakers__chip--ok",
        SpeakerLifecycle.Invited => "admin-speakers__chip--warn",
        _ => "admin-speakers__chip--warn",
    };

    /// <summary>
    /// Splits on commas, trims each entry and drops empty ones; for example, " en, de ,,fr "
    /// becomes ["en","de","fr"]. Null or whitespace input gives an empty array.
    /// </summary>
    private static IReadOnlyList<string> SplitCsv(string? csv) =>
        string.IsNullOrWhiteSpace(csv)
            ? Array.Empty<string>()
            : csv.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

    /// <summary>
    /// Rounds half-cents away from zero. For example, 12.345 becomes 1234.5 and then 1235, and
    /// -0.005 becomes -1.
    /// </summary>
    private static long ToCents(decimal eur) =>
        (long)Math.Round(eur * 100m, MidpointRounding.AwayFromZero);

    /// <summary>
    /// Any status without its own label falls back to the enum name.
    /// </summary>
    private string StatusLabel(SpeakerStatus status) => status switch
    {
        SpeakerStatus.Draft => L["Admin_SpeakerStatus_Draft"].Value,
        SpeakerStatus.Active => L["Admin_SpeakerStatus_Active"].Value,
        SpeakerStatus.Inactive => L["Admin_SpeakerStatus_Inactive"].Value,
        SpeakerStatus.Suspended => L["Admin_SpeakerStatus_Suspended"].Value,
        _ => status.ToString(),
    };

    /// <summary>
    /// Every rate model other than PerChapter and PerWord gets the per-project label.
    /// </summary>
    private string RateModelLabel(SpeakerRateModel model) => model switch
    {
        SpeakerRateModel.PerChapter => L["RateModel_PerChapter"].Value,
        SpeakerRateModel.PerWord => L["RateModel_PerWord"].Value,
        _ => L["RateModel_PerProject"].Value,
    };

    /// <summary>
    /// Holds the create form's values between renders; it is reset only after a successful create.
    /// </summary>
    private sealed class CreateForm
    {
        public string? DisplayName { get; set; }
        public string? Slug { get; set; }
        public string? HeadlineEn { get; set; }
        public string? HeadlineDe { get; set; }
        public string? BioEn { get; set; }
        public string? BioDe { get; set; }
        public string? LanguagesCsv { get; set; }
        public string? SpecialtiesCsv { get; set; }
        public decimal RateEur { get; set; }
        public SpeakerRateModel RateModel { get; set; }

        public void Reset()
        {
            // Clears all text fields at once through chained assignment, so the inputs render
            // empty after a successful create.
            DisplayName = Slug = HeadlineEn = HeadlineDe = BioEn = BioDe = LanguagesCsv = SpecialtiesCsv = null;
            RateEur = 0;
            // Goes back to the enum's default value, which is the zero-valued member.
            RateModel = default;
        }
    }

    /// <summary>
    /// Has no slug field, so the slug cannot be changed from the edit row.
    /// </summary>
    private sealed class EditForm
    {
        public string? DisplayName { get; set; }
        public string? HeadlineEn { get; set; }
        public string? HeadlineDe { get; set; }
        public string? BioEn { get; set; }
        public string? BioDe { get; set; }
        public string? LanguagesCsv { get; set; }
        public string? SpecialtiesCsv { get; set; }
        public decimal RateEur { get; set; }
        public SpeakerRateModel RateModel { get; set; }
        /// <summary>
        /// The Active default is overwritten by ToggleEdit before the form is first shown.
        /// </summary>
        public SpeakerStatus Status { get; set; } = SpeakerStatus.Active;
    }
}
