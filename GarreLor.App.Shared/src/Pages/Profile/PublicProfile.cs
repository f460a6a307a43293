/*
 * Renders and saves the signed-in user's own author profile at /profile/public: cover image, text
 * details, read-only personal facts, social links, favorite authors, highlighted stories and
 * following-list visibility, each with a visibility choice. BuildRenderTree picks one of four
 * states in order: sign-in prompt, feature-off empty state, spinner, or the form. On first render
 * OnAfterRenderAsync calls LoadAsync, which resolves the author id, fetches details and highlights
 * together and copies them into the private fields. Event handlers then change those fields and
 * Blazor re-renders. HandleSaveAsync sends one details update and then a separate highlights call.
 * The highlight display and id lists must stay index-aligned, as must the favorite display and id
 * lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Components.Profile;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Domain.Entities;
using GarreLor.Shared.Configuration;
using GarreLor.Shared.DTOs;
using GarreLor.Shared.DTOs.Profile;
using GarreLor.Shared.Profile;

namespace GarreLor.App.Shared.Pages.Profile;

/// <summary>
/// Unified public profile editor. Fields render only when
/// <c>Flags.ProfileEnrichmentEnabled</c> is true — otherwise the page is a
/// friendly "feature off" empty state.
/// </summary>
[Route("/profile/public")]
public class PublicProfile : ComponentBase
{
    /// <summary>
    /// The same cap (10 * 1024 * 1024 = 10,485,760 bytes) is checked before upload and passed to
    /// OpenReadStream as the stream's maximum size.
    /// </summary>
    private const long MaxCoverBytes = 10 * 1024 * 1024; // 10 MB
    /// <summary>
    /// When this count is reached the add row is replaced by a hint, and AddSocialLink refuses
    /// further entries.
    /// </summary>
    private const int MaxSocialLinks = 10;
    /// <summary>
    /// Counted across both author and pen-name ids through TotalFavorites. For example, 8 authors
    /// plus 4 pen names reaches 12 and hides the search box.
    /// </summary>
    private const int MaxFavorites = 12;
    /// <summary>
    /// Compared against _highlightsDisplay.Count both when rendering and in AddHighlight.
    /// </summary>
    private const int MaxHighlights = 6;

    // ── Services ──────────────────────────────────────────────────────
    [Inject] private IAuthState AuthState { get; set; } = default!;
    /// <summary>
    /// Every network call on the page goes through this client: author lookup, details, highlights,
    /// cover upload and delete, search, and both save calls.
    /// </summary>
    [Inject] private IGarreLorApiClient ApiClient { get; set; } = default!;
    /// <summary>
    /// Read by both BuildRenderTree and OnAfterRenderAsync, so when the flag is off nothing is
    /// rendered or fetched beyond the empty state.
    /// </summary>
    [Inject] private IFeatureFlags Flags { get; set; } = default!;
    /// <summary>
    /// Page strings come from L. LC is used only for the shared cover alt-text format that takes a
    /// story title.
    /// </summary>
    [Inject] private IStringLocalizer<ProfileResource> L { get; set; } = default!;
    [Inject] private IStringLocalizer<ComponentsResource> LC { get; set; } = default!;

    /// <summary>
    /// Sums the two id lists rather than the display list. The add and remove methods keep them in
    /// step with _favoriteAuthorsDisplay.
    /// </summary>
    private int TotalFavorites => _favoriteAuthorIds.Count + _favoritePseudonymIds.Count;

    // ── State ──────────────────────────────────────────────────────────
    private bool _loaded;
    /// <summary>
    /// Set in LoadAsync from the author record returned for the current user. It stays at its
    /// default when no user or author is found, and it is only used for the two load requests.
    /// </summary>
    private int _authorId;

    /// <summary>
    /// Stored as returned by the API and passed through MediaUrlResolver only at render time. A
    /// null or empty value hides both the preview and the remove button.
    /// </summary>
    private string? _coverUrl;
    /// <summary>
    /// True only while an upload is awaiting. It disables the file input, greys the label and makes
    /// HandleCoverSelectedAsync ignore new selections.
    /// </summary>
    private bool _coverUploading;
    /// <summary>
    /// Cleared only when a new file is chosen. It is set by the size check, by an empty upload
    /// result, by an upload exception and by a failed delete.
    /// </summary>
    private string? _coverError;

    // Editable detail form state (strings — null/blank ⇒ Not set)
    private string _headline = string.Empty;
    /// <summary>
    /// The text fields hold empty strings, never null, so the input bindings always have a value.
    /// NullIfBlank turns blanks back into null on save.
    /// </summary>
    private string _pronouns = string.Empty;
    private string _aboutMe = string.Empty;
    private string _websiteUrl = string.Empty;
    /// <summary>
    /// Set only by HandleSaveAsync's URL check. When set it stops the save and is shown under the
    /// website field through RenderDetailField's error parameter.
    /// </summary>
    private string? _websiteError;
    private string _spokenLanguages = string.Empty;

    // PRIVATE fields (display-only; not sent on update) —
    // hydrated from the loaded details, shown in a dedicated read-only-value section.
    private string? _location;
    /// <summary>
    /// Shown through ToString. A null age goes through DisplayOrNotSet and appears as the "not set"
    /// text.
    /// </summary>
    private int? _age;
    private string? _gender;
    private string? _relationship;

    // Per-field visibility (owner-editable; carried through on save)
    private ProfileFieldVisibility _headlineVisibility = ProfileFieldVisibility.OnlyMe;
    /// <summary>
    /// These OnlyMe defaults apply until LoadAsync runs. GetVisibility falls back to OnlyMe for any
    /// key missing from the loaded map.
    /// </summary>
    private ProfileFieldVisibility _pronounsVisibility = ProfileFieldVisibility.OnlyMe;
    private ProfileFieldVisibility _aboutMeVisibility = ProfileFieldVisibility.OnlyMe;
    private ProfileFieldVisibility _websiteVisibility = ProfileFieldVisibility.OnlyMe;
    private ProfileFieldVisibility _spokenLanguagesVisibility = ProfileFieldVisibility.OnlyMe;
    private ProfileFieldVisibility _socialLinksVisibility = ProfileFieldVisibility.OnlyMe;
    private ProfileFieldVisibility _locationVisibility = ProfileFieldVisibility.OnlyMe;
    /// <summary>
    /// Stored under the "birthday" key, but on screen it is the picker beside the Age row.
    /// </summary>
    private ProfileFieldVisibility _birthdayVisibility = ProfileFieldVisibility.OnlyMe;
    private ProfileFieldVisibility _genderVisibility = ProfileFieldVisibility.OnlyMe;
    private ProfileFieldVisibility _relationshipVisibility = ProfileFieldVisibility.OnlyMe;
    /// <summary>
    /// Unlike the other fields, highlights default to Public both here and in LoadAsync when the
    /// key is absent.
    /// </summary>
    private ProfileFieldVisibility _highlightsVisibility = ProfileFieldVisibility.Public;

    // Keys this form has no selector for (interests) are echoed back from
    // the loaded map so that saving does not drop them.
    private Dictionary<string, ProfileFieldVisibility> _passthroughVisibility = new(StringComparer.Ordinal);

    // Social links (cap 10)
    private List<ProfileSocialLinkDto> _socialLinks = new();
    /// <summary>
    /// Not reset after a successful add, so the next link reuses the last chosen platform.
    /// </summary>
    private SocialPlatform _newSocialPlatform;
    /// <summary>
    /// Cleared after each successful add so the input is empty for the next link.
    /// </summary>
    private string _newSocialValue = string.Empty;
    /// <summary>
    /// Cleared at the start of every add attempt and set only by a failed URL check.
    /// </summary>
    private string? _socialLinkError;

    // Favorites (cap 12 combined)
    private List<int> _favoriteAuthorIds = new();
    private List<int> _favoritePseudonymIds = new();
    /// <summary>
    /// Holds the name and avatar rows that are rendered, while the two id lists hold what save
    /// sends. Rows are matched on the (Id, IsPseudonym) pair because the same number can be both an
    /// author id and a pen-name id.
    /// </summary>
    private List<ProfileFavoriteAuthorItemDto> _favoriteAuthorsDisplay = new();

    // Highlights (cap 6)
    private List<int> _highlightStoryIds = new();
    /// <summary>
    /// Index-aligned with _highlightStoryIds: position i in both lists is the same story. Add,
    /// remove and move all act on both lists at the same index, and save sends the id list in that
    /// order.
    /// </summary>
    private List<ProfileHighlightDto> _highlightsDisplay = new();

    // Following
    private string _followingVisibility = "public";

    /// <summary>
    /// Guards HandleSaveAsync against a second submit and disables the save button. It stays true
    /// through the 1.5 s success delay.
    /// </summary>
    private bool _saving;
    /// <summary>
    /// Shows the success toast. HandleSaveAsync sets it only when both save calls succeed and
    /// clears it after 1.5 s.
    /// </summary>
    private bool _saveSuccess;
    /// <summary>
    /// Holds the first failing save step's message. It is cleared when a new save begins.
    /// </summary>
    private string? _saveError;

    // ── Rendering ─────────────────────────────────────────────────────
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // PageTitle sets the browser tab title from the localized page-title string.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, L["PublicProfile_PageTitle"].Value)));
        builder.CloseComponent();

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "public-profile-page");
        builder.AddAttribute(5, "data-testid", "public-profile-page");

        builder.OpenComponent<PageHero>(6);
        builder.AddComponentParameter(7, "Title", L["PublicProfile_Title"].Value);
        builder.AddAttribute(8, "Breadcrumb", (RenderFragment)(breadcrumb =>
        {
            breadcrumb.OpenElement(9, "a");
            breadcrumb.AddAttribute(10, "class", "page-hero__back");
            breadcrumb.AddAttribute(11, "href", "/profile");
            breadcrumb.AddAttribute(12, "data-testid", "public-profile-back");
            breadcrumb.AddMarkupContent(13, "← ");
            breadcrumb.AddContent(14, L["PublicProfile_BackToProfile"].Value);
            breadcrumb.CloseElement();
        }));
        builder.CloseComponent();

        // The branches below are checked in a fixed order, so a signed-out visitor sees the
        // sign-in prompt even when the flag is off.
        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "os-page__content");

        // Auth gate
        if (!AuthState.IsLoggedIn)
        {
            // Shown instead of the spinner. For guests OnAfterRenderAsync only sets _loaded and
            // never fetches anything.
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "public-profile-page__auth-gate");
            builder.OpenComponent<LoginPrompt>(19);
            builder.AddComponentParameter(20, "Message", L["PublicProfile_SignInMessage"].Value);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (!Flags.ProfileEnrichmentEnabled)
        {
            // Flag OFF: friendly "feature disabled" empty state.
            builder.OpenElement(21, "div");
            // The test id lets UI tests tell the flag-off state apart from the signed-out state.
            builder.AddAttribute(22, "data-testid", "public-profile-unavailable");
            builder.OpenComponent<EmptyState>(23);
            builder.AddComponentParameter(24, "Title", L["PublicProfile_Unavailable_Title"].Value);
            builder.AddComponentParameter(25, "Description", L["PublicProfile_Unavailable_Body"].Value);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (!_loaded)
        {
            // Stays visible until LoadAsync sets _loaded. That happens even when no user or author
            // is found, in which case the form renders with its default values.
            builder.AddMarkupContent(26, "<div class=\"public-profile-page__loading\" role=\"status\" aria-label=\"Loading\"><div class=\"os-spinner\"></div></div>");
        }
        else
        {
            // The region gives RenderForm its own sequence-number space starting at 0, so its
            // numbers cannot clash with the ones used in this method.
            builder.OpenRegion(27);
            RenderForm(builder);
            builder.CloseRegion();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Puts the success toast and the save error above the form, then the seven sections in a fixed
    /// order, then the submit button.
    /// </summary>
    private void RenderForm(RenderTreeBuilder builder)
    {
        if (_saveSuccess)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "public-profile-page__toast");
            builder.AddAttribute(2, "role", "status");
            builder.AddAttribute(3, "data-testid", "public-profile-save-success");
            builder.AddContent(4, L["PublicProfile_Saved"].Value);
            builder.CloseElement();
        }

        // The error stays visible until the next save attempt clears it.
        if (_saveError is not null)
        {
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "public-profile-page__field-error");
            builder.AddAttribute(7, "role", "alert");
            builder.AddAttribute(8, "data-testid", "public-profile-save-error");
            builder.AddContent(9, _saveError);
            builder.CloseElement();
        }

        builder.OpenElement(10, "form");
        builder.AddAttribute(11, "class", "public-profile-page__form");
        builder.AddAttribute(12, "data-testid", "public-profile-form");
        // Submitting, by button or by Enter in a text input, runs HandleSaveAsync. The following
        // line stops the browser's own form post and page reload.
        builder.AddAttribute(13, "onsubmit", EventCallback.Factory.Create<EventArgs>(this, HandleSaveAsync));
        builder.AddEventPreventDefaultAttribute(14, "onsubmit", true);

        // Resident sections first — Cover + Details above the fold
        RenderCoverSection(builder, 15);
        // Each section receives a single sequence number from this method and opens its own
        // region, so numbering inside a section can be changed without touching the others.
        RenderDetailsSection(builder, 16);
        RenderPrivateFieldsSection(builder, 17);
        RenderSocialLinksSection(builder, 18);
        RenderFavoriteAuthorsSection(builder, 19);
        RenderHighlightsSection(builder, 20);
        RenderFollowingSection(builder, 21);

        builder.OpenElement(22, "button");
        builder.AddAttribute(23, "type", "submit");
        builder.AddAttribute(24, "class", "os-btn os-btn-dark os-btn-block os-btn-lg public-profile-page__save-btn");
        builder.AddAttribute(25, "data-testid", "save-profile");
        // Blazor leaves out a boolean attribute when it is false, so the button is enabled
        // whenever no save is running.
        builder.AddAttribute(26, "disabled", _saving);
        builder.AddContent(27, L["PublicProfile_Save"].Value);
        builder.CloseElement();

        builder.CloseElement();
    }

    // ── Cover image ──────────────────────────────────────
    private void RenderCoverSection(RenderTreeBuilder builder, int sequence)
    {
        // Wraps the section in a region keyed by the caller's sequence number. The numbers inside
        // then restart at 0.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "os-page__section");
        builder.OpenElement(2, "h2");
        builder.AddAttribute(3, "class", "public-profile-page__section-title");
        builder.AddContent(4, L["PublicProfile_CoverTitle"].Value);
        builder.CloseElement();

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "public-profile-page__cover-wrap");
        if (!string.IsNullOrEmpty(_coverUrl))
        {
            builder.OpenElement(7, "img");
            // The stored URL may be relative to the media host, so it is resolved on every render
            // rather than once at load.
            builder.AddAttribute(8, "src", MediaUrlResolver.Resolve(_coverUrl));
            builder.AddAttribute(9, "alt", L["PublicProfile_CoverPreviewAlt"].Value);
            builder.AddAttribute(10, "class", "public-profile-page__cover-preview");
            builder.AddAttribute(11, "data-testid", "public-profile-cover-preview");
            builder.CloseElement();
        }

        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "public-profile-page__cover-actions");
        // The label wraps a hidden InputFile, so clicking the label text opens the browser's file
        // picker.
        builder.OpenElement(14, "label");
        // Appending null to a string adds nothing, so the disabled class is present only during an
        // upload.
        builder.AddAttribute(15, "class", "os-btn os-btn-ghost " + (_coverUploading ? "os-btn-disabled" : null));
        builder.AddContent(16, _coverUploading ? L["PublicProfile_CoverUploading"].Value : L["PublicProfile_ChangeCover"].Value);
        builder.OpenComponent<InputFile>(17);
        // HandleCoverSelectedAsync receives the chosen file. The upload starts as soon as a file
        // is picked, without waiting for the form's save.
        builder.AddComponentParameter(18, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, HandleCoverSelectedAsync));
        // Limits the picker to PNG, JPEG and WebP files. This is a browser filter only, and the
        // handler itself checks just the size.
        builder.AddComponentParameter(19, "accept", "image/png,image/jpeg,image/webp");
        builder.AddComponentParameter(20, "disabled", _coverUploading);
        builder.AddComponentParameter(21, "hidden", true);
        builder.CloseComponent();
        builder.CloseElement();
        // The remove button appears only when a cover exists, so HandleRemoveCoverAsync is
        // reachable only with a non-empty URL.
        if (!string.IsNullOrEmpty(_coverUrl))
        {
            builder.OpenElement(22, "button");
            builder.AddAttribute(23, "type", "button");
            builder.AddAttribute(24, "class", "os-btn os-btn-outline");
            builder.AddAttribute(25, "data-testid", "public-profile-cover-remove");
            // The delete runs at once against the API, independently of the form's save button.
            builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleRemoveCoverAsync));
            builder.AddContent(27, L["PublicProfile_RemoveCover"].Value);
            builder.CloseElement();
        }
        builder.CloseElement();

        // The error sits outside the actions row, so it stays visible below the buttons.
        if (_coverError is not null)
        {
            builder.OpenElement(28, "span");
            builder.AddAttribute(29, "class", "public-profile-page__field-error");
            builder.AddContent(30, _coverError);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    // ── Details card ─────────────────────────────────────
    private void RenderDetailsSection(RenderTreeBuilder builder, int sequence)
    {
        // The five text fields below each get one sequence number inside this region, and
        // RenderDetailField opens a nested region for each.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "os-page__section");
        builder.OpenElement(2, "h2");
        builder.AddAttribute(3, "class", "public-profile-page__section-title");
        builder.AddContent(4, L["PublicProfile_DetailsTitle"].Value);
        builder.CloseElement();

        // Headline
        RenderDetailField(builder, 5, "pp-headline", "PublicProfile_HeadlineLabel", "input", "os-input", "text", null, "120", null,
            "headline-input", _headline, value => _headline = value,
            "headline-visibility", _headlineVisibility, value => _headlineVisibility = value, null);

        // Pronouns
        RenderDetailField(builder, 6, "pp-pronouns", "PublicProfile_PronounsLabel", "input", "os-input", "text", null, "60", null,
            "pronouns-input", _pronouns, value => _pronouns = value,
            "pronouns-visibility", _pronounsVisibility, value => _pronounsVisibility = value, null);

        // About me
        RenderDetailField(builder, 7, "pp-about-me", "PublicProfile_AboutMeLabel", "textarea", "os-input public-profile-page__textarea", null, "4", "2000", null,
            "about-me-input", _aboutMe, value => _aboutMe = value,
            "about-me-visibility", _aboutMeVisibility, value => _aboutMeVisibility = value, null);

        // Website
        RenderDetailField(builder, 8, "pp-website", "PublicProfile_WebsiteLabel", "input", "os-input", "url", null, "300", "https://…",
            "website-input", _websiteUrl, value => _websiteUrl = value,
            "website-visibility", _websiteVisibility, value => _websiteVisibility = value, _websiteError);

        // Spoken languages
        RenderDetailField(builder, 9, "pp-languages", "PublicProfile_SpokenLanguagesLabel", "input", "os-input", "text", null, "200", null,
            "spoken-languages-input", _spokenLanguages, value => _spokenLanguages = value,
            "spoken-languages-visibility", _spokenLanguagesVisibility, value => _spokenLanguagesVisibility = value, null);

        // Closes the section opened at the top of this method.
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Draws one label, an input or textarea, its visibility picker and an optional error. Null
    /// arguments such as type for a textarea or rows for an input are left out of the markup by
    /// Blazor. For example, the about-me call passes element "textarea", no type, rows "4",
    /// maxlength "2000" and no placeholder.
    /// </summary>
    private void RenderDetailField(RenderTreeBuilder builder, int sequence, string inputId, string labelKey,
        string element, string inputClass, string? type, string? rows, string maxLength, string? placeholder,
        string testId, string value, Action<string> setValue,
        string visibilityTestId, ProfileFieldVisibility visibility, Action<ProfileFieldVisibility> setVisibility,
        string? error)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "public-profile-page__field");
        builder.OpenElement(2, "label");
        builder.AddAttribute(3, "class", "os-label");
        builder.AddAttribute(4, "for", inputId);
        // The same localized label is reused below to build the picker's accessible name.
        builder.AddContent(5, L[labelKey].Value);
        builder.CloseElement();

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "public-profile-page__field-row");
        builder.OpenElement(8, element);
        builder.AddAttribute(9, "id", inputId);
        builder.AddAttribute(10, "class", inputClass);
        builder.AddAttribute(11, "type", type);
        builder.AddAttribute(12, "rows", rows);
        builder.AddAttribute(13, "maxlength", maxLength);
        builder.AddAttribute(14, "placeholder", placeholder);
        builder.AddAttribute(15, "data-testid", testId);
        // The value is taken from the caller's argument at render time, so the field shows
        // whatever the backing field holds after load or after a change.
        builder.AddAttribute(16, "value", BindConverter.FormatValue(value));
        // The binder runs on change, which fires on blur or commit rather than on each keystroke.
        // The caller's setter writes the new text into the matching field.
        builder.AddAttribute(17, "onchange", EventCallback.Factory.CreateBinder(this, setValue, value));
        // Marks the value attribute as the one the onchange binding updates, so the renderer keeps
        // the DOM value and the binding in step.
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        // The aria label combines the field's localized label with the visibility template. For
        // example, a "{0} visibility" template with "Headline" gives "Headline visibility".
        RenderVisibilityPicker(builder, 18, visibilityTestId, FieldVisibilityAria(L[labelKey].Value), visibility, setVisibility);
        builder.CloseElement();

        // Only the website call passes a non-null error. The other fields never show this span.
        if (error is not null)
        {
            builder.OpenElement(19, "span");
            builder.AddAttribute(20, "class", "public-profile-page__field-error");
            builder.AddContent(21, error);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseRegion();
    }

    // ── Private fields — Location / Age / Gender / Relationship.
    // Display-only: only the per-field visibility selector is editable.
    private void RenderPrivateFieldsSection(RenderTreeBuilder builder, int sequence)
    {
        // Only the visibility of these four facts can be changed here. Their values are never sent
        // by HandleSaveAsync.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "os-page__section");
        builder.OpenElement(2, "h2");
        builder.AddAttribute(3, "class", "public-profile-page__section-title");
        builder.AddContent(4, L["PublicProfile_PrivateFieldsTitle"].Value);
        builder.CloseElement();
        builder.OpenElement(5, "p");
        builder.AddAttribute(6, "class", "public-profile-page__section-note");
        builder.AddContent(7, L["PublicProfile_PrivateFieldsNote"].Value);
        builder.CloseElement();

        // Each row gets its own nested region number, 8 to 11, inside this section's region.
        RenderPrivateField(builder, 8, "PublicProfile_LocationLabel", "location-value", _location,
            "location-visibility", _locationVisibility, value => _locationVisibility = value);
        // Age is converted to text for display and is governed by the "birthday" visibility key.
        RenderPrivateField(builder, 9, "PublicProfile_AgeLabel", "age-value", _age?.ToString(),
            "birthday-visibility", _birthdayVisibility, value => _birthdayVisibility = value);
        RenderPrivateField(builder, 10, "PublicProfile_GenderLabel", "gender-value", _gender,
            "gender-visibility", _genderVisibility, value => _genderVisibility = value);
        RenderPrivateField(builder, 11, "PublicProfile_RelationshipLabel", "relationship-value", _relationship,
            "relationship-visibility", _relationshipVisibility, value => _relationshipVisibility = value);

        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Uses a span instead of a label element because there is no input to point "for" at. Blank or
    /// whitespace values display the localized "not set" text.
    /// </summary>
    private void RenderPrivateField(RenderTreeBuilder builder, int sequence, string labelKey, string valueTestId, string? value,
        string visibilityTestId, ProfileFieldVisibility visibility, Action<ProfileFieldVisibility> setVisibility)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "public-profile-page__field");
        builder.OpenElement(2, "span");
        builder.AddAttribute(3, "class", "os-label");
        builder.AddContent(4, L[labelKey].Value);
        builder.CloseElement();
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "public-profile-page__field-row");
        builder.OpenElement(7, "span");
        builder.AddAttribute(8, "class", "public-profile-page__readonly-value");
        builder.AddAttribute(9, "data-testid", valueTestId);
        builder.AddContent(10, DisplayOrNotSet(value));
        builder.CloseElement();
        RenderVisibilityPicker(builder, 11, visibilityTestId, FieldVisibilityAria(L[labelKey].Value), visibility, setVisibility);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Hosts ProfileFieldVisibilityPicker. The callback is created with this component as receiver,
    /// so after the setter runs the page re-renders and the picker receives the new Value.
    /// </summary>
    private void RenderVisibilityPicker(RenderTreeBuilder builder, int sequence, string testId, string ariaLabel,
        ProfileFieldVisibility value, Action<ProfileFieldVisibility> setValue)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<ProfileFieldVisibilityPicker>(0);
        builder.AddComponentParameter(1, "TestId", testId);
        builder.AddComponentParameter(2, "AriaLabel", ariaLabel);
        builder.AddComponentParameter(3, "Value", value);
        // The setter only writes a field. Nothing is sent until the form is saved.
        builder.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create(this, setValue));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    // ── Social links (cap 10) ────────────────────────────
    private void RenderSocialLinksSection(RenderTreeBuilder builder, int sequence)
    {
        // Rows are rendered from _socialLinks in list order, followed by either the add row or the
        // cap hint.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "os-page__section");
        builder.AddAttribute(2, "data-testid", "public-profile-social-links");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "public-profile-page__section-header");
        builder.OpenElement(5, "h2");
        builder.AddAttribute(6, "class", "public-profile-page__section-title");
        builder.AddContent(7, L["PublicProfile_SocialLinksTitle"].Value);
        builder.CloseElement();
        // One visibility setting covers the whole list of links.
        RenderVisibilityPicker(builder, 8, "social-links-visibility", L["PublicProfile_SocialLinksVisibilityAria"].Value,
            _socialLinksVisibility, value => _socialLinksVisibility = value);
        builder.CloseElement();
        builder.OpenElement(9, "p");
        builder.AddAttribute(10, "class", "public-profile-page__section-note");
        builder.AddContent(11, L["PublicProfile_SocialLinksHint"].Value);
        builder.CloseElement();

        for (int i = 0; i < _socialLinks.Count; i++)
        {
            // The loop variable is copied so that each remove button's lambda captures its own row
            // index. Otherwise every button would see the loop's final value.
            int index = i;
            var link = _socialLinks[index];
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "public-profile-page__list-row");
            builder.AddAttribute(14, "data-testid", "social-link-row");
            builder.OpenElement(15, "span");
            builder.AddAttribute(16, "class", "public-profile-page__list-row-label");
            // The platform enum is written as its member name.
            builder.AddContent(17, link.Platform);
            builder.CloseElement();
            builder.OpenElement(18, "span");
            builder.AddAttribute(19, "class", "public-profile-page__list-row-value");
            builder.AddContent(20, link.Value);
            builder.CloseElement();
            builder.OpenElement(21, "button");
            builder.AddAttribute(22, "type", "button");
            builder.AddAttribute(23, "class", "os-btn os-btn-outline os-btn-sm");
            builder.AddAttribute(24, "data-testid", "remove-social-link");
            // Removes by position. Because the page re-renders after each click, the indexes
            // always match the current list.
            builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveSocialLink(index)));
            builder.AddContent(26, L["PublicProfile_RemoveSocialLink"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }

        // With 10 links the add row, including any pending validation error, is replaced by the
        // cap hint.
        if (_socialLinks.Count < MaxSocialLinks)
        {
            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "public-profile-page__add-row");

            builder.OpenElement(29, "select");
            builder.AddAttribute(30, "class", "os-input");
            builder.AddAttribute(31, "aria-label", L["PublicProfile_SocialPlatformLabel"].Value);
            builder.AddAttribute(32, "data-testid", "new-social-platform");
            builder.AddAttribute(33, "value", BindConverter.FormatValue(_newSocialPlatform));
            // Blazor's binder parses the selected option's value back into the SocialPlatform
            // enum.
            builder.AddAttribute(34, "onchange", EventCallback.Factory.CreateBinder(this, value => _newSocialPlatform = value, _newSocialPlatform));
            builder.SetUpdatesAttributeName("value");
            // Each enum member becomes an option whose value and text are the member's name,
            // matching what the binder parses.
            foreach (var p in Enum.GetValues<SocialPlatform>())
            {
                builder.OpenElement(35, "option");
                builder.AddAttribute(36, "value", p);
                builder.AddContent(37, p);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(38, "input");
            builder.AddAttribute(39, "class", "os-input");
            builder.AddAttribute(40, "type", "url");
            builder.AddAttribute(41, "aria-label", L["PublicProfile_SocialValueLabel"].Value);
            builder.AddAttribute(42, "placeholder", L["PublicProfile_SocialValuePlaceholder"].Value);
            builder.AddAttribute(43, "data-testid", "new-social-value");
            builder.AddAttribute(44, "value", BindConverter.FormatValue(_newSocialValue));
            // A null from the binder is stored as an empty string, so AddSocialLink can always
            // Trim the value.
            builder.AddAttribute(45, "onchange", EventCallback.Factory.CreateBinder(this, value => _newSocialValue = value ?? string.Empty, _newSocialValue));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();

            builder.OpenElement(46, "button");
            builder.AddAttribute(47, "type", "button");
            builder.AddAttribute(48, "class", "os-btn os-btn-dark");
            builder.AddAttribute(49, "data-testid", "add-social-link");
            // Clicking does not submit the form because the button type is "button".
            builder.AddAttribute(50, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddSocialLink));
            builder.AddContent(51, L["PublicProfile_AddSocialLink"].Value);
            builder.CloseElement();
            builder.CloseElement();

            // The error is shown only while the add row is visible. Once the cap hides the row the
            // message is hidden as well.
            if (_socialLinkError is not null)
            {
                builder.OpenElement(52, "span");
                builder.AddAttribute(53, "class", "public-profile-page__field-error");
                builder.AddContent(54, _socialLinkError);
                builder.CloseElement();
            }
        }
        else
        {
            builder.OpenElement(55, "span");
            builder.AddAttribute(56, "class", "public-profile-page__field-hint");
            builder.AddContent(57, L["PublicProfile_SocialLinksCapReached"].Value);
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseRegion();
    }

    // ── Favorite authors (cap 12 combined) ───────────────
    private void RenderFavoriteAuthorsSection(RenderTreeBuilder builder, int sequence)
    {
        // Lists the current favorites from the display list, then a search box or the cap hint.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "os-page__section");
        builder.AddAttribute(2, "data-testid", "public-profile-favorite-authors");
        builder.OpenElement(3, "h2");
        builder.AddAttribute(4, "class", "public-profile-page__section-title");
        builder.AddContent(5, L["PublicProfile_FavoriteAuthorsTitle"].Value);
        builder.CloseElement();
        builder.OpenElement(6, "p");
        builder.AddAttribute(7, "class", "public-profile-page__section-note");
        builder.AddContent(8, L["PublicProfile_FavoriteAuthorsHint"].Value);
        builder.CloseElement();

        // Since C# 5 a foreach variable is fresh for each iteration, so each lambda below captures
        // its own favorite.
        foreach (var favorite in _favoriteAuthorsDisplay)
        {
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "public-profile-page__list-row");
            builder.AddAttribute(11, "data-testid", "favorite-author-row");
            builder.OpenElement(12, "span");
            builder.AddAttribute(13, "class", "public-profile-page__list-row-label");
            builder.AddContent(14, favorite.Name);
            builder.CloseElement();
            builder.OpenElement(15, "button");
            builder.AddAttribute(16, "type", "button");
            builder.AddAttribute(17, "class", "os-btn os-btn-outline os-btn-sm");
            builder.AddAttribute(18, "data-testid", "remove-favorite-author");
            // Passes both id and kind, because an author and a pen name can share the same number.
            builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveFavoriteAuthor(favorite.Id, favorite.IsPseudonym)));
            builder.AddContent(20, L["PublicProfile_RemoveFavoriteAuthor"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }

        // For example, 11 favorites still shows the search box, but adding one more hides it on
        // the next render.
        if (TotalFavorites < MaxFavorites)
        {
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "public-profile-page__add-row");
            builder.OpenComponent<EntityAutocomplete<AuthorDto>>(23);
            builder.AddComponentParameter(24, "Placeholder", L["PublicProfile_FavoriteAuthorSearchPlaceholder"].Value);
            // The autocomplete calls SearchAuthorsAsync with the typed text and a cancellation
            // token.
            builder.AddComponentParameter(25, "SearchFunc", new Func<string, CancellationToken, Task<IReadOnlyList<AuthorDto>>>(SearchAuthorsAsync));
            // AddFavoriteAuthor runs when the user selects a result. It rechecks the cap and
            // duplicates before adding.
            builder.AddComponentParameter(26, "OnSelected", EventCallback.Factory.Create<AuthorDto>(this, AddFavoriteAuthor));
            builder.AddComponentParameter(27, "TestId", "favorite-author-autocomplete");
            // Each suggestion shows a small avatar and the name, plus a pen-name badge when the
            // result is a pseudonym.
            builder.AddAttribute(28, "OptionTemplate", (RenderFragment<AuthorDto>)(a => option =>
            {
                option.OpenComponent<AuthorAvatar>(29);
                option.AddComponentParameter(30, "Id", a.Id);
                option.AddComponentParameter(31, "AvatarUrl", a.AvatarUrl);
                option.AddComponentParameter(32, "Name", a.Name);
                option.AddComponentParameter(33, "Size", "sm");
                option.CloseComponent();
                option.OpenElement(34, "span");
                option.AddContent(35, a.Name);
                option.CloseElement();
                if (a.IsPseudonym)
                {
                    option.OpenElement(36, "span");
                    option.AddAttribute(37, "class", "public-profile-page__option-badge");
                    option.AddContent(38, L["PublicProfile_PenNameBadge"].Value);
                    option.CloseElement();
                }
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }
        else
        {
            // Shown in place of the search box once the combined count reaches 12.
            builder.OpenElement(39, "span");
            builder.AddAttribute(40, "class", "public-profile-page__field-hint");
            builder.AddContent(41, L["PublicProfile_FavoriteAuthorsCapReached"].Value);
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseRegion();
    }

    // ── Highlights (cap 6) ───────────────────────────────
    private void RenderHighlightsSection(RenderTreeBuilder builder, int sequence)
    {
        // Highlights have their own visibility picker but are saved through a separate API call
        // from the details.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "os-page__section");
        builder.AddAttribute(2, "data-testid", "public-profile-highlights");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "public-profile-page__section-header");
        builder.OpenElement(5, "h2");
        builder.AddAttribute(6, "class", "public-profile-page__section-title");
        builder.AddContent(7, L["PublicProfile_HighlightsTitle"].Value);
        builder.CloseElement();
        RenderVisibilityPicker(builder, 8, "highlights-visibility", L["PublicProfile_HighlightsVisibilityAria"].Value,
            _highlightsVisibility, value => _highlightsVisibility = value);
        builder.CloseElement();
        builder.OpenElement(9, "p");
        builder.AddAttribute(10, "class", "public-profile-page__section-note");
        builder.AddContent(11, L["PublicProfile_HighlightsHint"].Value);
        builder.CloseElement();

        // Iterates by index so that the move and remove buttons can address the same position in
        // both aligned lists.
        for (int i = 0; i < _highlightsDisplay.Count; i++)
        {
            int index = i;
            var highlight = _highlightsDisplay[index];
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "public-profile-page__list-row");
            builder.AddAttribute(14, "data-testid", "highlight-row");
            builder.OpenElement(15, "img");
            builder.AddAttribute(16, "src", MediaUrlResolver.Resolve(highlight.CoverUrl));
            // LC formats its cover alt-text string with the story title as the argument.
            builder.AddAttribute(17, "alt", LC["Component_CoverAlt", highlight.Title].Value);
            builder.AddAttribute(18, "class", "public-profile-page__highlight-cover");
            builder.CloseElement();
            builder.OpenElement(19, "span");
            builder.AddAttribute(20, "class", "public-profile-page__list-row-label");
            builder.AddContent(21, highlight.Title);
            builder.CloseElement();
            builder.OpenElement(22, "button");
            builder.AddAttribute(23, "type", "button");
            builder.AddAttribute(24, "class", "os-btn os-btn-outline os-btn-sm");
            builder.AddAttribute(25, "data-testid", "highlight-move-up");
            // The first row cannot move up and the last cannot move down. A single row has both
            // buttons disabled.
            builder.AddAttribute(26, "disabled", index == 0);
            // A delta of -1 swaps this row with the one above it.
            builder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MoveHighlight(index, -1)));
            builder.AddContent(28, L["PublicProfile_MoveUp"].Value);
            builder.CloseElement();
            builder.OpenElement(29, "button");
            builder.AddAttribute(30, "type", "button");
            builder.AddAttribute(31, "class", "os-btn os-btn-outline os-btn-sm");
            builder.AddAttribute(32, "data-testid", "highlight-move-down");
            builder.AddAttribute(33, "disabled", index == _highlightsDisplay.Count - 1);
            builder.AddAttribute(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MoveHighlight(index, 1)));
            builder.AddContent(35, L["PublicProfile_MoveDown"].Value);
            builder.CloseElement();
            builder.OpenElement(36, "button");
            builder.AddAttribute(37, "type", "button");
            builder.AddAttribute(38, "class", "os-btn os-btn-outline os-btn-sm");
            builder.AddAttribute(39, "data-testid", "remove-highlight");
            builder.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveHighlight(index)));
            builder.AddContent(41, L["PublicProfile_RemoveHighlight"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }

        // For example, with 5 highlights the search stays visible, and after the sixth is added it
        // gives way to the cap hint.
        if (_highlightsDisplay.Count < MaxHighlights)
        {
            builder.OpenElement(42, "div");
            builder.AddAttribute(43, "class", "public-profile-page__add-row");
            builder.OpenComponent<EntityAutocomplete<StoryDto>>(44);
            builder.AddComponentParameter(45, "Placeholder", L["PublicProfile_HighlightSearchPlaceholder"].Value);
            // SearchStoriesForHighlightAsync already leaves out stories that are highlighted.
            builder.AddComponentParameter(46, "SearchFunc", new Func<string, CancellationToken, Task<IReadOnlyList<StoryDto>>>(SearchStoriesForHighlightAsync));
            builder.AddComponentParameter(47, "OnSelected", EventCallback.Factory.Create<StoryDto>(this, AddHighlight));
            builder.AddComponentParameter(48, "TestId", "highlight-autocomplete");
            builder.AddAttribute(49, "OptionTemplate", (RenderFragment<StoryDto>)(s => option =>
            {
                // Each suggestion shows the cover, title and author name so that stories with the
                // same title can be told apart.
                option.OpenElement(50, "img");
                option.AddAttribute(51, "src", MediaUrlResolver.Resolve(s.CoverUrl));
                option.AddAttribute(52, "alt", LC["Component_CoverAlt", s.Title].Value);
                option.AddAttribute(53, "class", "public-profile-page__highlight-cover");
                option.CloseElement();
                option.OpenElement(54, "span");
                option.AddContent(55, s.Title);
                option.CloseElement();
                option.OpenElement(56, "span");
                option.AddAttribute(57, "class", "public-profile-page__option-sub");
                option.AddContent(58, s.AuthorName);
                option.CloseElement();
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }
        else
        {
            // Shown in place of the search box once six highlights are listed.
            builder.OpenElement(59, "span");
            builder.AddAttribute(60, "class", "public-profile-page__field-hint");
            builder.AddContent(61, L["PublicProfile_HighlightsCapReached"].Value);
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseRegion();
    }

    // ── Following list visibility (owner-only control) ───
    private void RenderFollowingSection(RenderTreeBuilder builder, int sequence)
    {
        // Unlike the other fields, this setting is a string rather than a ProfileFieldVisibility
        // value, and it is sent as-is in the details update.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "os-page__section");
        builder.OpenElement(2, "label");
        builder.AddAttribute(3, "class", "os-label");
        builder.AddAttribute(4, "for", "pp-following-visibility");
        builder.AddContent(5, L["PublicProfile_FollowingVisibilityTitle"].Value);
        builder.CloseElement();

        // The three option values "public", "followers" and "me" are the only strings this select
        // can produce.
        builder.OpenElement(6, "select");
        builder.AddAttribute(7, "id", "pp-following-visibility");
        builder.AddAttribute(8, "class", "os-input");
        builder.AddAttribute(9, "data-testid", "following-visibility");
        builder.AddAttribute(10, "value", BindConverter.FormatValue(_followingVisibility));
        // A null from the binder becomes an empty string, never "public".
        builder.AddAttribute(11, "onchange", EventCallback.Factory.CreateBinder(this, value => _followingVisibility = value ?? string.Empty, _followingVisibility));
        builder.SetUpdatesAttributeName("value");
        builder.OpenElement(12, "option");
        builder.AddAttribute(13, "value", "public");
        builder.AddContent(14, L["PublicProfile_FollowingVisibility_Public"].Value);
        builder.CloseElement();
        builder.OpenElement(15, "option");
        builder.AddAttribute(16, "value", "followers");
        builder.AddContent(17, L["PublicProfile_FollowingVisibility_Followers"].Value);
        builder.CloseElement();
        builder.OpenElement(18, "option");
        builder.AddAttribute(19, "value", "me");
        builder.AddContent(20, L["PublicProfile_FollowingVisibility_OnlyMe"].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseRegion();
    }

    // ── Lifecycle ─────────────────────────────────────────────────────
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Loading happens only once, after the first render, so the spinner can appear before any
        // network wait.
        if (!firstRender)
        {
            return;
        }

        // Skip network load entirely for guests and flag-off — keeps the
        // gate/empty-state branches above from firing a doomed fetch first.
        if (!AuthState.IsLoggedIn || !Flags.ProfileEnrichmentEnabled)
        {
            // Lets the page leave the loading state, although for guests and flag-off the earlier
            // branches already take priority over the _loaded check.
            _loaded = true;
            return;
        }

        // Blazor does not re-render on its own after OnAfterRenderAsync, so StateHasChanged is
        // called through InvokeAsync to show the loaded form.
        await LoadAsync();
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Resolves the current user to an author record, then fills every field from the details and
    /// highlights. Each early exit still sets _loaded so the page leaves the spinner.
    /// </summary>
    private async Task LoadAsync()
    {
        var authChecked = AuthState.IsLoggedIn;

        // With no current user the form appears with default values and _authorId keeps its
        // default.
        var user = AuthState.CurrentUser;
        if (user is null)
        {
            _loaded = true;
            return;
        }

        // The author is looked up by the user's Sub claim. With no author record, nothing else is
        // fetched.
        var author = await ApiClient.GetAuthorByUserIdAsync(user.Sub);
        if (author is null)
        {
            _loaded = true;
            return;
        }

        _authorId = author.Id;

        // Both requests are started before either is awaited, so they run at the same time. The
        // awaits after WhenAll only read results that are already complete.
        var detailsTask = ApiClient.GetProfileDetailsAsync(_authorId);
        var highlightsTask = ApiClient.GetAuthorHighlightsAsync(_authorId);
        await Task.WhenAll(detailsTask, highlightsTask);

        var details = await detailsTask;
        // When details are missing the text and visibility fields keep their defaults, but
        // highlights are still loaded below.
        if (details is not null)
        {
            _coverUrl = details.CoverImageUrl;
            _headline = details.Headline ?? string.Empty;
            _pronouns = details.Pronouns ?? string.Empty;
            _aboutMe = details.AboutMe ?? string.Empty;
            _websiteUrl = details.WebsiteUrl ?? string.Empty;
            _spokenLanguages = details.SpokenLanguages ?? string.Empty;
            // ToList makes a new list, so adding or removing links changes this page's list rather
            // than the DTO's collection.
            _socialLinks = details.SocialLinks.ToList();

            _location = details.Location;
            _age = details.Age;
            _gender = details.Gender;
            _relationship = details.Relationship;

            // One list of favorites is split by IsPseudonym into the two id lists that save sends,
            // while the full items are kept for display.
            _favoriteAuthorsDisplay = details.FavoriteAuthors.ToList();
            _favoriteAuthorIds = details.FavoriteAuthors.Where(f => !f.IsPseudonym).Select(f => f.Id).ToList();
            _favoritePseudonymIds = details.FavoriteAuthors.Where(f => f.IsPseudonym).Select(f => f.Id).ToList();

            // A missing map is treated as empty, so every field falls back to OnlyMe and
            // highlights fall back to Public.
            var visibility = details.OwnerVisibility ?? new Dictionary<string, ProfileFieldVisibility>();
            _headlineVisibility = GetVisibility(visibility, "headline");
            _pronounsVisibility = GetVisibility(visibility, "pronouns");
            _aboutMeVisibility = GetVisibility(visibility, "aboutMe");
            _websiteVisibility = GetVisibility(visibility, "website");
            _spokenLanguagesVisibility = GetVisibility(visibility, "spokenLanguages");
            _socialLinksVisibility = GetVisibility(visibility, "socialLinks");
            _locationVisibility = GetVisibility(visibility, "location");
            _birthdayVisibility = GetVisibility(visibility, "birthday");
            _genderVisibility = GetVisibility(visibility, "gender");
            _relationshipVisibility = GetVisibility(visibility, "relationship");
            // Read directly, not through GetVisibility, so that its fallback is Public instead of
            // OnlyMe.
            _highlightsVisibility = visibility.TryGetValue("highlights", out var highlightsSetting) ? highlightsSetting : ProfileFieldVisibility.Public;

            // Keeps only the "interests" entry. Any other key that this form neither edits nor
            // lists here is not sent back on save.
            _passthroughVisibility = visibility
                .Where(kv => kv.Key == "interests")
                .ToDictionary(kv => kv.Key, kv => kv.Value, StringComparer.Ordinal);

            // A missing setting is shown as "public".
            _followingVisibility = details.FollowingListVisibilitySetting ?? "public";
        }

        // Awaited only now, after details are applied, although the request has already finished.
        var highlights = await highlightsTask;
        _highlightsDisplay = highlights.ToList();
        // Ids are taken in the same order as the display list, which sets up the index alignment
        // that move and remove depend on.
        _highlightStoryIds = highlights.Select(h => h.StoryId).ToList();

        // Set last, so the form is not shown until all fields are filled.
        _loaded = true;
    }

    /// <summary>
    /// Returns the stored value for the key, or OnlyMe when the key is absent.
    /// </summary>
    private static ProfileFieldVisibility GetVisibility(IReadOnlyDictionary<string, ProfileFieldVisibility> map, string key)
    {
        return map.TryGetValue(key, out var value) ? value : ProfileFieldVisibility.OnlyMe;
    }

    private string FieldVisibilityAria(string fieldLabel)
    {
        // The localized template's {0} placeholder is filled with the field label.
        return string.Format(L["PublicProfile_FieldVisibilityAria"].Value, fieldLabel);
    }

    private string DisplayOrNotSet(string? value)
    {
        // Whitespace counts as unset. For example, "  " displays the "not set" text.
        return string.IsNullOrWhiteSpace(value) ? L["PublicProfile_NotSet"].Value : value;
    }

    // ── Cover ────────────────────────────────────────────
    private async Task HandleCoverSelectedAsync(InputFileChangeEventArgs e)
    {
        var authChecked = AuthState.IsLoggedIn;
        // A missing file or an upload already in progress ends the handler with no change.
        var file = e.File;
        if (file == null || _coverUploading)
        {
            return;
        }

        // Clears any earlier cover error, including one left by a failed delete.
        _coverError = null;
        // The size is checked before any bytes are read. For example, a 12 MB file sets the
        // too-large error and no upload is made.
        if (file.Size > MaxCoverBytes)
        {
            // The localized string converts implicitly to its text value.
            _coverError = L["PublicProfile_CoverTooLarge"];
            return;
        }

        // The immediate StateHasChanged shows the uploading label and disables the input before
        // the long await.
        _coverUploading = true;
        StateHasChanged();

        try
        {
            authChecked = AuthState.IsLoggedIn;
            // The stream is capped at the same byte limit and disposed when the try block ends.
            await using var stream = file.OpenReadStream(MaxCoverBytes);
            var url = await ApiClient.UploadProfileCoverAsync(
                stream, file.Name, file.ContentType);

            // An empty or null URL from the client is treated as a failed upload.
            if (string.IsNullOrEmpty(url))
            {
                _coverError = L["PublicProfile_CoverError"];
            }
            else
            {
                _coverUrl = url;
            }
        }
        catch
        {
            _coverError = L["PublicProfile_CoverError"];
        }
        finally
        {
            // No explicit re-render is needed here because Blazor re-renders after an
            // EventCallback handler's task completes.
            _coverUploading = false;
        }
    }

    /// <summary>
    /// Deletes the cover on the server at once. Only a true result clears the preview.
    /// </summary>
    private async Task HandleRemoveCoverAsync()
    {
        var authChecked = AuthState.IsLoggedIn;
        // Nothing is changed locally until the server confirms the delete.
        var ok = await ApiClient.DeleteProfileCoverAsync();
        if (ok)
        {
            _coverUrl = null;
        }
        else
        {
            _coverError = L["PublicProfile_CoverError"];
        }
    }

    // ── Social links ────────────────────────────────────────────────
    private void AddSocialLink()
    {
        // Any earlier message disappears as soon as the user tries again.
        _socialLinkError = null;

        // Repeats the render-time cap check so a stale click cannot add an eleventh link.
        if (_socialLinks.Count >= MaxSocialLinks)
        {
            return;
        }

        // The untrimmed input is validated, but the trimmed value is the one stored.
        if (!ProfileUrlValidator.IsAllowed(_newSocialValue))
        {
            _socialLinkError = L["PublicProfile_SocialLinkInvalidUrl"];
            return;
        }

        // The link takes the platform currently selected in the dropdown.
        _socialLinks.Add(new ProfileSocialLinkDto(_newSocialPlatform, _newSocialValue.Trim()));
        // Only the value is cleared. The platform selection is kept for the next add.
        _newSocialValue = string.Empty;
    }

    /// <summary>
    /// Out-of-range indexes are ignored rather than thrown.
    /// </summary>
    private void RemoveSocialLink(int index)
    {
        if (index < 0 || index >= _socialLinks.Count)
        {
            return;
        }

        // Later rows shift up by one, and the next render rebinds each button to its new index.
        _socialLinks.RemoveAt(index);
    }

    // ── Favorite authors (type-aware autocomplete) ─────────────
    private async Task<IReadOnlyList<AuthorDto>> SearchAuthorsAsync(string query, System.Threading.CancellationToken ct)
    {
        var authChecked = AuthState.IsLoggedIn;
        var results = await ApiClient.SearchAsync(query, 8, ct);
        // Drops results that are already favorites, matched on both id and pseudonym flag, so an
        // author stays searchable after the same-numbered pen name is added.
        return results.Authors
            .Where(a => !_favoriteAuthorsDisplay.Any(f => f.Id == a.Id && f.IsPseudonym == a.IsPseudonym))
            .ToList();
    }

    /// <summary>
    /// Updates the display list and the matching id list together, so TotalFavorites and the
    /// rendered rows stay consistent.
    /// </summary>
    private void AddFavoriteAuthor(AuthorDto author)
    {
        if (TotalFavorites >= MaxFavorites)
        {
            return;
        }

        // Rejects a pair that is already present, which protects the id lists from duplicates.
        if (_favoriteAuthorsDisplay.Any(f => f.Id == author.Id && f.IsPseudonym == author.IsPseudonym))
        {
            return;
        }

        // An empty avatar URL is stored as null in the display item.
        _favoriteAuthorsDisplay.Add(new ProfileFavoriteAuthorItemDto(
            author.Id, author.Name, author.Slug, string.IsNullOrEmpty(author.AvatarUrl) ? null : author.AvatarUrl, author.IsPseudonym));

        // The pseudonym flag decides which id list receives the id, which in turn decides which
        // list the save sends it in.
        if (author.IsPseudonym)
        {
            _favoritePseudonymIds.Add(author.Id);
        }
        else
        {
            _favoriteAuthorIds.Add(author.Id);
        }
    }

    /// <summary>
    /// RemoveAll clears every display row with this pair, while List.Remove drops only the first
    /// matching id from the chosen list.
    /// </summary>
    private void RemoveFavoriteAuthor(int id, bool isPseudonym)
    {
        _favoriteAuthorsDisplay.RemoveAll(f => f.Id == id && f.IsPseudonym == isPseudonym);
        if (isPseudonym)
        {
            _favoritePseudonymIds.Remove(id);
        }
        else
        {
            _favoriteAuthorIds.Remove(id);
        }
    }

    // ── Highlights ─────────────────────────────────────────────
    private async Task<IReadOnlyList<StoryDto>> SearchStoriesForHighlightAsync(string query, System.Threading.CancellationToken ct)
    {
        var authChecked = AuthState.IsLoggedIn;
        var results = await ApiClient.SearchAsync(query, 8, ct);
        // Results already present in _highlightStoryIds are left out of the suggestions.
        return results.Stories
            .Where(s => !_highlightStoryIds.Contains(s.Id))
            .ToList();
    }

    /// <summary>
    /// Rechecks the cap and duplicates because a selection may arrive from a stale search list.
    /// </summary>
    private void AddHighlight(StoryDto story)
    {
        if (_highlightsDisplay.Count >= MaxHighlights)
        {
            return;
        }

        if (_highlightStoryIds.Contains(story.Id))
        {
            return;
        }

        // The id and the display item are appended together, so both lists end at the same index.
        _highlightStoryIds.Add(story.Id);
        _highlightsDisplay.Add(new ProfileHighlightDto(
            story.Id,
            story.Title,
            story.Slug,
            story.CoverUrl,
            story.AuthorName,
            story.IsAiGenerated));
    }

    /// <summary>
    /// The same index is removed from both lists, which keeps the story ids aligned with their
    /// display rows.
    /// </summary>
    private void RemoveHighlight(int index)
    {
        if (index < 0 || index >= _highlightsDisplay.Count)
        {
            return;
        }

        _highlightStoryIds.RemoveAt(index);
        _highlightsDisplay.RemoveAt(index);
    }

    /// <summary>
    /// Swaps a row with its neighbour in both lists. For example, index 2 with delta -1 swaps
    /// positions 2 and 1, while index 0 with delta -1 gives -1 and is ignored.
    /// </summary>
    private void MoveHighlight(int index, int delta)
    {
        // The target index is computed first and range-checked separately below.
        var newIndex = index + delta;
        if (index < 0 || index >= _highlightsDisplay.Count)
        {
            return;
        }

        // Prevents a move past either end of the list.
        if (newIndex < 0 || newIndex >= _highlightsDisplay.Count)
        {
            return;
        }

        (_highlightsDisplay[index], _highlightsDisplay[newIndex]) = (_highlightsDisplay[newIndex], _highlightsDisplay[index]);
        (_highlightStoryIds[index], _highlightStoryIds[newIndex]) = (_highlightStoryIds[newIndex], _highlightStoryIds[index]);
    }

    // ── Save ────────────────────────────────────────────────────────
    private async Task HandleSaveAsync()
    {
        var authChecked = AuthState.IsLoggedIn;

        // A second submit while a save is running is ignored.
        if (_saving)
        {
            return;
        }

        _websiteError = null;
        // The website is checked only when non-blank. A failure stops the save before _saving is
        // set and shows the error under the field.
        if (!string.IsNullOrWhiteSpace(_websiteUrl) && !ProfileUrlValidator.IsAllowed(_websiteUrl))
        {
            _websiteError = L["PublicProfile_SocialLinkInvalidUrl"];
            return;
        }

        // Clears the old toast and error and disables the button, and the render happens before
        // any await.
        _saving = true;
        _saveError = null;
        _saveSuccess = false;
        StateHasChanged();

        try
        {
            // Starts from a copy of the pass-through entries, then the indexer entries add or
            // overwrite the eleven keys this form edits, so "interests" survives the save.
            var visibility = new Dictionary<string, ProfileFieldVisibility>(_passthroughVisibility, StringComparer.Ordinal)
            {
                ["headline"] = _headlineVisibility,
                ["pronouns"] = _pronounsVisibility,
                ["aboutMe"] = _aboutMeVisibility,
                ["website"] = _websiteVisibility,
                ["socialLinks"] = _socialLinksVisibility,
                ["spokenLanguages"] = _spokenLanguagesVisibility,
                ["location"] = _locationVisibility,
                ["birthday"] = _birthdayVisibility,
                ["gender"] = _genderVisibility,
                ["relationship"] = _relationshipVisibility,
                ["highlights"] = _highlightsVisibility,
            };

            // Blank text fields are sent as null and the others trimmed. The four private facts
            // are not part of the update.
            var dto = new UpdateProfileDetailsDto(
                NullIfBlank(_headline),
                NullIfBlank(_pronouns),
                NullIfBlank(_aboutMe),
                NullIfBlank(_websiteUrl),
                NullIfBlank(_spokenLanguages),
                _socialLinks,
                _favoriteAuthorIds,
                _favoritePseudonymIds,
                _followingVisibility,
                visibility);

            // Details are saved first and highlights second. The highlights call runs even when
            // the details call failed.
            var detailsOk = await ApiClient.UpdateProfileDetailsAsync(dto);

            authChecked = AuthState.IsLoggedIn;
            var highlightsOk = await ApiClient.SetProfileHighlightsAsync(_highlightStoryIds);

            // A details failure takes priority, so the highlights message appears only when the
            // details call succeeded.
            if (!detailsOk)
            {
                _saveError = L["PublicProfile_SaveError"];
            }
            else if (!highlightsOk)
            {
                _saveError = L["PublicProfile_HighlightsSaveError"];
            }
            else
            {
                // The toast is shown for 1.5 s. _saving stays true during the delay, so the button
                // remains disabled until finally runs.
                _saveSuccess = true;
                StateHasChanged();
                await Task.Delay(1500);
                _saveSuccess = false;
            }
        }
        finally
        {
            // Always resets _saving and re-renders, which also removes the toast after a
            // successful save.
            _saving = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Trims or nulls text for the update. For example, "  Hi  " becomes "Hi", and "   " becomes
    /// null.
    /// </summary>
    private static string? NullIfBlank(string? s) =>
        string.IsNullOrWhiteSpace(s) ? null : s.Trim();
}
