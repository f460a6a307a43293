/*
 * A Blazor page that shows the signed-in user's account and lets them edit it through the API
 * client. It starts with a spinner. After the first render, LoadAsync reads the user from
 * AuthState, fetches the author record, profile details and catalog lists in parallel, applies any
 * name prefill from the query string and sets _loaded. BuildRenderTree draws everything from
 * private fields, and the handlers change those fields and rely on the re-render that follows an
 * event callback. There are three separate save paths. HandleSave covers names, bio and slug,
 * HandleSaveExtended covers profile details and time zone, and HandleAvatarSelected uploads the
 * photo. Deletion is requested or cancelled through a confirm dialog. A numbered slug-availability
 * check decides whether the first form's save button is enabled.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Components.Profile;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Domain.Age;
using GarreLor.Domain.Profile;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Pages.Profile;

/// <summary>
/// My account page. Lets the user edit names, phone, bio, public slug and profile details,
/// change the avatar and request or cancel account deletion.
/// </summary>
[Route("/profile/account")]
public class MyAccount : ComponentBase
{
    /// <summary>
    /// Optional prefill for first name. Applied once after profile load; the first-name field
    /// then receives focus.
    /// </summary>
    [SupplyParameterFromQuery(Name = "first")]
    public string? FirstNameQuery { get; set; }

    /// <summary>Optional prefill for middle name (same query as <see cref="FirstNameQuery"/>).</summary>
    [SupplyParameterFromQuery(Name = "middle")]
    public string? MiddleNameQuery { get; set; }

    /// <summary>Optional prefill for last name.</summary>
    [SupplyParameterFromQuery(Name = "last")]
    public string? LastNameQuery { get; set; }

    /// <summary>
    /// Optional same-origin path to navigate to once the profile details have been saved.
    /// </summary>
    [SupplyParameterFromQuery(Name = "returnUrl")]
    public string? ReturnUrl { get; set; }

    /// <summary>
    /// The framework assigns these injected services before any lifecycle method runs; the
    /// null-forgiving initialisers only keep the nullable-reference compiler quiet.
    /// </summary>
    [Inject] private IJSRuntime JS { get; set; } = null!;
    [Inject] private IGarreLorApiClient ApiClient { get; set; } = null!;
    [Inject] private IStringLocalizer<ProfileResource> L { get; set; } = null!;
    [Inject] private IAuthState AuthState { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;

    // Photo exports from iOS can be multi-megabyte; allow up to 10 MB per file.
    private const long MaxAvatarBytes = 10 * 1024 * 1024;
    /// <summary>
    /// EffectiveAvatarUrl falls back to this path whenever _avatarUrl is empty or whitespace, so
    /// the img element never gets a blank src.
    /// </summary>
    private const string FallbackAvatarUrl = "/_content/GarreLor.App.Shared/img/authors/placeholder-01.webp";

    /// <summary>
    /// This constant is added as a valueless attribute to the elements built here. The same literal
    /// is also written inline in CheckIconMarkup and in the spinner, avatar-overlay and
    /// warning-icon markup strings, so changing it here means editing those strings too.
    /// </summary>
    private const string ScopeAttribute = "b-pnaxut3g5d";
    /// <summary>
    /// Raw markup inserted through AddMarkupContent in front of each success toast's text; it is
    /// emitted as-is, not escaped.
    /// </summary>
    private const string CheckIconMarkup =
        "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" width=\"20\" height=\"20\" aria-hidden=\"true\" b-pnaxut3g5d><path d=\"M9 16.17L4.83 12l-1.42 1.41L9 19 21 7l-1.41-1.41z\" fill=\"currentColor\" b-pnaxut3g5d></path></svg> ";

    /// <summary>
    /// Form fields bound to inputs. They start empty and LoadAsync overwrites them. Missing values
    /// are kept as empty strings, not null, so the bindings always have text and NullIfBlank can
    /// turn them back into null when saving.
    /// </summary>
    private string _firstName = string.Empty;
    private string _middleName = string.Empty;
    private string _lastName = string.Empty;
    private string _email = string.Empty;
    private string _avatarUrl = string.Empty;
    private string _phone = string.Empty;
    private string _bio = string.Empty;
    /// <summary>
    /// Must be one of the two strings "KeepPublic" or "UnpublishAndAnonymise". The radio buttons,
    /// LoadAsync and HandleDeleteAccount all use these exact literals, so a new option has to be
    /// added in all three places.
    /// </summary>
    private string _contentChoice = "KeepPublic";
    private string _slug = string.Empty;
    private string _addressLine1 = string.Empty;
    private string _addressLine2 = string.Empty;
    private string _postalCode = string.Empty;
    private string _city = string.Empty;
    private string _country = string.Empty;
    private string _timeZoneId = string.Empty;
    /// <summary>
    /// Options for the time-zone select, filled in LoadAsync only when profile status was returned;
    /// otherwise the select only offers its empty "auto" option.
    /// </summary>
    private IReadOnlyList<TimeZoneOptionDto> _timeZones = Array.Empty<TimeZoneOptionDto>();
    /// <summary>
    /// Ids of the user's favourite categories. HandleSaveExtended sends this list and replaces it
    /// with whatever list the server returns.
    /// </summary>
    private List<int> _favoriteCategoryIds = new();
    /// <summary>
    /// These three lists are the catalogs each multi-select shows. The matching id lists below hold
    /// the user's picks and are sent by HandleSaveExtended.
    /// </summary>
    private List<CatalogItemDto> _musicGenres = new();
    private List<CatalogItemDto> _hobbies = new();
    private List<CatalogItemDto> _professionGroups = new();
    private List<int> _musicGenreIds = new();
    private List<int> _hobbyIds = new();
    private List<int> _professionGroupIds = new();
    /// <summary>
    /// Per-field errors for the details form, keyed by the strings BuildRenderTree looks up:
    /// "birthDate", "gender", "addressLine1", "postalCode", "city" and "country". The ordinal
    /// comparer makes those keys case-sensitive, so a key written with different casing will never
    /// be displayed.
    /// </summary>
    private readonly Dictionary<string, string> _detailErrors = new(StringComparer.Ordinal);

    /// <summary>
    /// _user comes from AuthState and decides between the sign-in prompt and the full page. _author
    /// is the author record fetched for that user and may be null even when _user is set.
    /// </summary>
    private UserProfileDto? _user;
    private AuthorDto? _author;
    /// <summary>
    /// False until LoadAsync finishes, including the early return for a missing user; while false
    /// only the spinner is rendered.
    /// </summary>
    private bool _loaded;
    private string? _nameError;
    private bool _avatarUploading;
    private string? _avatarError;
    /// <summary>
    /// Stays 0 when no author record was found; HandleSave, CheckSlugAsync and the deletion
    /// handlers treat a value of 0 or less as "no author".
    /// </summary>
    private int _authorId;
    private bool _saveSuccess;
    private bool _showDeleteDialog;
    private bool _deletionCancelledSuccess;

    /// <summary>
    /// The profile-status avatar wins over the user's own avatar when LoadAsync picks _avatarUrl;
    /// an upload then replaces it.
    /// </summary>
    private string EffectiveAvatarUrl =>
        string.IsNullOrWhiteSpace(_avatarUrl) ? FallbackAvatarUrl : _avatarUrl;
    /// <summary>
    /// State of the slug check. null means not checked or unknown, true means the server accepted
    /// the slug, false means it was refused. _slugMessage holds the server's validation text or the
    /// error from a failed slug save.
    /// </summary>
    private bool? _slugAvailable;
    private string? _slugMessage;
    private bool _slugChecking;
    /// <summary>
    /// Counter for slug checks. Each CheckSlugAsync call takes the next number, and only the call
    /// holding the latest number may write results or clear _slugChecking.
    /// </summary>
    private int _slugCheckSeq;
    private bool _slugSavedSuccess;
    /// <summary>
    /// The first form can be saved only when no check is running and the slug either equals the
    /// saved one or was confirmed available. Example: saved slug "ana", user types "ana-b" and the
    /// button turns off. The blur check then sets _slugAvailable to true and the button turns back
    /// on. Typing "ana" again enables it without a check.
    /// </summary>
    private bool CanSave => !_slugChecking && (string.Equals(_slug, _author?.Slug, StringComparison.Ordinal) || _slugAvailable == true);

    /// <summary>
    /// Profile-detail fields. Null means no value chosen, and the empty select option or empty date
    /// input maps to null.
    /// </summary>
    private DateOnly? _birthDate;
    private Gender? _gender;
    private MaritalStatus? _maritalStatus;
    /// <summary>
    /// Set while HandleSaveExtended runs, including its toast delay. It disables the details save
    /// button and makes repeated submits return at once.
    /// </summary>
    private bool _extendedSaving;
    private bool _extendedSaved;
    private string? _extendedError;

    /// <summary>
    /// Captured during render from the first-name input. OnAfterRenderAsync uses it to focus that
    /// field after a query-string prefill.
    /// </summary>
    private ElementReference _firstNameInput;
    private bool _focusNameAfterRender;

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Each node here carries a fixed sequence number that the renderer uses to match nodes
        // between renders. A new node needs a new number that is not in use, and existing numbers
        // must not move between branches. The page title is the first node.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, L["MyAccount_PageTitle"].Value)));
        builder.CloseComponent();

        // The outer page wrapper and the content div opened below stay open through all three
        // states and are closed after the loading, sign-in and full-page branches.
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "my-account-page");
        builder.AddAttribute(6, "data-testid", "my-account-page");
        builder.AddAttribute(7, ScopeAttribute);

        builder.OpenComponent<PageHero>(8);
        builder.AddComponentParameter(9, "Title", L["MyAccount_Title"].Value);
        // The breadcrumb is passed as a RenderFragment, so its nodes are built inside a separate
        // builder with their own sequence numbers.
        builder.AddAttribute(10, "Breadcrumb", (RenderFragment)(crumb =>
        {
            crumb.OpenElement(11, "a");
            crumb.AddAttribute(12, "class", "page-hero__back");
            crumb.AddAttribute(13, "href", "/profile");
            crumb.AddAttribute(14, "data-testid", "my-account-back");
            crumb.AddAttribute(15, ScopeAttribute);
            crumb.AddMarkupContent(16, "← ");
            crumb.AddContent(17, L["MyAccount_BackToProfile"].Value);
            crumb.CloseElement();
        }));
        builder.CloseComponent();

        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "os-page__content");
        builder.AddAttribute(21, ScopeAttribute);

        // The three success toasts use independent flags, so more than one can be shown at once. A
        // slug save, for example, shows both the general saved toast and the slug toast. Each flag
        // is cleared by the handler that set it after its delay.
        if (_saveSuccess)
        {
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "my-account-page__success-toast");
            builder.AddAttribute(24, "role", "status");
            builder.AddAttribute(25, "data-testid", "account-save-success");
            builder.AddAttribute(26, ScopeAttribute);
            builder.AddMarkupContent(27, CheckIconMarkup);
            builder.AddContent(28, L["MyAccount_Saved"].Value);
            builder.CloseElement();
        }

        if (_deletionCancelledSuccess)
        {
            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "my-account-page__success-toast");
            builder.AddAttribute(31, "role", "status");
            builder.AddAttribute(32, ScopeAttribute);
            builder.AddMarkupContent(33, CheckIconMarkup);
            builder.AddContent(34, L["MyAccount_DeletionCancelled"].Value);
            builder.CloseElement();
        }

        if (_slugSavedSuccess)
        {
            builder.OpenElement(35, "div");
            builder.AddAttribute(36, "class", "my-account-page__success-toast");
            builder.AddAttribute(37, "role", "status");
            builder.AddAttribute(38, ScopeAttribute);
            builder.AddMarkupContent(39, CheckIconMarkup);
            builder.AddContent(40, L["MyAccount_SlugSaved"].Value);
            builder.CloseElement();
        }

        // One of three states is shown. The spinner appears until LoadAsync finishes, the sign-in
        // prompt appears when no user was found, and otherwise the full page with the avatar,
        // account form, details form and danger zone.
        if (!_loaded)
        {
            builder.AddMarkupContent(41, "<div class=\"my-account-page__loading\" role=\"status\" aria-label=\"Loading\" b-pnaxut3g5d><div class=\"os-spinner\" b-pnaxut3g5d></div></div>");
        }
        else if (_user == null)
        {
            builder.OpenElement(42, "div");
            builder.AddAttribute(43, "class", "my-account-page__unauthenticated");
            builder.AddAttribute(44, "data-testid", "my-account-signin-prompt");
            builder.AddAttribute(45, ScopeAttribute);
            builder.OpenComponent<LoginPrompt>(46);
            builder.AddComponentParameter(47, "Message", L["MyAccount_SignInMessage"].Value);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else
        {
            // Avatar
            builder.OpenElement(48, "section");
            builder.AddAttribute(49, "class", "my-account-page__avatar-section os-page__section");
            builder.AddAttribute(50, ScopeAttribute);
            builder.OpenElement(51, "div");
            builder.AddAttribute(52, "class", "my-account-page__avatar-wrap");
            builder.AddAttribute(53, ScopeAttribute);
            // The img always uses EffectiveAvatarUrl, so a successful upload shows right away once
            // HandleAvatarSelected stores the new URL and the page re-renders.
            builder.OpenElement(54, "img");
            builder.AddAttribute(55, "src", EffectiveAvatarUrl);
            // The localized alt text is a format string with the user's display name as its single
            // argument.
            builder.AddAttribute(56, "alt", string.Format(L["MyAccount_AvatarAlt"].Value, _user.Name));
            builder.AddAttribute(57, "class", "my-account-page__avatar");
            builder.AddAttribute(58, "width", "96");
            builder.AddAttribute(59, "height", "96");
            builder.AddAttribute(60, ScopeAttribute);
            builder.CloseElement();
            builder.AddMarkupContent(62, "<div class=\"my-account-page__avatar-overlay\" aria-hidden=\"true\" b-pnaxut3g5d><svg xmlns=\"http://www.w3.org/2000/svg\" width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" aria-hidden=\"true\" b-pnaxut3g5d><path d=\"M23 19a2 2 0 0 1-2 2H3a2 2 0 0 1-2-2V8a2 2 0 0 1 2-2h4l2-3h6l2 3h4a2 2 0 0 1 2 2z\" b-pnaxut3g5d></path><circle cx=\"12\" cy=\"13\" r=\"4\" b-pnaxut3g5d></circle></svg></div>");
            builder.CloseElement();

            // The label wraps a hidden InputFile, so clicking the label opens the file picker.
            // While uploading, the label gets the disabled class and its text switches to the
            // uploading message.
            builder.OpenElement(64, "label");
            builder.AddAttribute(65, "class", "my-account-page__change-pic os-btn os-btn-ghost " + (_avatarUploading ? "os-btn-disabled" : null));
            builder.AddAttribute(66, ScopeAttribute);
            builder.AddContent(67, _avatarUploading ? L["MyAccount_AvatarUploading"].Value : L["MyAccount_ChangePicture"].Value);
            builder.OpenComponent<InputFile>(69);
            // The picker accepts PNG, JPEG, WebP and HEIC/HEIF. It is also disabled during an
            // upload, on top of the _avatarUploading check inside HandleAvatarSelected.
            builder.AddComponentParameter(70, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, HandleAvatarSelected));
            builder.AddComponentParameter(71, "accept", "image/png,image/jpeg,image/webp,image/heic,image/heif");
            builder.AddComponentParameter(72, "disabled", _avatarUploading);
            builder.AddComponentParameter(73, "hidden", true);
            builder.CloseComponent();
            builder.CloseElement();

            // Shows the size error or the upload error set by HandleAvatarSelected. The error is
            // cleared at the start of the next file selection.
            if (_avatarError != null)
            {
                builder.OpenElement(74, "span");
                builder.AddAttribute(75, "class", "my-account-page__field-error");
                builder.AddAttribute(76, ScopeAttribute);
                builder.AddContent(77, _avatarError);
                builder.CloseElement();
            }
            builder.CloseElement();

            // Names, contact, bio and slug
            builder.OpenElement(78, "section");
            builder.AddAttribute(79, "class", "os-page__section");
            builder.AddAttribute(80, ScopeAttribute);
            // Submitting this form runs HandleSave. The browser's default submit is prevented, so
            // the page does not reload, and the browser still enforces the required attributes on
            // the name inputs before the handler is reached.
            builder.OpenElement(81, "form");
            builder.AddAttribute(82, "class", "my-account-page__form");
            builder.AddAttribute(83, "onsubmit", EventCallback.Factory.Create<EventArgs>(this, HandleSave));
            builder.AddEventPreventDefaultAttribute(84, "onsubmit", true);
            builder.AddAttribute(85, ScopeAttribute);

            builder.OpenElement(86, "div");
            builder.AddAttribute(87, "class", "my-account-page__field");
            builder.AddAttribute(88, ScopeAttribute);
            builder.OpenElement(89, "label");
            builder.AddAttribute(90, "class", "os-label");
            builder.AddAttribute(91, "for", "account-first-name-v2");
            builder.AddAttribute(92, ScopeAttribute);
            builder.AddContent(93, L["MyAccount_FirstNameLabel"].Value);
            builder.CloseElement();
            // First and last name carry the required attribute and a 100-character limit.
            // HandleSave repeats the emptiness check after trimming, because the browser accepts
            // whitespace-only input.
            builder.OpenElement(95, "input");
            builder.AddAttribute(96, "id", "account-first-name-v2");
            builder.AddAttribute(97, "class", "os-input");
            builder.AddAttribute(98, "type", "text");
            builder.AddAttribute(99, "autocomplete", "given-name");
            builder.AddAttribute(100, "maxlength", "100");
            builder.AddAttribute(101, "required");
            builder.AddAttribute(102, "aria-required", "true");
            // The value is written with BindConverter and read back by a binder on "onchange", so
            // _firstName only updates when the field commits, on blur or enter, not on each
            // keystroke. The same pattern is used for the other text inputs.
            builder.AddAttribute(103, "value", BindConverter.FormatValue(_firstName));
            builder.AddAttribute(104, "onchange", EventCallback.Factory.CreateBinder(this, value => _firstName = value, _firstName));
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(105, ScopeAttribute);
            // The captured reference is reassigned on each render, so it points at the input in
            // the latest render.
            builder.AddElementReferenceCapture(106, reference => _firstNameInput = reference);
            builder.CloseElement();
            // _nameError appears under the first-name field for every HandleSave failure except
            // slug errors. That includes missing names, a failed name update and a failed bio
            // update.
            if (_nameError != null)
            {
                builder.OpenElement(107, "span");
                builder.AddAttribute(108, "class", "my-account-page__field-error");
                builder.AddAttribute(109, ScopeAttribute);
                builder.AddContent(110, _nameError);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(112, "div");
            builder.AddAttribute(113, "class", "my-account-page__field");
            builder.AddAttribute(114, ScopeAttribute);
            builder.OpenElement(115, "label");
            builder.AddAttribute(116, "class", "os-label");
            builder.AddAttribute(117, "for", "account-middle-name-v2");
            builder.AddAttribute(118, ScopeAttribute);
            builder.AddContent(119, L["MyAccount_MiddleNameLabel"].Value);
            builder.CloseElement();
            builder.OpenElement(121, "input");
            builder.AddAttribute(122, "id", "account-middle-name-v2");
            builder.AddAttribute(123, "class", "os-input");
            builder.AddAttribute(124, "type", "text");
            builder.AddAttribute(125, "autocomplete", "additional-name");
            builder.AddAttribute(126, "maxlength", "100");
            builder.AddAttribute(127, "value", BindConverter.FormatValue(_middleName));
            builder.AddAttribute(128, "onchange", EventCallback.Factory.CreateBinder(this, value => _middleName = value, _middleName));
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(129, ScopeAttribute);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(131, "div");
            builder.AddAttribute(132, "class", "my-account-page__field");
            builder.AddAttribute(133, ScopeAttribute);
            builder.OpenElement(134, "label");
            builder.AddAttribute(135, "class", "os-label");
            builder.AddAttribute(136, "for", "account-last-name-v2");
            builder.AddAttribute(137, ScopeAttribute);
            builder.AddContent(138, L["MyAccount_LastNameLabel"].Value);
            builder.CloseElement();
            builder.OpenElement(140, "input");
            builder.AddAttribute(141, "id", "account-last-name-v2");
            builder.AddAttribute(142, "class", "os-input");
            builder.AddAttribute(143, "type", "text");
            builder.AddAttribute(144, "autocomplete", "family-name");
            builder.AddAttribute(145, "maxlength", "100");
            builder.AddAttribute(146, "required");
            builder.AddAttribute(147, "aria-required", "true");
            builder.AddAttribute(148, "value", BindConverter.FormatValue(_lastName));
            builder.AddAttribute(149, "onchange", EventCallback.Factory.CreateBinder(this, value => _lastName = value, _lastName));
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(150, ScopeAttribute);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(152, "div");
            builder.AddAttribute(153, "class", "my-account-page__field");
            builder.AddAttribute(154, ScopeAttribute);
            builder.OpenElement(155, "label");
            builder.AddAttribute(156, "class", "os-label");
            builder.AddAttribute(157, "for", "account-email-v2");
            builder.AddAttribute(158, ScopeAttribute);
            builder.AddContent(159, L["MyAccount_EmailLabel"].Value);
            builder.CloseElement();
            // The email input is read-only and has no binder. Its value is set once in LoadAsync
            // from the user or, failing that, from profile status.
            builder.OpenElement(161, "input");
            builder.AddAttribute(162, "id", "account-email-v2");
            builder.AddAttribute(163, "class", "os-input");
            builder.AddAttribute(164, "type", "email");
            builder.AddAttribute(165, "value", _email);
            builder.AddAttribute(166, "readonly");
            builder.AddAttribute(167, "aria-readonly", "true");
            builder.AddAttribute(168, "aria-describedby", "email-hint-v2");
            builder.AddAttribute(169, ScopeAttribute);
            builder.CloseElement();
            builder.OpenElement(171, "span");
            builder.AddAttribute(172, "id", "email-hint-v2");
            builder.AddAttribute(173, "class", "my-account-page__field-hint");
            builder.AddAttribute(174, ScopeAttribute);
            builder.AddContent(175, L["MyAccount_EmailHint"].Value);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(177, "div");
            builder.AddAttribute(178, "class", "my-account-page__field");
            builder.AddAttribute(179, ScopeAttribute);
            builder.OpenElement(180, "label");
            builder.AddAttribute(181, "class", "os-label");
            builder.AddAttribute(182, "for", "account-phone-v2");
            builder.AddAttribute(183, ScopeAttribute);
            builder.AddContent(184, L["MyAccount_PhoneLabel"].Value);
            builder.CloseElement();
            // The phone field is filled from the signed-in user in LoadAsync and bound on change
            // like the name fields.
            builder.OpenElement(186, "input");
            builder.AddAttribute(187, "id", "account-phone-v2");
            builder.AddAttribute(188, "class", "os-input");
            builder.AddAttribute(189, "type", "tel");
            builder.AddAttribute(190, "placeholder", L["MyAccount_PhonePlaceholder"].Value);
            builder.AddAttribute(191, "value", BindConverter.FormatValue(_phone));
            builder.AddAttribute(192, "onchange", EventCallback.Factory.CreateBinder(this, value => _phone = value, _phone));
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(193, ScopeAttribute);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(195, "div");
            builder.AddAttribute(196, "class", "my-account-page__field");
            builder.AddAttribute(197, ScopeAttribute);
            builder.OpenElement(198, "label");
            builder.AddAttribute(199, "class", "os-label");
            builder.AddAttribute(200, "for", "account-bio-v2");
            builder.AddAttribute(201, ScopeAttribute);
            builder.AddContent(202, L["MyAccount_BioLabel"].Value);
            builder.CloseElement();
            builder.OpenElement(204, "textarea");
            builder.AddAttribute(205, "id", "account-bio-v2");
            builder.AddAttribute(206, "class", "os-input my-account-page__bio-input");
            builder.AddAttribute(207, "placeholder", L["MyAccount_BioPlaceholder"].Value);
            builder.AddAttribute(208, "rows", "4");
            builder.AddAttribute(209, "maxlength", "2000");
            builder.AddAttribute(210, "value", BindConverter.FormatValue(_bio));
            builder.AddAttribute(211, "onchange", EventCallback.Factory.CreateBinder(this, value => _bio = value, _bio));
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(212, ScopeAttribute);
            builder.CloseElement();
            builder.OpenElement(214, "span");
            builder.AddAttribute(215, "class", "my-account-page__field-hint");
            builder.AddAttribute(216, ScopeAttribute);
            // The counter reads _bio.Length. Since the bio is bound on change, the number
            // refreshes when the textarea loses focus, not while typing. Example: pasting 150
            // characters and tabbing away shows "150 / 2000".
            builder.AddContent(217, _bio.Length);
            builder.AddContent(218, " / 2000");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(220, "div");
            builder.AddAttribute(221, "class", "my-account-page__field");
            builder.AddAttribute(222, ScopeAttribute);
            builder.OpenElement(223, "label");
            builder.AddAttribute(224, "class", "os-label");
            builder.AddAttribute(225, "for", "account-slug-v2");
            builder.AddAttribute(226, ScopeAttribute);
            builder.AddContent(227, L["MyAccount_SlugLabel"].Value);
            builder.CloseElement();
            builder.OpenElement(229, "div");
            builder.AddAttribute(230, "class", "my-account-page__slug-row");
            builder.AddAttribute(231, ScopeAttribute);
            builder.OpenElement(232, "span");
            builder.AddAttribute(233, "class", "my-account-page__slug-prefix");
            builder.AddAttribute(234, ScopeAttribute);
            builder.AddContent(235, L["MyAccount_SlugPrefix"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(236, " ");
            // The slug input is handled by hand rather than with a binder. "oninput" normalises
            // each keystroke through OnSlugInput, and "onblur" starts the availability check.
            // Because value is re-rendered from _slug, the field shows the trimmed, lower-cased
            // text.
            builder.OpenElement(237, "input");
            builder.AddAttribute(238, "id", "account-slug-v2");
            builder.AddAttribute(239, "class", "os-input my-account-page__slug-input");
            builder.AddAttribute(240, "type", "text");
            builder.AddAttribute(241, "value", _slug);
            builder.AddAttribute(242, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnSlugInput));
            builder.AddAttribute(243, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this, OnSlugBlur));
            builder.AddAttribute(244, "maxlength", "80");
            builder.AddAttribute(245, "autocomplete", "off");
            builder.AddAttribute(246, "spellcheck", "false");
            builder.AddAttribute(247, ScopeAttribute);
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(249, "span");
            builder.AddAttribute(250, "class", "my-account-page__field-hint");
            builder.AddAttribute(251, ScopeAttribute);
            builder.AddContent(252, L["MyAccount_SlugHint"].Value);
            builder.CloseElement();
            // Only one slug message shows at a time. A server or validation message comes first,
            // then the "checking" hint, then the "available" hint. The "available" hint is skipped
            // when the slug is unchanged, since CheckSlugAsync does not call the server in that
            // case.
            if (!string.IsNullOrEmpty(_slugMessage))
            {
                builder.OpenElement(253, "span");
                builder.AddAttribute(254, "class", "my-account-page__field-error");
                builder.AddAttribute(255, ScopeAttribute);
                builder.AddContent(256, _slugMessage);
                builder.CloseElement();
            }
            else if (_slugChecking)
            {
                builder.OpenElement(257, "span");
                builder.AddAttribute(258, "class", "my-account-page__field-hint");
                builder.AddAttribute(259, ScopeAttribute);
                builder.AddContent(260, L["MyAccount_SlugChecking"].Value);
                builder.CloseElement();
            }
            else if (_slugAvailable == true)
            {
                if (!string.Equals(_slug, _author?.Slug, StringComparison.Ordinal))
                {
                    builder.OpenElement(261, "span");
                    builder.AddAttribute(262, "class", "my-account-page__field-ok");
                    builder.AddAttribute(263, ScopeAttribute);
                    builder.AddContent(264, L["MyAccount_SlugAvailable"].Value);
                    builder.CloseElement();
                }
            }
            builder.CloseElement();

            builder.OpenElement(266, "button");
            builder.AddAttribute(267, "type", "submit");
            builder.AddAttribute(268, "class", "os-btn os-btn-dark os-btn-block os-btn-lg my-account-page__save-btn");
            builder.AddAttribute(269, "data-testid", "account-save-name-btn");
            // Disabled follows CanSave, so a changed slug blocks saving names and bio until its
            // availability is confirmed.
            builder.AddAttribute(270, "disabled", !CanSave);
            builder.AddAttribute(271, ScopeAttribute);
            builder.AddContent(272, L["MyAccount_Save"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Profile details
            builder.OpenElement(273, "section");
            builder.AddAttribute(274, "class", "my-account-page__details os-page__section");
            builder.AddAttribute(275, ScopeAttribute);
            builder.OpenElement(276, "h2");
            builder.AddAttribute(277, "class", "my-account-page__section-title");
            builder.AddAttribute(278, ScopeAttribute);
            builder.AddContent(279, L["MyAccount_DetailsTitle"].Value);
            builder.CloseElement();
            builder.OpenElement(281, "p");
            builder.AddAttribute(282, "class", "my-account-page__section-note");
            builder.AddAttribute(283, ScopeAttribute);
            builder.AddContent(284, L["MyAccount_DetailsNote"].Value);
            builder.CloseElement();
            // The details form's own toast, shown for 1.5 s by HandleSaveExtended. Unlike the top
            // toasts it has no icon.
            if (_extendedSaved)
            {
                builder.OpenElement(285, "div");
                builder.AddAttribute(286, "class", "my-account-page__success-toast");
                builder.AddAttribute(287, "role", "status");
                builder.AddAttribute(288, ScopeAttribute);
                builder.AddContent(289, L["MyAccount_Saved"].Value);
                builder.CloseElement();
            }
            // Set when the extended-profile update returns null. It is cleared at the start of the
            // next details save.
            if (_extendedError != null)
            {
                builder.OpenElement(290, "div");
                builder.AddAttribute(291, "class", "my-account-page__field-error");
                builder.AddAttribute(292, "role", "alert");
                builder.AddAttribute(293, ScopeAttribute);
                builder.AddContent(294, _extendedError);
                builder.CloseElement();
            }

            builder.OpenElement(295, "form");
            builder.AddAttribute(296, "class", "my-account-page__form");
            builder.AddAttribute(297, "onsubmit", EventCallback.Factory.Create<EventArgs>(this, HandleSaveExtended));
            builder.AddEventPreventDefaultAttribute(298, "onsubmit", true);
            // The browser's own validation is turned off for this form, so the future-birth-date
            // check in HandleSaveExtended is the only client-side validation of these fields.
            builder.AddAttribute(299, "novalidate");
            builder.AddAttribute(300, ScopeAttribute);

            builder.OpenElement(301, "div");
            builder.AddAttribute(302, "class", "my-account-page__field");
            builder.AddAttribute(303, ScopeAttribute);
            builder.OpenElement(304, "label");
            builder.AddAttribute(305, "class", "os-label");
            builder.AddAttribute(306, "for", "details-birthdate-v2");
            builder.AddAttribute(307, ScopeAttribute);
            builder.AddContent(308, L["MyAccount_BirthDateLabel"].Value);
            builder.CloseElement();
            builder.OpenElement(310, "input");
            builder.AddAttribute(311, "id", "details-birthdate-v2");
            builder.AddAttribute(312, "class", "os-input");
            builder.AddAttribute(313, "type", "date");
            builder.AddAttribute(314, "data-testid", "account-birthdate");
            builder.AddAttribute(315, "autocomplete", "bday");
            // A date input reports values as "yyyy-MM-dd", so both formatting and parsing use that
            // pattern with the invariant culture. An empty input parses to a null _birthDate.
            builder.AddAttribute(316, "value", BindConverter.FormatValue(_birthDate, "yyyy-MM-dd", CultureInfo.InvariantCulture));
            builder.AddAttribute(317, "onchange", EventCallback.Factory.CreateBinder(this, value => _birthDate = value, _birthDate, "yyyy-MM-dd", CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(318, ScopeAttribute);
            builder.CloseElement();
            // Each field error is looked up by its key in _detailErrors. The key must match the
            // one HandleSaveExtended writes, or the message is never shown.
            if (_detailErrors.TryGetValue("birthDate", out var birthDateError))
            {
                builder.OpenElement(319, "span");
                builder.AddAttribute(320, "class", "my-account-page__field-error");
                builder.AddAttribute(321, ScopeAttribute);
                builder.AddContent(322, birthDateError);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(324, "div");
            builder.AddAttribute(325, "class", "my-account-page__field");
            builder.AddAttribute(326, ScopeAttribute);
            builder.OpenElement(327, "label");
            builder.AddAttribute(328, "class", "os-label");
            builder.AddAttribute(329, "for", "details-gender-v2");
            builder.AddAttribute(330, ScopeAttribute);
            builder.AddContent(331, L["MyAccount_GenderLabel"].Value);
            builder.CloseElement();
            builder.OpenElement(333, "select");
            builder.AddAttribute(334, "id", "details-gender-v2");
            builder.AddAttribute(335, "class", "os-input");
            // The nullable binder maps the empty first option to null, so the user can clear a
            // previously chosen gender. The enum options below are the only other values.
            builder.AddAttribute(336, "value", BindConverter.FormatValue<Gender?>(_gender));
            builder.AddAttribute(337, "onchange", EventCallback.Factory.CreateBinder<Gender?>(this, value => _gender = value, _gender));
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(338, ScopeAttribute);
            builder.OpenElement(339, "option");
            builder.AddAttribute(340, "value");
            builder.AddAttribute(341, ScopeAttribute);
            builder.AddContent(342, L["MyAccount_GenderChoose"].Value);
            builder.CloseElement();
            builder.OpenElement(344, "option");
            builder.AddAttribute(345, "value", Gender.Female);
            builder.AddAttribute(346, ScopeAttribute);
            builder.AddContent(347, L["MyAccount_Gender_Female"].Value);
            builder.CloseElement();
            builder.OpenElement(349, "option");
            builder.AddAttribute(350, "value", Gender.Male);
            builder.AddAttribute(351, ScopeAttribute);
            builder.AddContent(352, L["MyAccount_Gender_Male"].Value);
            builder.CloseElement();
            builder.OpenElement(354, "option");
            builder.AddAttribute(355, "value", Gender.NonBinary);
            builder.AddAttribute(356, ScopeAttribute);
            builder.AddContent(357, L["MyAccount_Gender_NonBinary"].Value);
            builder.CloseElement();
            builder.OpenElement(359, "option");
            builder.AddAttribute(360, "value", Gender.PreferNotToSay);
            builder.AddAttribute(361, ScopeAttribute);
            builder.AddContent(362, L["MyAccount_Gender_PreferNotToSay"].Value);
            builder.CloseElement();
            builder.CloseElement();
            if (_detailErrors.TryGetValue("gender", out var genderError))
            {
                builder.OpenElement(363, "span");
                builder.AddAttribute(364, "class", "my-account-page__field-error");
                builder.AddAttribute(365, ScopeAttribute);
                builder.AddContent(366, genderError);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(368, "div");
            builder.AddAttribute(369, "class", "my-account-page__field");
            builder.AddAttribute(370, ScopeAttribute);
            builder.OpenElement(371, "label");
            builder.AddAttribute(372, "class", "os-label");
            builder.AddAttribute(373, "for", "details-addr1-v2");
            builder.AddAttribute(374, ScopeAttribute);
            builder.AddContent(375, L["MyAccount_AddressLine1Label"].Value);
            builder.CloseElement();
            builder.OpenElement(377, "input");
            builder.AddAttribute(378, "id", "details-addr1-v2");
            builder.AddAttribute(379, "class", "os-input");
            builder.AddAttribute(380, "type", "text");
            builder.AddAttribute(381, "autocomplete", "address-line1");
            builder.AddAttribute(382, "maxlength", "200");
            builder.AddAttribute(383, "value", BindConverter.FormatValue(_addressLine1));
            builder.AddAttribute(384, "onchange", EventCallback.Factory.CreateBinder(this, value => _addressLine1 = value, _addressLine1));
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(385, ScopeAttribute);
            builder.CloseElement();
            if (_detailErrors.TryGetValue("addressLine1", out var addressLine1Error))
            {
                builder.OpenElement(386, "span");
                builder.AddAttribute(387, "class", "my-account-page__field-error");
                builder.AddAttribute(388, ScopeAttribute);
                builder.AddContent(389, addressLine1Error);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(391, "div");
            builder.AddAttribute(392, "class", "my-account-page__field");
            builder.AddAttribute(393, ScopeAttribute);
            builder.OpenElement(394, "label");
            builder.AddAttribute(395, "class", "os-label");
            builder.AddAttribute(396, "for", "details-addr2-v2");
            builder.AddAttribute(397, ScopeAttribute);
            builder.AddContent(398, L["MyAccount_AddressLine2Label"].Value);
            builder.CloseElement();
            builder.OpenElement(400, "input");
            builder.AddAttribute(401, "id", "details-addr2-v2");
            builder.AddAttribute(402, "class", "os-input");
            builder.AddAttribute(403, "type", "text");
            builder.AddAttribute(404, "autocomplete", "address-line2");
            builder.AddAttribute(405, "maxlength", "200");
            builder.AddAttribute(406, "value", BindConverter.FormatValue(_addressLine2));
            builder.AddAttribute(407, "onchange", EventCallback.Factory.CreateBinder(this, value => _addressLine2 = value, _addressLine2));
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(408, ScopeAttribute);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(410, "div");
            builder.AddAttribute(411, "class", "my-account-page__field");
            builder.AddAttribute(412, ScopeAttribute);
            builder.OpenElement(413, "label");
            builder.AddAttribute(414, "class", "os-label");
            builder.AddAttribute(415, "for", "details-postal-v2");
            builder.AddAttribute(416, ScopeAttribute);
            builder.AddContent(417, L["MyAccount_PostalCodeLabel"].Value);
            builder.CloseElement();
            builder.OpenElement(419, "input");
            builder.AddAttribute(420, "id", "details-postal-v2");
            builder.AddAttribute(421, "class", "os-input");
            builder.AddAttribute(422, "type", "text");
            builder.AddAttribute(423, "autocomplete", "postal-code");
            builder.AddAttribute(424, "maxlength", "20");
            builder.AddAttribute(425, "value", BindConverter.FormatValue(_postalCode));
            builder.AddAttribute(426, "onchange", EventCallback.Factory.CreateBinder(this, value => _postalCode = value, _postalCode));
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(427, ScopeAttribute);
            builder.CloseElement();
            if (_detailErrors.TryGetValue("postalCode", out var postalCodeError))
            {
                builder.OpenElement(428, "span");
                builder.AddAttribute(429, "class", "my-account-page__field-error");
                builder.AddAttribute(430, ScopeAttribute);
                builder.AddContent(431, postalCodeError);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(433, "div");
            builder.AddAttribute(434, "class", "my-account-page__field");
            builder.AddAttribute(435, ScopeAttribute);
            builder.OpenElement(436, "label");
            builder.AddAttribute(437, "class", "os-label");
            builder.AddAttribute(438, "for", "details-city-v2");
            builder.AddAttribute(439, ScopeAttribute);
            builder.AddContent(440, L["MyAccount_CityLabel"].Value);
            builder.CloseElement();
            builder.OpenElement(442, "input");
            builder.AddAttribute(443, "id", "details-city-v2");
            builder.AddAttribute(444, "class", "os-input");
            builder.AddAttribute(445, "type", "text");
            builder.AddAttribute(446, "autocomplete", "address-level2");
            builder.AddAttribute(447, "maxlength", "120");
            builder.AddAttribute(448, "value", BindConverter.FormatValue(_city));
            builder.AddAttribute(449, "onchange", EventCallback.Factory.CreateBinder(this, value => _city = value, _city));
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(450, ScopeAttribute);
            builder.CloseElement();
            if (_detailErrors.TryGetValue("city", out var cityError))
            {
                builder.OpenElement(451, "span");
                builder.AddAttribute(452, "class", "my-account-page__field-error");
                builder.AddAttribute(453, ScopeAttribute);
                builder.AddContent(454, cityError);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(456, "div");
            builder.AddAttribute(457, "class", "my-account-page__field");
            builder.AddAttribute(458, ScopeAttribute);
            builder.OpenElement(459, "label");
            builder.AddAttribute(460, "class", "os-label");
            builder.AddAttribute(461, "for", "details-country-v2");
            builder.AddAttribute(462, ScopeAttribute);
            builder.AddContent(463, L["MyAccount_CountryLabel"].Value);
            builder.CloseElement();
            builder.OpenElement(465, "input");
            builder.AddAttribute(466, "id", "details-country-v2");
            builder.AddAttribute(467, "class", "os-input");
            builder.AddAttribute(468, "type", "text");
            builder.AddAttribute(469, "autocomplete", "country-name");
            builder.AddAttribute(470, "maxlength", "100");
            builder.AddAttribute(471, "value", BindConverter.FormatValue(_country));
            builder.AddAttribute(472, "onchange", EventCallback.Factory.CreateBinder(this, value => _country = value, _country));
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(473, ScopeAttribute);
            builder.CloseElement();
            if (_detailErrors.TryGetValue("country", out var countryError))
            {
                builder.OpenElement(474, "span");
                builder.AddAttribute(475, "class", "my-account-page__field-error");
                builder.AddAttribute(476, ScopeAttribute);
                builder.AddContent(477, countryError);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(479, "div");
            builder.AddAttribute(480, "class", "my-account-page__field");
            builder.AddAttribute(481, ScopeAttribute);
            builder.OpenElement(482, "label");
            builder.AddAttribute(483, "class", "os-label");
            builder.AddAttribute(484, "for", "details-timezone-v2");
            builder.AddAttribute(485, ScopeAttribute);
            builder.AddContent(486, L["MyAccount_TimeZoneLabel"].Value);
            builder.CloseElement();
            builder.OpenElement(488, "select");
            builder.AddAttribute(489, "id", "details-timezone-v2");
            builder.AddAttribute(490, "class", "os-input");
            // The empty "auto" option maps to an empty _timeZoneId, which NullIfBlank turns into
            // null when HandleSaveExtended stores the time zone.
            builder.AddAttribute(491, "value", BindConverter.FormatValue(_timeZoneId));
            builder.AddAttribute(492, "onchange", EventCallback.Factory.CreateBinder(this, value => _timeZoneId = value, _timeZoneId));
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(493, ScopeAttribute);
            builder.OpenElement(494, "option");
            builder.AddAttribute(495, "value");
            builder.AddAttribute(496, ScopeAttribute);
            builder.AddContent(497, L["MyAccount_TimeZoneAuto"].Value);
            builder.CloseElement();
            // Every option in the loop shares the same sequence numbers, which is how a repeated
            // block is written. Each option's value is the zone's Id, matched against _timeZoneId.
            foreach (var zone in _timeZones)
            {
                builder.OpenElement(498, "option");
                builder.AddAttribute(499, "value", zone.Id);
                builder.AddAttribute(500, ScopeAttribute);
                builder.AddContent(501, zone.DisplayName);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(503, "div");
            builder.AddAttribute(504, "class", "my-account-page__field");
            builder.AddAttribute(505, ScopeAttribute);
            builder.OpenElement(506, "label");
            builder.AddAttribute(507, "class", "os-label");
            builder.AddAttribute(508, "for", "details-marital-v2");
            builder.AddAttribute(509, ScopeAttribute);
            builder.AddContent(510, L["MyAccount_MaritalStatusLabel"].Value);
            builder.CloseElement();
            builder.OpenElement(512, "select");
            builder.AddAttribute(513, "id", "details-marital-v2");
            builder.AddAttribute(514, "class", "os-input");
            // Works like the gender select: the empty option clears the status to null, and the
            // enum members listed below are the only other choices.
            builder.AddAttribute(515, "value", BindConverter.FormatValue<MaritalStatus?>(_maritalStatus));
            builder.AddAttribute(516, "onchange", EventCallback.Factory.CreateBinder<MaritalStatus?>(this, value => _maritalStatus = value, _maritalStatus));
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(517, ScopeAttribute);
            builder.OpenElement(518, "option");
            builder.AddAttribute(519, "value");
            builder.AddAttribute(520, ScopeAttribute);
            builder.AddContent(521, L["MyAccount_MaritalStatusChoose"].Value);
            builder.CloseElement();
            builder.OpenElement(523, "option");
            builder.AddAttribute(524, "value", MaritalStatus.Single);
            builder.AddAttribute(525, ScopeAttribute);
            builder.AddContent(526, L["MyAccount_Marital_Single"].Value);
            builder.CloseElement();
            builder.OpenElement(528, "option");
            builder.AddAttribute(529, "value", MaritalStatus.InARelationship);
            builder.AddAttribute(530, ScopeAttribute);
            builder.AddContent(531, L["MyAccount_Marital_InARelationship"].Value);
            builder.CloseElement();
            builder.OpenElement(533, "option");
            builder.AddAttribute(534, "value", MaritalStatus.Engaged);
            builder.AddAttribute(535, ScopeAttribute);
            builder.AddContent(536, L["MyAccount_Marital_Engaged"].Value);
            builder.CloseElement();
            builder.OpenElement(538, "option");
            builder.AddAttribute(539, "value", MaritalStatus.Married);
            builder.AddAttribute(540, ScopeAttribute);
            builder.AddContent(541, L["MyAccount_Marital_Married"].Value);
            builder.CloseElement();
            builder.OpenElement(543, "option");
            builder.AddAttribute(544, "value", MaritalStatus.InACivilPartnership);
            builder.AddAttribute(545, ScopeAttribute);
            builder.AddContent(546, L["MyAccount_Marital_InACivilPartnership"].Value);
            builder.CloseElement();
            builder.OpenElement(548, "option");
            builder.AddAttribute(549, "value", MaritalStatus.Separated);
            builder.AddAttribute(550, ScopeAttribute);
            builder.AddContent(551, L["MyAccount_Marital_Separated"].Value);
            builder.CloseElement();
            builder.OpenElement(553, "option");
            builder.AddAttribute(554, "value", MaritalStatus.Divorced);
            builder.AddAttribute(555, ScopeAttribute);
            builder.AddContent(556, L["MyAccount_Marital_Divorced"].Value);
            builder.CloseElement();
            builder.OpenElement(558, "option");
            builder.AddAttribute(559, "value", MaritalStatus.Widowed);
            builder.AddAttribute(560, ScopeAttribute);
            builder.AddContent(561, L["MyAccount_Marital_Widowed"].Value);
            builder.CloseElement();
            builder.OpenElement(563, "option");
            builder.AddAttribute(564, "value", MaritalStatus.ItsComplicated);
            builder.AddAttribute(565, ScopeAttribute);
            builder.AddContent(566, L["MyAccount_Marital_ItsComplicated"].Value);
            builder.CloseElement();
            builder.OpenElement(568, "option");
            builder.AddAttribute(569, "value", MaritalStatus.PreferNotToSay);
            builder.AddAttribute(570, ScopeAttribute);
            builder.AddContent(571, L["MyAccount_Marital_PreferNotToSay"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(573, "div");
            builder.AddAttribute(574, "class", "my-account-page__field");
            builder.AddAttribute(575, ScopeAttribute);
            builder.OpenElement(576, "label");
            builder.AddAttribute(577, "class", "os-label");
            builder.AddAttribute(578, ScopeAttribute);
            builder.AddContent(579, L["MyAccount_FavoriteCategoriesLabel"].Value);
            builder.CloseElement();
            // The editor receives the current selection and reports changes through
            // OnFavoritesChanged, which stores a copy. Nothing is saved until the details form is
            // submitted.
            builder.OpenComponent<FavoriteCategoriesEditor>(581);
            builder.AddComponentParameter(582, "Selected", (IReadOnlyList<int>)_favoriteCategoryIds);
            builder.AddComponentParameter(583, "SelectedChanged", EventCallback.Factory.Create<IReadOnlyList<int>>(this, OnFavoritesChanged));
            builder.AddComponentParameter(584, "GroupLabel", L["MyAccount_FavoriteCategoriesLabel"].Value);
            builder.AddComponentParameter(585, "LoadingText", L["MyAccount_FavoriteCategoriesLoading"].Value);
            builder.AddComponentParameter(586, "EmptyText", L["MyAccount_FavoriteCategoriesEmpty"].Value);
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(588, "div");
            builder.AddAttribute(589, "class", "my-account-page__field");
            builder.AddAttribute(590, ScopeAttribute);
            builder.OpenElement(591, "label");
            builder.AddAttribute(592, "class", "os-label");
            builder.AddAttribute(593, ScopeAttribute);
            builder.AddContent(594, L["MyAccount_MusicGenresLabel"].Value);
            builder.CloseElement();
            // Each multi-select gets its catalog as Items and the chosen ids as SelectedIds. Each
            // change is copied into the matching id list through ToList, and that list is sent
            // with the next details save.
            builder.OpenComponent<AttributeMultiSelect>(596);
            builder.AddComponentParameter(597, "Title", L["MyAccount_MusicGenresLabel"].Value);
            builder.AddComponentParameter(598, "Items", (IReadOnlyList<CatalogItemDto>)_musicGenres);
            builder.AddComponentParameter(599, "SelectedIds", (IReadOnlyList<int>)_musicGenreIds);
            builder.AddComponentParameter(600, "SelectedIdsChanged", EventCallback.Factory.Create<IReadOnlyList<int>>(this, ids => _musicGenreIds = ids.ToList()));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(602, "div");
            builder.AddAttribute(603, "class", "my-account-page__field");
            builder.AddAttribute(604, ScopeAttribute);
            builder.OpenElement(605, "label");
            builder.AddAttribute(606, "class", "os-label");
            builder.AddAttribute(607, ScopeAttribute);
            builder.AddContent(608, L["MyAccount_HobbiesLabel"].Value);
            builder.CloseElement();
            builder.OpenComponent<AttributeMultiSelect>(610);
            builder.AddComponentParameter(611, "Title", L["MyAccount_HobbiesLabel"].Value);
            builder.AddComponentParameter(612, "Items", (IReadOnlyList<CatalogItemDto>)_hobbies);
            builder.AddComponentParameter(613, "SelectedIds", (IReadOnlyList<int>)_hobbyIds);
            builder.AddComponentParameter(614, "SelectedIdsChanged", EventCallback.Factory.Create<IReadOnlyList<int>>(this, ids => _hobbyIds = ids.ToList()));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(616, "div");
            builder.AddAttribute(617, "class", "my-account-page__field");
            builder.AddAttribute(618, ScopeAttribute);
            builder.OpenElement(619, "label");
            builder.AddAttribute(620, "class", "os-label");
            builder.AddAttribute(621, ScopeAttribute);
            builder.AddContent(622, L["MyAccount_ProfessionLabel"].Value);
            builder.CloseElement();
            builder.OpenComponent<AttributeMultiSelect>(624);
            builder.AddComponentParameter(625, "Title", L["MyAccount_ProfessionLabel"].Value);
            builder.AddComponentParameter(626, "Items", (IReadOnlyList<CatalogItemDto>)_professionGroups);
            builder.AddComponentParameter(627, "SelectedIds", (IReadOnlyList<int>)_professionGroupIds);
            builder.AddComponentParameter(628, "SelectedIdsChanged", EventCallback.Factory.Create<IReadOnlyList<int>>(this, ids => _professionGroupIds = ids.ToList()));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(630, "button");
            builder.AddAttribute(631, "type", "submit");
            builder.AddAttribute(632, "class", "os-btn os-btn-dark os-btn-block os-btn-lg my-account-page__save-btn");
            builder.AddAttribute(633, "data-testid", "account-save-details-btn");
            // Disabled while HandleSaveExtended runs, including its 1.5 s toast, so the same
            // details cannot be submitted twice in parallel.
            builder.AddAttribute(634, "disabled", _extendedSaving);
            builder.AddAttribute(635, ScopeAttribute);
            builder.AddContent(636, L["MyAccount_Save"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Danger zone
            builder.OpenElement(637, "section");
            builder.AddAttribute(638, "class", "my-account-page__danger-zone os-page__section");
            builder.AddAttribute(639, ScopeAttribute);
            builder.OpenElement(640, "h2");
            builder.AddAttribute(641, "class", "my-account-page__danger-title");
            builder.AddAttribute(642, ScopeAttribute);
            builder.AddContent(643, L["MyAccount_DangerZone"].Value);
            builder.CloseElement();
            // When the author has a pending deletion date, a banner with a cancel button replaces
            // the content choice and delete button. HandleDeleteAccount and HandleCancelDeletion
            // refetch the author, which switches between the two.
            if (_author?.DeletionRequestedAt is { } requestedAt)
            {
                builder.OpenElement(644, "div");
                builder.AddAttribute(645, "class", "my-account-page__deletion-banner");
                builder.AddAttribute(646, "role", "status");
                builder.AddAttribute(647, ScopeAttribute);
                builder.AddMarkupContent(648, "<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" width=\"20\" height=\"20\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\" aria-hidden=\"true\" b-pnaxut3g5d><path d=\"M10.29 3.86L1.82 18a2 2 0 0 0 1.71 3h16.94a2 2 0 0 0 1.71-3L13.71 3.86a2 2 0 0 0-3.42 0z\" b-pnaxut3g5d></path><line x1=\"12\" y1=\"9\" x2=\"12\" y2=\"13\" b-pnaxut3g5d></line><line x1=\"12\" y1=\"17\" x2=\"12.01\" y2=\"17\" b-pnaxut3g5d></line></svg> ");
                builder.OpenElement(649, "div");
                builder.AddAttribute(650, ScopeAttribute);
                builder.OpenElement(651, "p");
                builder.AddAttribute(652, ScopeAttribute);
                // The date passed to the localized message is the request time plus 30 days,
                // formatted with the current culture's month name. For example, a request made on
                // a day D shows D + 30.
                builder.AddContent(653, L["MyAccount_DeletionPending", requestedAt.AddDays(30).ToString("MMMM d, yyyy")].Value);
                builder.CloseElement();
                builder.OpenElement(655, "button");
                builder.AddAttribute(656, "class", "os-btn os-btn-outline os-btn-sm");
                // Cancelling runs at once without a confirm dialog; HandleCancelDeletion then
                // refreshes the author so this banner disappears.
                builder.AddAttribute(657, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleCancelDeletion));
                builder.AddAttribute(658, ScopeAttribute);
                builder.AddContent(659, L["MyAccount_CancelDeletion"].Value);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(660, "div");
                builder.AddAttribute(661, "class", "my-account-page__content-choice");
                builder.AddAttribute(662, "data-testid", "my-account-content-choice");
                builder.AddAttribute(663, ScopeAttribute);
                builder.OpenElement(664, "h3");
                builder.AddAttribute(665, "class", "my-account-page__section-title");
                builder.AddAttribute(666, ScopeAttribute);
                builder.AddContent(667, L["MyAccount_ContentChoice_Title"].Value);
                builder.CloseElement();
                builder.OpenElement(669, "p");
                builder.AddAttribute(670, "class", "my-account-page__section-note");
                builder.AddAttribute(671, ScopeAttribute);
                builder.AddContent(672, L["MyAccount_ContentChoice_Body"].Value);
                builder.CloseElement();

                // Both radios share one name, so the browser keeps only one checked. Each onchange
                // writes its fixed string into _contentChoice, which HandleDeleteAccount sends
                // with the deletion request.
                builder.OpenElement(674, "label");
                builder.AddAttribute(675, "style", "display: block; margin: var(--os-space-sm) 0;");
                builder.AddAttribute(676, ScopeAttribute);
                builder.OpenElement(677, "input");
                builder.AddAttribute(678, "type", "radio");
                builder.AddAttribute(679, "name", "my-account-content-choice");
                // Checked state is derived from _contentChoice on each render, so the choice
                // loaded from an earlier deletion request is shown here.
                builder.AddAttribute(680, "checked", _contentChoice == "KeepPublic");
                builder.AddAttribute(681, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => _contentChoice = "KeepPublic"));
                builder.AddAttribute(682, "data-testid", "my-account-content-choice-keep");
                builder.AddAttribute(683, ScopeAttribute);
                builder.CloseElement();
                builder.AddMarkupContent(684, " ");
                builder.OpenElement(685, "strong");
                builder.AddAttribute(686, ScopeAttribute);
                builder.AddContent(687, L["CloseAccount_Content_Keep_Label"].Value);
                builder.CloseElement();
                builder.AddMarkupContent(688, " ");
                builder.OpenElement(689, "span");
                builder.AddAttribute(690, "class", "my-account-page__field-hint");
                builder.AddAttribute(691, ScopeAttribute);
                builder.AddMarkupContent(692, "— ");
                builder.AddContent(693, L["CloseAccount_Content_Keep_Desc"].Value);
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(695, "label");
                builder.AddAttribute(696, "style", "display: block; margin: var(--os-space-sm) 0;");
                builder.AddAttribute(697, ScopeAttribute);
                builder.OpenElement(698, "input");
                builder.AddAttribute(699, "type", "radio");
                builder.AddAttribute(700, "name", "my-account-content-choice");
                builder.AddAttribute(701, "checked", _contentChoice == "UnpublishAndAnonymise");
                builder.AddAttribute(702, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => _contentChoice = "UnpublishAndAnonymise"));
                builder.AddAttribute(703, "data-testid", "my-account-content-choice-unpublish");
                builder.AddAttribute(704, ScopeAttribute);
                builder.CloseElement();
                builder.AddMarkupContent(705, " ");
                builder.OpenElement(706, "strong");
                builder.AddAttribute(707, ScopeAttribute);
                builder.AddContent(708, L["CloseAccount_Content_Unpublish_Label"].Value);
                builder.CloseElement();
                builder.AddMarkupContent(709, " ");
                builder.OpenElement(710, "span");
                builder.AddAttribute(711, "class", "my-account-page__field-hint");
                builder.AddAttribute(712, ScopeAttribute);
                builder.AddMarkupContent(713, "— ");
                builder.AddContent(714, L["CloseAccount_Content_Unpublish_Desc"].Value);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(715, "button");
                builder.AddAttribute(716, "class", "os-btn os-btn-danger my-account-page__delete-btn");
                // The delete button only opens the confirm dialog; the request itself is sent from
                // HandleDeleteAccount when the dialog is confirmed.
                builder.AddAttribute(717, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowDeleteDialog));
                builder.AddAttribute(718, ScopeAttribute);
                builder.AddContent(719, L["MyAccount_DeleteAccount"].Value);
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();

        // The dialog is rendered outside the three page states and its visibility follows
        // _showDeleteDialog. Confirm runs HandleDeleteAccount and cancel runs HideDeleteDialog.
        builder.OpenComponent<ConfirmDialog>(721);
        builder.AddComponentParameter(722, "IsVisible", _showDeleteDialog);
        builder.AddComponentParameter(723, "Title", L["MyAccount_DeleteConfirmTitle"].Value);
        builder.AddComponentParameter(724, "Message", L["MyAccount_DeleteConfirmMessage"].Value);
        builder.AddComponentParameter(725, "ConfirmText", L["MyAccount_DeleteConfirmButton"].Value);
        builder.AddComponentParameter(726, "CancelText", L["Profile_Cancel"].Value);
        builder.AddComponentParameter(727, "OnConfirm", EventCallback.Factory.Create(this, HandleDeleteAccount));
        builder.AddComponentParameter(728, "OnCancel", EventCallback.Factory.Create(this, HideDeleteDialog));
        builder.CloseComponent();
    }

    /// <inheritdoc />
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Loading happens only once, after the first render. The page therefore first appears with
        // the spinner, and the JS call in LoadAsync runs only after the component has rendered.
        if (!firstRender)
            return;

        // After-render methods do not re-render by themselves, so the loaded state is pushed to
        // the screen with an explicit StateHasChanged before the focus attempt.
        await LoadAsync();
        await InvokeAsync(StateHasChanged);
        // The flag is set only by ApplyNamePrefillFromQuery. It is cleared before focusing, so the
        // focus is attempted at most once.
        if (_focusNameAfterRender)
        {
            _focusNameAfterRender = false;
            try
            {
                await _firstNameInput.FocusAsync();
            }
            catch
            {
                // Element might not be attached yet (e.g. user already moved on); ignore.
            }
        }
    }

    private void ApplyNamePrefillFromQuery()
    {
        // Each query value is applied only when it is not blank, and it is trimmed first. Example:
        // "?first=%20Ana%20" sets _firstName to "Ana" and asks for focus, while "?first=%20"
        // leaves the loaded name untouched.
        var anyPrefill = false;
        if (!string.IsNullOrWhiteSpace(FirstNameQuery))
        {
            _firstName = FirstNameQuery!.Trim();
            anyPrefill = true;
        }

        if (!string.IsNullOrWhiteSpace(MiddleNameQuery))
        {
            _middleName = MiddleNameQuery!.Trim();
            anyPrefill = true;
        }

        if (!string.IsNullOrWhiteSpace(LastNameQuery))
        {
            _lastName = LastNameQuery!.Trim();
            anyPrefill = true;
        }

        if (anyPrefill)
            _focusNameAfterRender = true;
    }

    private async Task LoadAsync()
    {
        // The user is read once from AuthState. With no user, the page is marked loaded and the
        // sign-in prompt is shown; no API calls are made.
        _user = AuthState.CurrentUser;
        if (_user == null)
        {
            _loaded = true;
            return;
        }

        // Phone comes from the user object, while names, address and other details come from
        // profile status further down.
        _phone = _user.Phone;
        // The six requests are started together and awaited with WhenAll, so their waiting time
        // overlaps. If any of them throws, the await below throws, the rest of this method is
        // skipped and _loaded stays false.
        var authorTask = ApiClient.GetAuthorByUserIdAsync(_user.Sub);
        var statusTask = ApiClient.GetProfileCompletionStatusAsync();
        var favsTask = ApiClient.GetFavoriteCategoriesAsync();
        var musicTask = ApiClient.GetMusicGenresAsync();
        var hobbiesTask = ApiClient.GetHobbiesAsync();
        var professionsTask = ApiClient.GetProfessionGroupsAsync();

        await Task.WhenAll(authorTask, statusTask, favsTask, musicTask, hobbiesTask, professionsTask);

        // Bio and slug default to empty when the author has none, and _authorId is set only here,
        // after _user was found. A positive _authorId therefore implies a non-null _user.
        _author = await authorTask;
        if (_author != null)
        {
            _authorId = _author.Id;
            _bio = _author.Bio ?? string.Empty;
            _slug = _author.Slug ?? string.Empty;
        }
        // The deletion status is fetched only for a pending deletion. Its stored content choice is
        // kept only if it is one of the two known strings; otherwise _contentChoice keeps its
        // "KeepPublic" default.
        if (_author?.DeletionRequestedAt is not null)
        {
            var deletionStatus = await ApiClient.GetDeletionStatusAsync();
            if (deletionStatus?.CommentDisposition is { Length: > 0 } cd && (cd == "KeepPublic" || cd == "UnpublishAndAnonymise"))
            {
                _contentChoice = cd;
            }
        }

        // Without profile status, the names, details, id lists and time zones keep their empty
        // defaults and no time zone is detected.
        var status = await statusTask;
        if (status != null)
        {
            _birthDate = status.BirthDate;
            _gender = status.Gender;
            _addressLine1 = status.AddressLine1 ?? string.Empty;
            _addressLine2 = status.AddressLine2 ?? string.Empty;
            _postalCode = status.PostalCode ?? string.Empty;
            _city = status.City ?? string.Empty;
            _country = status.Country ?? string.Empty;
            // Names from the server are set here, before ApplyNamePrefillFromQuery runs, so query
            // values win over stored names.
            _firstName = status.FirstName ?? string.Empty;
            _middleName = status.MiddleName ?? string.Empty;
            _lastName = status.LastName ?? string.Empty;
            _timeZoneId = status.TimeZoneId ?? string.Empty;
            _maritalStatus = status.MaritalStatus;
            // The list of zones is fetched one after another, after the parallel batch, and only
            // when status exists.
            _timeZones = await ApiClient.GetTimeZonesAsync();

            // If the account has no saved time zone yet, prefill it with the browser's
            // IANA id and persist it silently.
            if (string.IsNullOrEmpty(_timeZoneId))
            {
                // The result of the named JS function is used only if it is not blank, and
                // onlyIfUnset: true asks the server not to overwrite a zone that already exists.
                var detected = await JS.InvokeAsync<string>("garreLorCulture.getTimeZone");
                if (!string.IsNullOrWhiteSpace(detected))
                {
                    _timeZoneId = detected;
                    await ApiClient.SetTimeZoneAsync(detected, onlyIfUnset: true);
                }
            }
            // A missing id array becomes an empty list, so the multi-selects and
            // HandleSaveExtended never see null.
            _musicGenreIds = (status.MusicGenreIds ?? Array.Empty<int>()).ToList();
            _hobbyIds = (status.HobbyIds ?? Array.Empty<int>()).ToList();
            _professionGroupIds = (status.ProfessionGroupIds ?? Array.Empty<int>()).ToList();
        }

        // Must run after the status block; running it earlier would let the server's names
        // overwrite the query prefill.
        ApplyNamePrefillFromQuery();

        // The user's own email is preferred. Profile status is used only when the user's email is
        // blank, and an empty string when both are missing.
        _email = string.IsNullOrWhiteSpace(_user.Email) ? status?.Email ?? string.Empty : _user.Email;
        // Here profile status is preferred: its avatar is used when it is not blank, otherwise the
        // user's avatar.
        _avatarUrl = !string.IsNullOrWhiteSpace(status?.AvatarUrl) ? status!.AvatarUrl! : _user.AvatarUrl;
        // These tasks already finished in WhenAll, so the awaits return at once. ToList stores
        // copies, so later edits never change the returned collections.
        var favs = await favsTask;
        _favoriteCategoryIds = favs.ToList();
        var music = await musicTask;
        _musicGenres = music.ToList();
        var hobbiesList = await hobbiesTask;
        _hobbies = hobbiesList.ToList();
        var professionsList = await professionsTask;
        _professionGroups = professionsList.ToList();
        // Set last so the full page renders only with every field filled in.
        _loaded = true;
    }

    private void OnFavoritesChanged(IReadOnlyList<int> ids)
    {
        // Stores a copy of the editor's list so later changes by the editor do not alter the list
        // that will be saved.
        _favoriteCategoryIds = ids.ToList();
    }

    /// <summary>Handles avatar photo selection — uploads the file and shows the returned URL.</summary>
    private async Task HandleAvatarSelected(InputFileChangeEventArgs e)
    {
        var file = e.File;
        // Returns without action when no file was picked or an upload is already running. The
        // InputFile is disabled during uploads too.
        if (file == null || _avatarUploading)
            return;

        _avatarError = null;
        // The size is checked before anything is read. Example: a 12 MB photo is 12,582,912 bytes,
        // above the 10,485,760-byte limit, so the error is shown and nothing is uploaded.
        if (file.Size > MaxAvatarBytes)
        {
            _avatarError = L["MyAccount_AvatarTooLarge"];
            return;
        }

        // The explicit render shows the uploading text and disabled label before the upload is
        // awaited.
        _avatarUploading = true;
        StateHasChanged();
        try
        {
            // The same limit is passed to OpenReadStream, whose own default limit is much smaller.
            // Any read failure lands in the catch below.
            await using var stream = file.OpenReadStream(MaxAvatarBytes);
            var uploadedUrl = await ApiClient.UploadAvatarAsync(stream, file.Name, file.ContentType);
            // An empty URL from the client is treated as a failed upload, and the previous avatar
            // stays.
            if (string.IsNullOrEmpty(uploadedUrl))
            {
                _avatarError = L["MyAccount_AvatarError"];
                return;
            }

            // The new URL is kept only on this page; the img picks it up on the re-render after
            // the handler completes.
            _avatarUrl = uploadedUrl;
        }
        catch
        {
            // Surface a friendly localized message instead of leaving the page silent.
            _avatarError = L["MyAccount_AvatarError"];
        }
        finally
        {
            // Clears the flag on success, error and the early return, so the picker becomes usable
            // again.
            _avatarUploading = false;
        }
    }

    private async Task HandleSaveExtended()
    {
        // A second submit while a save is in progress is ignored.
        if (_extendedSaving)
        {
            return;
        }

        _extendedError = null;
        // Old messages are cleared first so only the errors from this attempt are shown.
        _detailErrors.Clear();

        // Reject birth dates in the future.
        if (_birthDate.HasValue && AgeCalculator.IsFutureBirthDate(_birthDate.Value, DateOnly.FromDateTime(DateTime.UtcNow)))
        {
            _detailErrors["birthDate"] = L["MyAccount_Error_BirthDateFuture"];
        }

        // Any validation error stops the save. The explicit render shows the messages because the
        // handler returns before any await.
        if (_detailErrors.Count > 0)
        {
            StateHasChanged();
            return;
        }

        // Disables the save button on screen before the network calls.
        _extendedSaving = true;
        StateHasChanged();
        try
        {
            // Blank text fields are sent as null and the rest are trimmed by NullIfBlank. Enums,
            // the birth date and the three id lists are sent as they are.
            var request = new UpdateExtendedProfileRequestDto(
                _birthDate,
                _gender,
                NullIfBlank(_addressLine1),
                NullIfBlank(_addressLine2),
                NullIfBlank(_postalCode),
                NullIfBlank(_city),
                NullIfBlank(_country),
                _maritalStatus,
                _musicGenreIds,
                _hobbyIds,
                _professionGroupIds);
            // The time zone is stored by a separate call with onlyIfUnset: false, so the chosen
            // zone overwrites any stored one. That call runs before the update result is checked.
            var result = await ApiClient.UpdateExtendedProfileAsync(request);
            // Timezone is stored on the account, separate from the extended-profile save.
            await ApiClient.SetTimeZoneAsync(NullIfBlank(_timeZoneId), onlyIfUnset: false);
            // A null result counts as a failed save. It shows the error and skips the favourites
            // update, the ReturnUrl navigation and the toast.
            if (result == null)
            {
                _extendedError = L["MyAccount_Error_SaveFailed"];
                return;
            }

            // Favourites are saved only after the extended update succeeds. The local list is
            // replaced by the server's list when one comes back.
            var favorites = await ApiClient.UpdateFavoriteCategoriesAsync(_favoriteCategoryIds);
            if (favorites != null)
            {
                _favoriteCategoryIds = favorites.ToList();
            }

            if (!string.IsNullOrWhiteSpace(ReturnUrl) && ReturnUrl!.StartsWith('/')
                && !ReturnUrl.StartsWith("//", StringComparison.Ordinal) && !ReturnUrl.StartsWith("/\\", StringComparison.Ordinal))
            {
                Navigation.NavigateTo(ReturnUrl!);
                return;
            }

            // The toast stays for 1.5 s. Its removal is drawn by the re-render that follows the
            // event callback when the handler completes.
            _extendedSaved = true;
            StateHasChanged();
            await Task.Delay(1500);
            _extendedSaved = false;
        }
        finally
        {
            // Runs after the toast delay as well, so the button stays disabled for those 1.5 s. It
            // also runs on the error and navigation paths.
            _extendedSaving = false;
        }
    }

    /// <summary>
    /// Returns null for null, empty or whitespace-only input, and the trimmed text otherwise.
    /// Example: "  Main St " becomes "Main St", and "   " becomes null.
    /// </summary>
    private static string? NullIfBlank(string? s) => string.IsNullOrWhiteSpace(s) ? null : s.Trim();

    private void OnSlugInput(ChangeEventArgs e)
    {
        // Each keystroke trims and lower-cases the slug. Example: " Ana-B" becomes "ana-b". Any
        // earlier availability result is cleared, so CanSave turns false until a check passes or
        // the slug matches the saved one again.
        _slug = (e.Value as string ?? string.Empty).Trim().ToLowerInvariant();
        _slugAvailable = null;
        _slugMessage = null;
    }

    private async Task OnSlugBlur(FocusEventArgs _)
    {
        // The check runs only when the field loses focus, not on each keystroke.
        await CheckSlugAsync();
    }

    private async Task CheckSlugAsync()
    {
        // No server call is made without an author or when the slug matches the saved one. The
        // state is reset, so no hint shows and CanSave's "unchanged" branch applies.
        if (_authorId <= 0 || string.Equals(_slug, _author?.Slug, StringComparison.Ordinal))
        {
            _slugAvailable = null;
            _slugMessage = null;
            _slugChecking = false;
            return;
        }

        // Each call takes a new number. Example: a second blur bumps the counter to 2 while call 1
        // is still waiting, and call 1's answer is then dropped.
        var seq = ++_slugCheckSeq;
        _slugChecking = true;
        _slugAvailable = null;
        _slugMessage = null;
        // Renders the "checking" hint before the request starts, while CanSave is false.
        await InvokeAsync(StateHasChanged);
        try
        {
            // Results are written only when this call is still the latest. A refused slug shows
            // the server's validation error.
            var result = await ApiClient.IsAuthorSlugAvailableAsync(_slug, _authorId);
            if (seq != _slugCheckSeq)
                return;
            _slugAvailable = result.IsAvailable;
            _slugMessage = result.IsAvailable ? null : result.ValidationError;
        }
        catch
        {
            // A failed check leaves availability unknown and shows no message, so a changed slug
            // keeps the save button disabled.
            if (seq != _slugCheckSeq)
                return;
            _slugAvailable = null;
            _slugMessage = null;
        }
        finally
        {
            // Only the latest call clears _slugChecking. An older call finishing late cannot end
            // the check that is still running.
            if (seq == _slugCheckSeq)
                _slugChecking = false;
        }
    }

    private async Task HandleSave()
    {
        // Steps run in order and stop at the first failure: names first, then bio, then slug. An
        // earlier step that succeeded stays saved even if a later one fails.
        _nameError = null;
        // The browser's required attribute lets whitespace through, so empty and whitespace-only
        // names are rejected here as well.
        if (string.IsNullOrWhiteSpace(_firstName) || string.IsNullOrWhiteSpace(_lastName))
        {
            _nameError = L["MyAccount_Error_NameRequired"];
            StateHasChanged();
            return;
        }

        // First and last names are trimmed, and a blank middle name is sent as null. A false
        // result shows the generic save error.
        var nameOk = await ApiClient.UpdateNamesAsync(_firstName.Trim(), NullIfBlank(_middleName), _lastName.Trim());
        if (!nameOk)
        {
            _nameError = L["MyAccount_Error_SaveFailed"];
            StateHasChanged();
            return;
        }

        // Without an author, only the names are saved: the toast shows for 1.5 s and the bio and
        // slug steps are skipped.
        if (_authorId <= 0)
        {
            _saveSuccess = true;
            StateHasChanged();
            await Task.Delay(1500);
            _saveSuccess = false;
            return;
        }

        // The bio is sent when it is non-empty or clears a saved bio. A refused update ends the save
        // with the save error and no success toast.
        if ((!string.IsNullOrEmpty(_bio) || !string.IsNullOrEmpty(_author?.Bio)) && !await ApiClient.UpdateAuthorBioAsync(_authorId, _bio))
        {
            _nameError = L["MyAccount_Error_SaveFailed"];
            StateHasChanged();
            return;
        }
        // The slug is sent only when it differs from the saved one. A non-null return value is an
        // error message.
        if (!string.Equals(_slug, _author?.Slug, StringComparison.Ordinal))
        {
            var slugError = await ApiClient.UpdateAuthorSlugAsync(_authorId, _slug);
            if (slugError != null)
            {
                // The error appears under the slug field and marks the slug as unavailable, which
                // disables saving until the slug is edited and checked again.
                _slugMessage = slugError;
                _slugAvailable = false;
                StateHasChanged();
                return;
            }

            // A changed copy of the author record now holds the new slug as saved. Later
            // comparisons in CanSave, CheckSlugAsync and the next HandleSave then treat it as
            // unchanged.
            _author = _author is null ? null : _author with { Slug = _slug };
            _slugSavedSuccess = true;
        }

        // Both toasts are removed together after 1.5 s by the re-render that follows the event
        // callback when the handler completes.
        _saveSuccess = true;
        StateHasChanged();
        await Task.Delay(1500);
        _saveSuccess = false;
        _slugSavedSuccess = false;
    }

    /// <summary>
    /// Only opens the dialog; the event callback's re-render passes the new IsVisible value to
    /// ConfirmDialog.
    /// </summary>
    private void ShowDeleteDialog() => _showDeleteDialog = true;

    /// <summary>
    /// Closes the dialog without sending anything; _contentChoice keeps whatever the user picked.
    /// </summary>
    private void HideDeleteDialog() => _showDeleteDialog = false;

    private async Task HandleDeleteAccount()
    {
        // The dialog is hidden before the guard, so confirming without an author just closes it.
        _showDeleteDialog = false;
        if (_authorId <= 0) return;
        // The selected content choice is sent with the request, as one of the two known strings.
        await ApiClient.RequestDeletionAsync(_authorId, _contentChoice);
        // The author is refetched so a pending DeletionRequestedAt switches the danger zone to the
        // deletion banner. _user is set here because a positive _authorId is only assigned after a
        // user was found.
        var refreshed = await ApiClient.GetAuthorByUserIdAsync(_user!.Sub);
        _author = refreshed;
    }

    private async Task HandleCancelDeletion()
    {
        // Needs an author. The banner that calls this is shown only when an author with a pending
        // deletion was loaded.
        if (_authorId <= 0) return;
        await ApiClient.CancelDeletionAsync(_authorId);
        var refreshed = await ApiClient.GetAuthorByUserIdAsync(_user!.Sub);
        _author = refreshed;
        // The refetched author should no longer carry a deletion date. This toast then shows for 2
        // s, longer than the 1.5 s save toasts.
        _deletionCancelledSuccess = true;
        StateHasChanged();
        await Task.Delay(2000);
        _deletionCancelledSuccess = false;
    }
}
