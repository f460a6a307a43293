/*
 * A Blazor page creates or edits an email campaign draft, picks its audience, previews it, and
 * sends or schedules it through the injected API client. Its markup is built by hand in
 * BuildRenderTree rather than from a template. After the first render it loads the lookup lists
 * (lead categories, sent campaigns, attribute catalogs, saved segments) and then, for an existing
 * Id, the campaign itself; the _loading flag holds the form back until that finishes. Inputs write
 * straight into private fields through binders. BuildAudience and BuildRequest turn those fields
 * into request objects and JSON when needed, and ApplyAudience does the reverse for loaded
 * campaigns and saved segments. Test send, schedule and send stay disabled until Id is set, which
 * the first save brings about by navigating to the edit route.
 */
using System.Globalization;
using System.Text.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Pages.Management.Campaigns.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Domain.Campaigns;
using GarreLor.Shared.Configuration;
using GarreLor.Shared.DTOs;
using GarreLor.Shared.DTOs.Campaigns;

namespace GarreLor.App.Shared.Pages.Management.Campaigns;

/// <summary>
/// Create / edit a campaign draft (admin only). Drives the messaging API — drafts list,
/// create, get, update — and the JSON block editor. Campaigns ship only behind
/// <see cref="IFeatureFlags.EmailCampaignsEnabled"/> (an in-page notice otherwise).
/// </summary>
[Route("/management/campaigns/new")]
[Route("/management/campaigns/{Id:int}/edit")]
public partial class Edit : ComponentBase
{
    /// <summary>
    /// Two-letter ISO code of the current UI culture, for example "de" under a de-AT culture. It is
    /// passed to each category's DisplayName when the affinity-category picker is filled.
    /// </summary>
    private static string CurrentLanguage => System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;

    /// <summary>
    /// Web defaults give camelCase names and case-insensitive matching. Content JSON is written and
    /// read with these options, and ParseAudience reads with them too. The case-insensitive
    /// matching lets it read audience JSON that callers wrote with the default PascalCase options.
    /// </summary>
    private static readonly JsonSerializerOptions s_json = new(JsonSerializerDefaults.Web);

    /// <summary>Campaign id when editing an existing draft; <c>null</c> when creating a new one.</summary>
    [Parameter] public int? Id { get; set; }

    /// <summary>
    /// Server calls go through this client. Most callers treat a null or false reply as a failed
    /// call and show a message, and they catch exceptions separately and log them.
    /// </summary>
    [Inject] private IGarreLorApiClient Api { get; set; } = default!;
    /// <summary>
    /// Used here to put the current user's Sub into log entries when a call fails.
    /// </summary>
    [Inject] private IAuthState AuthState { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    /// <summary>
    /// EmailCampaignsEnabled is checked in two places. OnAfterRenderAsync skips all loading when it
    /// is off, and BuildGatedContent shows the disabled notice before any other branch.
    /// </summary>
    [Inject] private IFeatureFlags Flags { get; set; } = default!;
    /// <summary>
    /// Resource keys are looked up by name. LocalizedOptions builds keys by joining a prefix to
    /// each option value, so renaming an option value also needs a matching resource key.
    /// </summary>
    [Inject] private IStringLocalizer<CampaignsResource> L { get; set; } = default!;
    [Inject] private ILogger<Edit> Logger { get; set; } = default!;

    /// <summary>
    /// Draft fields bound to the top section's inputs. BuildRequest trims the name and subject and
    /// sends a blank preheader as null.
    /// </summary>
    private string _name = "";
    private string _subject = "";
    private string _preheader = "";
    /// <summary>
    /// Starts on the "Marketing" value that the From-sender select offers, so a new draft shows a
    /// valid selection.
    /// </summary>
    private string _fromSender = "Marketing";
    /// <summary>
    /// Starts on "en", the first entry of LanguageOptions, so the language select matches on a new
    /// draft.
    /// </summary>
    private string _contentLanguage = "en";
    /// <summary>
    /// A new draft starts with the same single empty text block that ParseContent falls back to, so
    /// BlockEditor has one block to edit from the start.
    /// </summary>
    private CampaignContent _content = new(1,
        [new CampaignBlock { Type = "text", Html = "" }]);
    /// <summary>
    /// Top-level audience filters. Empty strings and false mean no filter: BuildAudience turns them
    /// into null before sending, and ApplyAudience turns nulls back into them.
    /// </summary>
    private string _segLocale = "";
    private bool _segWriterOnly;
    private bool _segPremiumOnly;
    private bool _segNewsletterOnly;
    /// <summary>
    /// Date-only bounds bound in yyyy-MM-dd format; null leaves that side of the range open.
    /// </summary>
    private DateTime? _segSignedUpAfter;
    private DateTime? _segSignedUpBefore;
    // Users include-flag. Default true: existing rows (and new campaigns) include users.
    private bool _segIncludeUsers = true;
    /// <summary>
    /// When true, BuildAudience drops the lead-category filter and the lead-category select is
    /// disabled.
    /// </summary>
    private bool _segIncludeAllLeads;
    // Lead-status slicing — which lead-capture-form category the campaign's leads must belong to.
    private string _segLeadCategoryId = "";
    /// <summary>
    /// Options for the lead-category select, each shown as name plus lead count. Left empty when
    /// loading fails.
    /// </summary>
    private IReadOnlyList<LeadCategoryDto> _leadCategories = [];
    // "Target another campaign" — a source campaign picker plus the engagement slice.
    // Independent of the other filters.
    private string _segSourceCampaignId = "";
    /// <summary>
    /// Holds the engagement option's value as a string. BuildSourceEngagement parses it into
    /// CampaignEngagement, and does so only when a source campaign is chosen.
    /// </summary>
    private string _segSourceEngagement = "Any";
    /// <summary>
    /// A newly saved segment is put at the front of this list; a delete reloads it from the server.
    /// </summary>
    private IReadOnlyList<CampaignSegmentDto> _savedSegments = [];
    /// <summary>
    /// Dialog and busy flags for saving and deleting saved segments. The segment message and its ok
    /// flag show beside the picker, apart from the page-level message.
    /// </summary>
    private bool _showSegmentSave;
    private bool _savingSegment;
    private bool _showSegmentDeleteConfirm;
    private bool _deletingSegment;
    private string? _segmentMessage;
    private bool _segmentMessageOk;
    /// <summary>
    /// Starts true, so the first render shows the loading text until OnAfterRenderAsync has fetched
    /// data and cleared it.
    /// </summary>
    private bool _loading = true;
    /// <summary>
    /// Set by LoadAsync when the campaign is missing, is not a draft, or fails to load. The form is
    /// then replaced by a notice that links to the detail page.
    /// </summary>
    private bool _readOnly;
    /// <summary>
    /// Count state: a number shows while _countResult has a value, otherwise a failure note shows
    /// when _countFailed is set. A null reply or an exception clears the number and sets the
    /// failure flag.
    /// </summary>
    private bool _counting;
    private int? _countResult;
    private bool _countFailed;
    /// <summary>
    /// Busy flags for the four main actions. _busy combines them so the action buttons are disabled
    /// while any one of them runs.
    /// </summary>
    private bool _saving;
    private bool _sendingTest;
    private bool _sending;
    private bool _showSendConfirm;
    /// <summary>
    /// Status line shared by load, save, test send and send. _messageOk picks the ok or err CSS
    /// class. In read-only mode this text replaces the default notice.
    /// </summary>
    private string? _message;
    private bool _messageOk;
    // Last test-send's per-recipient results. Null until the admin runs a test send;
    // cleared on each new run.
    private IReadOnlyList<CampaignTestSendOutcomeDto>? _testResults;
    /// <summary>
    /// _scheduleAt is a local wall-clock time from the datetime-local input. _scheduleMessage holds
    /// validation or failure text shown inside the schedule dialog.
    /// </summary>
    private bool _showScheduleDialog;
    private bool _scheduling;
    private DateTime? _scheduleAt;
    private string? _scheduleMessage;

    // preview pane
    private bool _previewing;
    /// <summary>
    /// Set when the last preview call returned null or threw; it hides the empty-preview hint.
    /// </summary>
    private bool _previewFailed;
    /// <summary>
    /// HTML put into the iframe's srcdoc. While null, the empty hint shows unless the last refresh
    /// failed.
    /// </summary>
    private string? _previewHtml;
    // Preview viewport — desktop renders the email at its natural width, mobile clamps the
    // srcdoc iframe to the standard phone width. CSS-only via the `is-mobile` flags on the
    // preview-wrap.
    private bool _previewMobile;

    /// <summary>
    /// Gmail and most webmail clients clip HTML bodies past ~102 KB; the admin can otherwise
    /// build campaigns that look fine in the in-app iframe but get truncated in inbox, so the
    /// preview flags anything larger before they hit send.
    /// </summary>
    private const int GmailClipBytes = 102 * 1024;
    /// <summary>
    /// Set when the last preview's UTF-8 size is above GmailClipBytes (102 × 1024 = 104,448 bytes).
    /// _previewSizeKb holds the rounded size in KB for the warning text.
    /// </summary>
    private bool _previewTooLarge;
    private int _previewSizeKb;

    /// <summary>
    /// Counting and previewing are not part of this. The audience count and the preview can
    /// therefore run while a save or send is in progress, and the reverse also holds.
    /// </summary>
    private bool _busy => _saving || _sendingTest || _sending || _scheduling;

    // Comma- or newline-separated test recipient emails.
    private string _testRecipientsInput = "";

    /// <summary>
    /// Loads the form's data once, after the first render.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Loading runs only after the first render, so the page first paints its loading text.
        // Later renders, including the ones the loads below trigger, return here.
        if (!firstRender)
        {
            return;
        }

        // With the feature off nothing is fetched. StateHasChanged is needed because finishing
        // OnAfterRenderAsync does not re-render the component by itself.
        if (!Flags.EmailCampaignsEnabled)
        {
            _loading = false;
            StateHasChanged();
            return;
        }

        // Segmenting data up front: lead-status slicing + the target-campaign dropdown both
        // need these for the edit form to be usable on load.
        await LoadLeadCategoriesAsync();
        // The lookups run one after another, and each one catches its own failure. A failed lookup
        // leaves an empty list without stopping the campaign load that follows.
        await LoadSourceCampaignsAsync();
        await LoadAttributeCatalogsAsync();
        await LoadSavedSegmentsAsync();

        // A new campaign has nothing more to load, so the form renders with the field defaults.
        if (!Id.HasValue)
        {
            _loading = false;
            StateHasChanged();
            return;
        }

        // LoadAsync runs after the lookups, so the pickers already hold their options when the
        // loaded audience sets their selected values. It clears _loading itself.
        await LoadAsync(Id.Value);
    }

    /// <summary>
    /// Maps the form fields to a new audience DTO on each call. Checkboxes send true or null, so an
    /// unticked box adds no filter. Blank strings become null, and country and city are trimmed.
    /// The lead category is dropped while all leads are included; otherwise it is read with
    /// int.Parse, since its value comes from the select's option ids. The user-side filters are
    /// sent even while Include users is off, with IncludeUsers carried beside them.
    /// </summary>
    private GarreLor.Shared.DTOs.Campaigns.AudienceDefinitionDto BuildAudience() => new()
    {
        Locale = string.IsNullOrWhiteSpace(_segLocale) ? null : _segLocale,
        WriterOnly = _segWriterOnly ? true : null,
        PremiumOnly = _segPremiumOnly ? true : null,
        NewsletterOptedIn = _segNewsletterOnly ? true : null,
        SignedUpAfter = _segSignedUpAfter,
        SignedUpBefore = _segSignedUpBefore,
        IncludeUsers = _segIncludeUsers,
        IncludeAllLeads = _segIncludeAllLeads,
        LeadCategoryId = !_segIncludeAllLeads && !string.IsNullOrWhiteSpace(_segLeadCategoryId)
            ? int.Parse(_segLeadCategoryId) : null,
        Gender = string.IsNullOrWhiteSpace(_segGender) ? null : _segGender,
        MaritalStatus = string.IsNullOrWhiteSpace(_segMaritalStatus) ? null : _segMaritalStatus,
        Country = string.IsNullOrWhiteSpace(_segCountry) ? null : _segCountry.Trim(),
        City = string.IsNullOrWhiteSpace(_segCity) ? null : _segCity.Trim(),
        MinAge = _segMinAge,
        MaxAge = _segMaxAge,
        ProfessionGroupId = ParseCatalogId(_segProfessionGroupId),
        MusicGenreId = ParseCatalogId(_segMusicGenreId),
        HobbyCategoryId = ParseCatalogId(_segHobbyCategoryId),
        AffinityCategoryId = ParseCatalogId(_segAffinityCategoryId),
        MinAffinityScore = _segMinAffinityScore,
        MinStoryCount = _segMinStoryCount,
        MinFollowerCount = _segMinFollowerCount,
        SourceCampaignId = ParseCatalogId(_segSourceCampaignId),
        SourceEngagement = BuildSourceEngagement(),
        // OR-groups; an empty list collapses to null.
        OrGroups = BuildOrGroups(),
    };

    /// <summary>
    /// Yields an engagement only when the source campaign id parses as an integer and the stored
    /// string names a CampaignEngagement value, matched case-insensitively. With source "" the
    /// result is null whatever the engagement string says, and an unparseable engagement string
    /// also gives null.
    /// </summary>
    private CampaignEngagement? BuildSourceEngagement() =>
        ParseCatalogId(_segSourceCampaignId).HasValue
            && Enum.TryParse(_segSourceEngagement, true, out CampaignEngagement engagement)
                ? engagement
                : null;

    /// <summary>
    /// Snapshot of currently-defined OR-groups stripped of any group with no filters;
    /// <c>null</c> when none are left.
    /// </summary>
    private IReadOnlyList<AudienceDefinitionDto>? BuildOrGroups()
    {
        // A group counts only if HasAnyFilter finds one of its listed fields set, so a freshly
        // added, untouched group is left out of the audience.
        var populated = _orGroups.Where(HasAnyFilter).ToList();
        // An empty result becomes null rather than an empty list, so an audience with no populated
        // OR-group carries no OrGroups value.
        return populated.Count == 0 ? null : populated;
    }

    /// <summary>
    /// True when the group sets at least one of the filters that <see cref="AudienceGroupFields"/>
    /// edits; a group left at its defaults matches everyone and is no filter at all.
    /// </summary>
    private static bool HasAnyFilter(AudienceDefinitionDto g) =>
        !string.IsNullOrWhiteSpace(g.Locale)
        || g.WriterOnly == true
        || g.PremiumOnly == true
        || g.NewsletterOptedIn == true
        || g.FavoriteCategoryId.HasValue
        || g.SignedUpAfter.HasValue
        || g.SignedUpBefore.HasValue
        || !string.IsNullOrWhiteSpace(g.Gender)
        || !string.IsNullOrWhiteSpace(g.MaritalStatus)
        || !string.IsNullOrWhiteSpace(g.Country)
        || !string.IsNullOrWhiteSpace(g.City)
        || g.MinAge.HasValue
        || g.MaxAge.HasValue
        || g.ProfessionGroupId.HasValue
        || g.MusicGenreId.HasValue
        || g.HobbyCategoryId.HasValue
        || g.AffinityCategoryId.HasValue
        || g.MinAffinityScore.HasValue
        || g.MinStoryCount.HasValue
        || g.MinFollowerCount.HasValue
        || g.ExcludeAfterIgnoredPrompts.HasValue
        || g.IgnoredPromptCoolOffDays.HasValue
        || g.OrGroups is { Count: > 0 };

    /// <summary>
    /// Blank gives null, digits give the number, and anything else gives null: "" → null, "12" →
    /// 12, "abc" → null. It serves the catalog pickers and the source campaign, where the empty
    /// option means no filter.
    /// </summary>
    private static int? ParseCatalogId(string? value) =>
        string.IsNullOrWhiteSpace(value) ? null : int.TryParse(value, out var id) ? id : null;

    /// <summary>
    /// Value of the saved-segment select as a string. Empty means no segment is chosen, and the
    /// delete button is then disabled.
    /// </summary>
    private string _selectedSegmentId = "";
    /// <summary>
    /// Name typed in the save-segment dialog. It is trimmed before saving, and the confirm button
    /// stays disabled while it is blank.
    /// </summary>
    private string _segmentSaveName = "";
    /// <summary>
    /// Reverses BuildAudience: nulls become empty strings or false, and numeric ids become strings
    /// so they match the select option values. Every filter field is overwritten, so applying a
    /// segment replaces the whole filter state, not only the fields the segment sets.
    /// </summary>
    private void ApplyAudience(AudienceDefinitionDto a)
    {
        _segLocale = a.Locale ?? "";
        _segWriterOnly = a.WriterOnly == true;
        _segPremiumOnly = a.PremiumOnly == true;
        _segNewsletterOnly = a.NewsletterOptedIn == true;
        _segSignedUpAfter = a.SignedUpAfter;
        _segSignedUpBefore = a.SignedUpBefore;
        // These two are copied as they are into plain booleans, unlike the nullable flags above,
        // which map null to false.
        _segIncludeUsers = a.IncludeUsers;
        _segIncludeAllLeads = a.IncludeAllLeads;
        _segLeadCategoryId = a.LeadCategoryId?.ToString() ?? "";
        _segGender = a.Gender ?? "";
        _segMaritalStatus = a.MaritalStatus ?? "";
        _segCountry = a.Country ?? "";
        _segCity = a.City ?? "";
        _segMinAge = a.MinAge;
        _segMaxAge = a.MaxAge;
        _segProfessionGroupId = a.ProfessionGroupId?.ToString() ?? "";
        _segMusicGenreId = a.MusicGenreId?.ToString() ?? "";
        _segHobbyCategoryId = a.HobbyCategoryId?.ToString() ?? "";
        _segAffinityCategoryId = a.AffinityCategoryId?.ToString() ?? "";
        _segMinAffinityScore = a.MinAffinityScore;
        _segMinStoryCount = a.MinStoryCount;
        _segMinFollowerCount = a.MinFollowerCount;
        _segSourceCampaignId = a.SourceCampaignId?.ToString() ?? "";
        // A missing engagement becomes the name of the enum's default value, and the engagement
        // select shows that option. BuildSourceEngagement ignores it while no source campaign is
        // set.
        _segSourceEngagement = a.SourceEngagement.GetValueOrDefault().ToString();
        // Replace, never append — applying a saved segment while an existing one is loaded must not stack.
        _orGroups = a.OrGroups?.ToList() ?? [];
    }

    /// <summary>
    /// A failure is logged as a warning and leaves the picker empty. This runs at start-up and
    /// again after a delete.
    /// </summary>
    private async Task LoadSavedSegmentsAsync()
    {
        _ = AuthState.IsLoggedIn;
        try
        {
            _savedSegments = await Api.ListCampaignSegmentsAsync();
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Campaign edit saved-segment load failed sub={Sub}", AuthState.CurrentUser?.Sub);
            _savedSegments = [];
        }
    }

    /// <summary>
    /// Choosing a segment overwrites the filters and recounts. Choosing the placeholder clears the
    /// selection and the status text but leaves the current filters in place.
    /// </summary>
    private async Task OnSavedSegmentChanged(ChangeEventArgs e)
    {
        _selectedSegmentId = e.Value?.ToString() ?? "";
        _segmentMessage = null;
        if (string.IsNullOrEmpty(_selectedSegmentId))
        {
            return;
        }

        // Ids are compared as strings because the select reports its value as text.
        var segment = _savedSegments.FirstOrDefault(s => s.Id.ToString() == _selectedSegmentId);
        if (segment is null)
        {
            return;
        }

        // Unreadable AudienceJson parses to an empty definition, which resets every filter to its
        // default.
        ApplyAudience(ParseAudience(segment.AudienceJson));
        await RefreshCountAsync();
    }

    /// <summary>
    /// Opens the save dialog with a blank name and clears any earlier segment status text.
    /// </summary>
    private void ShowSegmentSave()
    {
        _segmentSaveName = "";
        _segmentMessage = null;
        _showSegmentSave = true;
    }

    /// <summary>
    /// Saves the current filters as a named segment, then selects it in the picker.
    /// </summary>
    private async Task ConfirmSegmentSaveAsync()
    {
        var name = _segmentSaveName.Trim();
        // A blank name returns before any state changes, matching the disabled confirm button.
        if (string.IsNullOrWhiteSpace(name))
        {
            return;
        }

        _ = AuthState.IsLoggedIn;
        _savingSegment = true;
        _segmentMessage = null;
        StateHasChanged();
        try
        {
            // The second argument is passed as null. The audience is serialized with default
            // options, giving PascalCase names, and ParseAudience reads them back through the web
            // options' case-insensitive matching.
            var request = new SaveCampaignSegmentRequest(name, null, JsonSerializer.Serialize(BuildAudience()));
            var saved = await Api.CreateCampaignSegmentAsync(request);
            // A null reply is reported as a duplicate name. The dialog stays open so the name can
            // be changed.
            if (saved is null)
            {
                _segmentMessage = L["Segment_SaveDuplicate"];
                _segmentMessageOk = false;
                return;
            }

            // The new segment goes to the front of the list and becomes the selected one, without
            // a reload from the server.
            _savedSegments = [saved, .. _savedSegments];
            _selectedSegmentId = saved.Id.ToString();
            _segmentMessage = L["Segment_Saved"];
            _segmentMessageOk = true;
            _showSegmentSave = false;
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Campaign segment save failed sub={Sub}", AuthState.CurrentUser?.Sub);
            _segmentMessage = L["Msg_SaveFailed"];
            _segmentMessageOk = false;
        }
        finally
        {
            _savingSegment = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Opens the delete confirmation only when a segment is selected.
    /// </summary>
    private void ShowSegmentDeleteConfirm()
    {
        if (string.IsNullOrEmpty(_selectedSegmentId))
        {
            return;
        }

        _showSegmentDeleteConfirm = true;
    }

    private async Task ConfirmSegmentDeleteAsync()
    {
        // A missing or non-numeric selection just closes the dialog without calling the server.
        if (string.IsNullOrEmpty(_selectedSegmentId) || !int.TryParse(_selectedSegmentId, out var id))
        {
            _showSegmentDeleteConfirm = false;
            return;
        }

        _ = AuthState.IsLoggedIn;
        _deletingSegment = true;
        StateHasChanged();
        try
        {
            await Api.DeleteCampaignSegmentAsync(id);
            // After a delete the selection is cleared and the list is reloaded. The filters the
            // segment applied stay on the form.
            _selectedSegmentId = "";
            await LoadSavedSegmentsAsync();
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Campaign segment delete failed id={Id} sub={Sub}", id, AuthState.CurrentUser?.Sub);
            // Delete failures reuse the save-failed text. The dialog closes in finally on success
            // and on failure.
            _segmentMessage = L["Msg_SaveFailed"];
            _segmentMessageOk = false;
        }
        finally
        {
            _deletingSegment = false;
            _showSegmentDeleteConfirm = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Fetches one campaign and fills the form only if it is a draft. In every other case it leaves
    /// the page read-only.
    /// </summary>
    private async Task LoadAsync(int id)
    {
        _ = AuthState.IsLoggedIn;
        _loading = true;
        StateHasChanged();
        try
        {
            var campaign = await Api.GetCampaignAsync(id);
            // A missing campaign and a non-draft one both turn read-only without setting a
            // message, so the default read-only notice shows.
            if (campaign is null)
            {
                _readOnly = true;
                return;
            }

            // Status is compared against "Draft" case-insensitively. Any other status keeps the
            // page read-only.
            if (!string.Equals(campaign.Status, "Draft", StringComparison.OrdinalIgnoreCase))
            {
                _readOnly = true;
                return;
            }

            _name = campaign.Name;
            _subject = campaign.Subject;
            _preheader = campaign.PreheaderText ?? "";
            _fromSender = campaign.FromSender;
            _contentLanguage = campaign.ContentLanguage;
            // ParseContent and ParseAudience catch bad JSON themselves, so a malformed stored
            // value yields defaults instead of reaching the failure path below.
            _content = ParseContent(campaign.ContentJson);
            ApplyAudience(ParseAudience(campaign.AudienceJson));
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Campaign edit load failed id={Id} sub={Sub}", id, AuthState.CurrentUser?.Sub);
            // The failure text shows inside the read-only notice in place of its default wording.
            _message = L["LoadFailed"];
            _messageOk = false;
            _readOnly = true;
        }
        finally
        {
            _loading = false;
            StateHasChanged();
        }
    }


    /// <summary>
    /// Sent campaigns offered as audience sources, newest id first; filled by
    /// LoadSourceCampaignsAsync.
    /// </summary>
    private IReadOnlyList<CampaignSummaryDto> _sourceCampaigns = [];
    // Residential demographics.
    private string _segGender = "";
    /// <summary>
    /// Gender and marital status hold option values from the fixed lists in BuildAudienceSection.
    /// Country and city are free text, trimmed when sent.
    /// </summary>
    private string _segMaritalStatus = "";
    private string _segCountry = "";
    private string _segCity = "";
    // Integer range — empty = no bound.
    private int? _segMinAge;
    private int? _segMaxAge;
    // Interests.
    private string _segProfessionGroupId = "";
    /// <summary>
    /// Selected catalog ids are held as strings to match option values; ParseCatalogId turns them
    /// back into numbers.
    /// </summary>
    private string _segMusicGenreId = "";
    private string _segHobbyCategoryId = "";
    private string _segAffinityCategoryId = "";
    /// <summary>
    /// Catalog lists shared by the top-level pickers and every OR-group editor; empty when their
    /// load failed.
    /// </summary>
    private IReadOnlyList<CatalogItemDto> _professionGroups = [];
    private IReadOnlyList<CatalogItemDto> _musicGenres = [];
    private IReadOnlyList<CatalogItemDto> _hobbies = [];
    private IReadOnlyList<CategoryDto> _categories = [];

    // null = no affinity bound.
    private double? _segMinAffinityScore;

    // Engagement — user-tier only, same story as affinity.
    private int? _segMinStoryCount;
    /// <summary>
    /// Entered through number inputs with min 0 and the default step.
    /// </summary>
    private int? _segMinFollowerCount;

    // OR composition — top-level filters AND together; an OR-group is its own filter-bundle.
    // The campaign's audience is (top-level filters) AND (OR-group₁ OR OR-group₂ OR …).
    private List<AudienceDefinitionDto> _orGroups = [];
    /// <summary>
    /// Adds an empty group and recounts. BuildOrGroups leaves the empty group out until a filter is
    /// set in it, so the count does not change yet.
    /// </summary>
    private async Task AddOrGroupAsync()
    {
        _orGroups.Add(new AudienceDefinitionDto());
        await RefreshCountAsync();
    }

    /// <summary>
    /// Out-of-range indexes are ignored. Otherwise the group is removed and later groups shift
    /// down, so their labels renumber on the next render.
    /// </summary>
    private async Task RemoveOrGroupAsync(int index)
    {
        if (index < 0 || index >= _orGroups.Count)
        {
            return;
        }

        _orGroups.RemoveAt(index);
        await RefreshCountAsync();
    }

    /// <summary>
    /// Called from AudienceGroupFields' ValueChanged and only stores the group. The recount comes
    /// from that component's separate OnChanged callback.
    /// </summary>
    private void OnOrGroupChanged(int index, AudienceDefinitionDto group)
    {
        if (index >= 0 && index < _orGroups.Count)
        {
            _orGroups[index] = group;
        }
    }

    /// <summary>
    /// Arguments follow SaveCampaignRequest's positional order: name, subject, preheader, sender,
    /// language, content JSON, audience JSON. Content uses the web options, and the audience uses
    /// the defaults.
    /// </summary>
    private SaveCampaignRequest BuildRequest() => new(
        _name.Trim(),
        _subject.Trim(),
        string.IsNullOrWhiteSpace(_preheader) ? null : _preheader.Trim(),
        _fromSender,
        _contentLanguage,
        JsonSerializer.Serialize(_content, s_json),
        JsonSerializer.Serialize(BuildAudience()));

    /// <summary>
    /// Lead categories for lead-status slicing. Failure is non-fatal (the form just shows an
    /// empty list).
    /// </summary>
    private async Task LoadLeadCategoriesAsync()
    {
        _ = AuthState.IsLoggedIn;
        try
        {
            // Failure here is logged as an error rather than a warning; the list is then left
            // empty.
            _leadCategories = await Api.ListLeadCategoriesAsync();
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Campaign edit lead-category load failed sub={Sub}", AuthState.CurrentUser?.Sub);
            _leadCategories = [];
        }
    }

    /// <summary>
    /// Sent campaigns usable as a "target another campaign" source — those with a sent count,
    /// excluding the one being edited (targeting yourself is meaningless).
    /// </summary>
    private async Task LoadSourceCampaignsAsync()
    {
        _ = AuthState.IsLoggedIn;
        try
        {
            // A null list is treated as empty.
            var all = await Api.ListCampaignsAsync() ?? [];
            // Campaigns with no sends, and the one being edited, are left out. For a new campaign
            // Id is null, so the id check excludes nothing. Example: ids 3, 9, 5 with sent counts
            // 10, 0, 4 while editing 5 leaves only 3.
            _sourceCampaigns = all
                .Where(c => c.SentCount > 0 && c.Id != Id)
                .OrderByDescending(c => c.Id)
                .ToList();
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Campaign edit source-campaign load failed sub={Sub}", AuthState.CurrentUser?.Sub);
            _sourceCampaigns = [];
        }
    }

    /// <summary>
    /// Loads the attribute pickers' catalog data. Each call is independent so one failed
    /// category type can't blank the others — the admin always sees the working pickers and
    /// the empty one renders placeholder-only.
    /// </summary>
    private async Task LoadAttributeCatalogsAsync()
    {
        _ = AuthState.IsLoggedIn;
        try
        {
            _professionGroups = await Api.GetProfessionGroupsAsync();
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Campaign edit profession-group load failed sub={Sub}", AuthState.CurrentUser?.Sub);
            _professionGroups = [];
        }

        try
        {
            _musicGenres = await Api.GetMusicGenresAsync();
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Campaign edit music-genre load failed sub={Sub}", AuthState.CurrentUser?.Sub);
            _musicGenres = [];
        }

        try
        {
            _hobbies = await Api.GetHobbiesAsync();
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Campaign edit hobby load failed sub={Sub}", AuthState.CurrentUser?.Sub);
            _hobbies = [];
        }

        try
        {
            // Categories feed the affinity-category picker and the OR-group editors.
            _categories = await Api.GetCategoriesAsync();
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Campaign edit category load failed sub={Sub}", AuthState.CurrentUser?.Sub);
            _categories = [];
        }
    }

    /// <summary>
    /// Counts the audience built from the current fields. It runs from the refresh button, on
    /// choosing a saved segment, on adding or removing an OR-group, and on an OR-group's OnChanged.
    /// Top-level field edits do not call it, so the shown count can lag behind them until
    /// refreshed.
    /// </summary>
    private async Task RefreshCountAsync()
    {
        _ = AuthState.IsLoggedIn;
        _counting = true;
        _countFailed = false;
        StateHasChanged();
        try
        {
            AudienceCountDto? result = await Api.CountCampaignAudienceAsync(BuildAudience());
            _countResult = result?.Count;
            // A null reply counts as failure and clears the number, so the failure note shows
            // instead of a stale count.
            _countFailed = result is null;
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Campaign audience count failed sub={Sub}", AuthState.CurrentUser?.Sub);
            _countFailed = true;
            _countResult = null;
        }
        finally
        {
            _counting = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Creates when Id is null and updates otherwise, sending the whole form on each save.
    /// </summary>
    private async Task SaveDraftAsync()
    {
        _ = AuthState.IsLoggedIn;
        _saving = true;
        _message = null;
        StateHasChanged();
        try
        {
            SaveCampaignRequest request = BuildRequest();
            CampaignDetailDto? saved = Id is null
                ? await Api.CreateCampaignAsync(request)
                : await Api.UpdateCampaignAsync(Id.Value, request);
            // A null reply from create or update is shown as a save failure, and the page stays
            // where it is.
            if (saved is null)
            {
                _message = L["Msg_SaveFailed"];
                _messageOk = false;
                return;
            }

            _message = L["Msg_Saved"];
            _messageOk = true;
            // After the first create the page moves to the edit route for the new id. That route
            // supplies Id, so later saves update, and the test, schedule and send buttons are
            // enabled.
            if (Id is null)
            {
                Navigation.NavigateTo($"/management/campaigns/{saved.Id}/edit");
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Campaign save failed id={Id} sub={Sub}", Id, AuthState.CurrentUser?.Sub);
            _message = L["Msg_SaveFailed"];
            _messageOk = false;
        }
        finally
        {
            _saving = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Sends the saved draft to the listed test recipients. The response is a per-recipient
    /// outcome list rendered from <see cref="_testResults"/>.
    /// </summary>
    private async Task SendTestAsync()
    {
        _ = AuthState.IsLoggedIn;
        // Test sends need a stored campaign. The button is disabled without Id, and this check
        // repeats that rule inside the handler.
        if (Id is null)
        {
            _message = L["Msg_SaveBeforeTest"];
            _messageOk = false;
            return;
        }

        _sendingTest = true;
        _message = null;
        // Old results are cleared first, so a failed run shows no rows left from an earlier run.
        _testResults = null;
        StateHasChanged();
        try
        {
            // Null rather than an empty list is sent when the box holds no usable entry.
            IReadOnlyList<string>? recipients = ParseTestRecipients(_testRecipientsInput);
            CampaignSendTestResultDto? result = await Api.SendCampaignTestAsync(Id.Value, recipients);
            if (result is null)
            {
                _message = L["Msg_TestFailed"];
                _messageOk = false;
                return;
            }

            // Per-recipient outcomes replace the list rendered under the recipients box.
            _testResults = result.Results;
            _message = L["Msg_TestSent"];
            _messageOk = true;
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Campaign send-test failed id={Id} sub={Sub}", Id, AuthState.CurrentUser?.Sub);
            _message = L["Msg_TestFailed"];
            _messageOk = false;
        }
        finally
        {
            _sendingTest = false;
            StateHasChanged();
        }
    }

    private static IReadOnlyList<string>? ParseTestRecipients(string? input)
    {
        if (string.IsNullOrWhiteSpace(input))
        {
            return null;
        }

        var emails = input
            .Split([',', '\n', '\r'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Where(s => !string.IsNullOrWhiteSpace(s))
            .ToList();
        return emails.Count > 0 ? emails : null;
    }

    /// <summary>
    /// Localized one-word label for a per-recipient outcome — surfaced in the test-send
    /// results list the admin sees after a test run.
    /// </summary>
    private string OutcomeLabel(CampaignTestRecipientOutcome outcome) => outcome switch
    {
        CampaignTestRecipientOutcome.Sent => L["SendTest_OutcomeSent"].Value,
        CampaignTestRecipientOutcome.SkippedSuppressed => L["SendTest_OutcomeSkippedSuppressed"].Value,
        CampaignTestRecipientOutcome.Failed => L["SendTest_OutcomeFailed"].Value,
        _ => outcome.ToString(),
    };

    /// <summary>
    /// Renders the in-memory draft via the server's preview endpoint and measures the
    /// resulting HTML against the Gmail clipping limit.
    /// </summary>
    private async Task RefreshPreviewAsync()
    {
        // Builds the request from the in-memory fields, so unsaved edits are previewed and no Id
        // is needed. The campaign name and the audience are not part of it.
        _ = AuthState.IsLoggedIn;
        _previewing = true;
        _previewFailed = false;
        StateHasChanged();
        try
        {
            var request = new CampaignPreviewRequest(
                _subject.Trim(),
                string.IsNullOrWhiteSpace(_preheader) ? null : _preheader.Trim(),
                _fromSender,
                _contentLanguage,
                JsonSerializer.Serialize(_content, s_json));
            CampaignPreviewDto? preview = await Api.PreviewCampaignAsync(request);
            if (preview is null)
            {
                _previewFailed = true;
                _previewHtml = null;
                _previewTooLarge = false;
                return;
            }

            _previewHtml = preview.Html;
            // Size is the UTF-8 byte count, not the character count, so non-ASCII text weighs more
            // than one byte per character.
            var bytes = System.Text.Encoding.UTF8.GetByteCount(preview.Html ?? string.Empty);
            // Example: 110,000 bytes → 107.4 → 107 KB, and being above 104,448 bytes it sets the
            // warning. 100,000 bytes → 97.66 → 98 KB with no warning. Math.Round rounds exact
            // halves to the even number.
            _previewSizeKb = (int)Math.Round(bytes / 1024.0);
            _previewTooLarge = bytes > GmailClipBytes;
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Campaign preview failed id={Id} sub={Sub}", Id, AuthState.CurrentUser?.Sub);
            _previewFailed = true;
            _previewHtml = null;
        }
        finally
        {
            _previewing = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Only opens the dialog. The page re-renders afterwards because Click creates the callback
    /// with this page as receiver.
    /// </summary>
    private void ShowSendConfirm() => _showSendConfirm = true;

    private async Task ConfirmSendAsync()
    {
        if (Id is null)
        {
            return;
        }

        _ = AuthState.IsLoggedIn;
        _sending = true;
        StateHasChanged();
        try
        {
            var ok = await Api.SendCampaignAsync(Id.Value);
            // The dialog closes whatever the reply. On success the page moves to the campaign's
            // detail route; otherwise the failure shows in the page message.
            _showSendConfirm = false;
            if (ok)
            {
                Navigation.NavigateTo($"/management/campaigns/{Id.Value}");
            }
            else
            {
                _message = L["Msg_SendFailed"];
                _messageOk = false;
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Campaign send failed id={Id} sub={Sub}", Id, AuthState.CurrentUser?.Sub);
            _message = L["Msg_SendFailed"];
            _messageOk = false;
            _showSendConfirm = false;
        }
        finally
        {
            _sending = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Opens the schedule dialog with a default time and clears any earlier message.
    /// </summary>
    private void ShowScheduleDialog()
    {
        _scheduleMessage = null;
        // Default to one hour from now to avoid an accidental immediate fire.
        _scheduleAt = DateTime.Now.AddHours(1);
        // Drops seconds and fractions so the value fits a minute picker: 14:37:52.4 plus one hour
        // becomes 15:37:00. Building a new DateTime from parts also leaves its Kind unspecified.
        _scheduleAt = new DateTime(_scheduleAt.Value.Year, _scheduleAt.Value.Month, _scheduleAt.Value.Day, _scheduleAt.Value.Hour, _scheduleAt.Value.Minute, 0);
        _showScheduleDialog = true;
    }

    private async Task ConfirmScheduleAsync()
    {
        if (Id is null)
        {
            return;
        }

        // The time is checked against the local clock before any call. A missing, current or past
        // time keeps the dialog open with a hint.
        if (!_scheduleAt.HasValue || _scheduleAt.Value <= DateTime.Now)
        {
            _scheduleMessage = L["Schedule_PickFuture"];
            return;
        }

        _ = AuthState.IsLoggedIn;
        _scheduling = true;
        _scheduleMessage = null;
        StateHasChanged();
        try
        {
            // The picked local wall-clock value is passed as it stands.
            var ok = await Api.ScheduleCampaignAsync(Id.Value, _scheduleAt.Value);
            if (ok)
            {
                // On success the dialog closes and the page moves to the detail route. On a false
                // reply the dialog stays open with its message.
                _showScheduleDialog = false;
                Navigation.NavigateTo($"/management/campaigns/{Id.Value}");
            }
            else
            {
                _scheduleMessage = L["Schedule_Failed"];
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Campaign schedule failed id={Id} sub={Sub}", Id, AuthState.CurrentUser?.Sub);
            _scheduleMessage = L["Schedule_Failed"];
        }
        finally
        {
            _scheduling = false;
            StateHasChanged();
        }
    }

    /// <summary>Parses the stored content JSON, falling back to a single empty text block.</summary>
    private static CampaignContent ParseContent(string contentJson)
    {
        // Blank JSON skips parsing and goes straight to the fallback.
        if (!string.IsNullOrWhiteSpace(contentJson))
        {
            try
            {
                CampaignContent? parsed = JsonSerializer.Deserialize<CampaignContent>(contentJson, s_json);
                // A parsed object with no blocks also falls back, so a loaded draft always has a
                // block to edit. Any exception in here, including one from reading Blocks, ends at
                // the fallback too.
                if (parsed is not null && parsed.Blocks.Count > 0)
                {
                    return parsed;
                }
            }
            catch
            {
                // fall through to the default empty text block
            }
        }

        return new CampaignContent(1, [new CampaignBlock { Type = "text", Html = "" }]);
    }

    /// <summary>
    /// Parses a campaign's stored audience JSON into an <see cref="AudienceDefinitionDto"/>,
    /// falling back to an empty filter set on empty or malformed input.
    /// </summary>
    private static AudienceDefinitionDto ParseAudience(string audienceJson)
    {
        if (string.IsNullOrWhiteSpace(audienceJson))
        {
            return new AudienceDefinitionDto();
        }

        try
        {
            // A JSON null literal deserializes to null and also yields the empty definition.
            return JsonSerializer.Deserialize<AudienceDefinitionDto>(audienceJson, s_json) ?? new AudienceDefinitionDto();
        }
        catch
        {
            return new AudienceDefinitionDto();
        }
    }

    /// <summary>
    /// Inline icon markup added with AddMarkupContent, so it is inserted as raw markup rather than
    /// escaped text.
    /// </summary>
    private const string BackArrowSvg = """<svg xmlns="http://www.w3.org/2000/svg" width="20" height="20" viewBox="0 0 24 24" fill="none" stroke="currentColor" stroke-width="2.5" stroke-linecap="round" stroke-linejoin="round" aria-hidden="true"><path d="M19 12H5M12 5l-7 7 7 7"></path></svg>""";

    /// <summary>
    /// Icon for the saved-segment delete button, inserted the same way as the back arrow.
    /// </summary>
    private const string TrashSvg = """<svg xmlns="http://www.w3.org/2000/svg" width="18" height="18" viewBox="0 0 24 24" fill="none" stroke="currentColor" stroke-width="2" stroke-linecap="round" stroke-linejoin="round" aria-hidden="true"><path d="M3 6h18M8 6V4a2 2 0 0 1 2-2h4a2 2 0 0 1 2 2v2m3 0v14a2 2 0 0 1-2 2H7a2 2 0 0 1-2-2V6"></path><line x1="10" y1="11" x2="10" y2="17"></line><line x1="14" y1="11" x2="14" y2="17"></line></svg>""";

    /// <summary>
    /// The heading depends on whether Id is set; it serves both the browser title and the h1.
    /// </summary>
    private string PageHeading => Id.HasValue ? L["Edit_TitleEdit"] : L["Edit_TitleNew"];

    /// <summary>
    /// The page title gets the heading plus a fixed suffix. All page content goes to AuthGate as
    /// its ChildContent, along with a policy name and a test id for its denied state.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddComponentParameter(1, "ChildContent", (RenderFragment)(title =>
        {
            title.AddContent(0, PageHeading);
            title.AddContent(1, " — GarreLor");
        }));
        builder.CloseComponent();

        builder.OpenComponent<AuthGate>(2);
        builder.AddComponentParameter(3, "Policy", "Marketing.Manage");
        builder.AddComponentParameter(4, "DeniedTestId", "management-gate-denied");
        builder.AddComponentParameter(5, "ChildContent", (RenderFragment)BuildGatedContent);
        builder.CloseComponent();
    }

    /// <summary>
    /// Branch order matters. The feature flag is checked before loading, so with the feature off
    /// the loading text never shows; read-only is checked before the form.
    /// </summary>
    private void BuildGatedContent(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "campaign-edit os-page");
        builder.AddAttribute(2, "data-testid", "management-campaign-edit-page");

        builder.OpenElement(3, "header");
        builder.AddAttribute(4, "class", "campaign-edit__header");
        builder.OpenElement(5, "button");
        builder.AddAttribute(6, "class", "os-page__back-btn");
        builder.AddAttribute(7, "type", "button");
        // The back button goes to the campaign list without saving.
        builder.AddAttribute(8, "onclick", Click(() => Navigation.NavigateTo("/management/campaigns")));
        builder.AddAttribute(9, "aria-label", L["Edit_BackToList"].Value);
        builder.AddMarkupContent(10, BackArrowSvg);
        builder.CloseElement();
        AddText(builder, 11, "h1", "campaign-edit__title", PageHeading);
        builder.CloseElement();

        if (!Flags.EmailCampaignsEnabled)
        {
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "campaign-edit__notice");
            AddText(builder, 14, "h2", "campaign-edit__notice-title", L["Disabled_Title"]);
            AddText(builder, 15, "p", null, L["Disabled_Body"]);
            builder.CloseElement();
        }
        else if (_loading)
        {
            AddText(builder, 16, "p", "campaign-edit__loading", L["Loading"]);
        }
        else if (_readOnly)
        {
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "campaign-edit__notice");
            builder.AddAttribute(19, "data-testid", "campaign-edit-readonly");
            // _message holds the load-failure text when loading threw; otherwise the default
            // read-only text shows.
            AddText(builder, 20, "p", null, _message ?? L["Edit_ReadOnlyNotice"]);
            builder.OpenElement(21, "a");
            builder.AddAttribute(22, "class", "os-btn os-btn-outline");
            // _readOnly is set only inside LoadAsync, which runs with an Id, so this link carries
            // an id.
            builder.AddAttribute(23, "href", $"/management/campaigns/{Id}");
            builder.AddContent(24, L["Edit_ViewDetail"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            // Regions give each builder helper its own sequence numbers, so a helper can start at
            // 0 without clashing with this method's numbers.
            builder.OpenRegion(25);
            BuildForm(builder);
            builder.CloseRegion();
        }

        builder.CloseElement();

        // Dialogs render after the page div and outside the branches above. They appear only when
        // form actions have set their show flags.
        builder.OpenRegion(26);
        BuildDialogs(builder);
        builder.CloseRegion();
    }

    private void BuildForm(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "campaign-edit__form");

        builder.OpenElement(2, "section");
        builder.AddAttribute(3, "class", "campaign-edit__section");
        // Each field helper takes its own sequence number and a data-testid, and writes back
        // through the lambda setter on change.
        AddTextField(builder, 4, L["Field_Name"], "campaign-name", _name, value => _name = value, hint: L["Field_Name_Hint"]);
        AddTextField(builder, 5, L["Field_Subject"], "campaign-subject", _subject, value => _subject = value);
        AddTextField(builder, 6, L["Field_Preheader"], "campaign-preheader", _preheader, value => _preheader = value, hint: L["Field_Preheader_Hint"]);
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "campaign-edit__row");
        AddSelectField(builder, 9, L["Field_FromSender"], "campaign-from-sender", _fromSender, value => _fromSender = value, false,
            LocalizedOptions("Sender_", "Marketing", "Notifications"));
        AddSelectField(builder, 10, L["Field_Language"], "campaign-language", _contentLanguage, value => _contentLanguage = value, false,
            LanguageOptions());
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(11, "section");
        builder.AddAttribute(12, "class", "campaign-edit__section");
        AddText(builder, 13, "h2", "campaign-edit__section-title", L["Field_Content"]);
        builder.OpenComponent<BlockEditor>(14);
        // BlockEditor gets the content object and writes a new one back through ValueChanged.
        // Nothing here recounts or refreshes the preview.
        builder.AddComponentParameter(15, "Value", _content);
        builder.AddComponentParameter(16, "ValueChanged", EventCallback.Factory.Create<CampaignContent>(this, value => _content = value));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenRegion(17);
        BuildPreviewSection(builder);
        builder.CloseRegion();

        builder.OpenRegion(18);
        BuildAudienceSection(builder);
        builder.CloseRegion();

        builder.OpenElement(19, "label");
        builder.AddAttribute(20, "class", "campaign-edit__field");
        AddText(builder, 21, "span", "campaign-edit__label", L["SendTest_RecipientsLabel"]);
        builder.OpenElement(22, "textarea");
        builder.AddAttribute(23, "class", "os-input campaign-edit__textarea campaign-edit__test-recipients-input");
        builder.AddAttribute(24, "placeholder", L["SendTest_RecipientsPlaceholder"].Value);
        builder.AddAttribute(25, "data-testid", "campaign-send-test-recipients");
        // The textarea uses the same binder pattern as the other fields: the value is formatted
        // for display, onchange writes it back, and SetUpdatesAttributeName tells the renderer
        // that onchange changes value.
        builder.AddAttribute(26, "value", BindConverter.FormatValue(_testRecipientsInput));
        builder.AddAttribute(27, "onchange", EventCallback.Factory.CreateBinder(this, value => _testRecipientsInput = value, _testRecipientsInput));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        if (_message is not null)
        {
            // The ok flag picks the CSS modifier, so one paragraph serves both success and error
            // text.
            AddText(builder, 28, "p", "campaign-edit__message " + (_messageOk ? "ok" : "err"), _message, "campaign-message");
        }

        if (_testResults is not null)
        {
            builder.OpenElement(29, "ul");
            builder.AddAttribute(30, "class", "campaign-edit__test-results");
            builder.AddAttribute(31, "data-testid", "campaign-send-test-result");
            foreach (var result in _testResults)
            {
                builder.OpenElement(32, "li");
                builder.AddAttribute(33, "class", "campaign-edit__test-results-row");
                builder.AddAttribute(34, "data-testid", "campaign-send-test-result-row");
                AddText(builder, 35, "span", "campaign-edit__test-results-email", result.Email);
                // The outcome name, lowercased, becomes a CSS modifier. For example
                // SkippedSuppressed gives campaign-edit__test-results-outcome--skippedsuppressed.
                AddText(builder, 36, "span",
                    "campaign-edit__test-results-outcome campaign-edit__test-results-outcome--" + result.Outcome.ToString().ToLowerInvariant(),
                    OutcomeLabel(result.Outcome));
                if (!string.IsNullOrWhiteSpace(result.Detail))
                {
                    AddText(builder, 37, "span", "campaign-edit__test-results-detail", result.Detail);
                }

                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.OpenElement(38, "div");
        builder.AddAttribute(39, "class", "campaign-edit__actions");
        // Save stays available without Id because it creates the campaign; the other three also
        // need Id. All four are disabled while any action runs.
        AddButton(builder, 40, "os-btn os-btn-primary", Click(SaveDraftAsync),
            _saving ? L["Btn_Saving"] : L["Btn_SaveDraft"], _busy, "campaign-save");
        AddButton(builder, 41, "os-btn os-btn-outline", Click(SendTestAsync),
            _sendingTest ? L["Btn_SendingTest"] : L["Btn_SendTest"], _busy || !Id.HasValue, "campaign-send-test");
        AddButton(builder, 42, "os-btn os-btn-outline", Click(ShowScheduleDialog),
            L["Btn_Schedule"], _busy || !Id.HasValue, "campaign-schedule");
        AddButton(builder, 43, "os-btn os-btn-danger", Click(ShowSendConfirm),
            _sending ? L["Btn_Sending"] : L["Btn_Send"], _busy || !Id.HasValue, "campaign-send");
        builder.CloseElement();

        builder.CloseElement();
    }

    private void BuildPreviewSection(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "campaign-edit__section");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "campaign-edit__count-row");
        AddText(builder, 4, "h2", "campaign-edit__section-title", L["Preview_Heading"]);
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "campaign-edit__preview-modes");
        builder.AddAttribute(7, "role", "group");
        builder.AddAttribute(8, "aria-label", L["Preview_Heading"].Value);
        AddPreviewModeButton(builder, 9, false, "campaign-preview-desktop", L["Preview_ViewDesktop"]);
        AddPreviewModeButton(builder, 10, true, "campaign-preview-mobile", L["Preview_ViewMobile"]);
        builder.CloseElement();
        // The refresh button is disabled only while a preview is loading.
        AddButton(builder, 11, "os-btn os-btn-outline", Click(RefreshPreviewAsync),
            _previewing ? L["Preview_Refreshing"] : L["Preview_Refresh"], _previewing, "campaign-refresh-preview");
        builder.CloseElement();

        if (_previewFailed)
        {
            AddText(builder, 12, "span", "campaign-edit__count campaign-edit__count--err", L["Preview_Failed"]);
        }

        // The size warning can show alongside the frame; the rounded KB are formatted with N0, for
        // example 1,234.
        if (_previewTooLarge)
        {
            AddText(builder, 13, "span", "campaign-edit__count campaign-edit__count--err",
                string.Format(L["Preview_SizeWarning"].Value, _previewSizeKb.ToString("N0")), "campaign-preview-size-warning");
        }

        if (_previewHtml is not null)
        {
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "campaign-edit__preview-wrap " + (_previewMobile ? "is-mobile" : "is-desktop"));
            builder.OpenElement(16, "iframe");
            builder.AddAttribute(17, "class", "campaign-edit__preview-frame");
            builder.AddAttribute(18, "title", L["Preview_Heading"].Value);
            // srcdoc renders the server's HTML as the iframe's own document.
            builder.AddAttribute(19, "srcdoc", _previewHtml);
            builder.AddAttribute(20, "data-testid", "campaign-preview-frame");
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (!_previewFailed)
        {
            // With no HTML and no failure, the empty hint shows; after a failure only the failure
            // note shows.
            AddText(builder, 21, "p", "campaign-edit__hint", L["Preview_Empty"]);
        }

        builder.CloseElement();
    }

    private void AddPreviewModeButton(RenderTreeBuilder builder, int sequence, bool mobile, string testId, string text)
    {
        // The button whose mode matches _previewMobile gets the active class and aria-pressed
        // true. Clicking flips only the flag; the HTML stays and only the wrapper class changes.
        var active = _previewMobile == mobile;
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        // When inactive, the null right-hand side leaves a trailing space in the class string.
        builder.AddAttribute(2, "class", "os-btn os-btn-outline " + (active ? "os-btn-active" : null));
        builder.AddAttribute(3, "aria-pressed", active.ToString().ToLowerInvariant());
        builder.AddAttribute(4, "onclick", Click(() => _previewMobile = mobile));
        builder.AddAttribute(5, "data-testid", testId);
        builder.AddContent(6, text);
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void BuildAudienceSection(RenderTreeBuilder builder)
    {
        // Disables the user-side inputs while users are excluded. Their values are kept and
        // BuildAudience still sends them.
        var usersOff = !_segIncludeUsers;

        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "campaign-edit__section");
        AddText(builder, 2, "h2", "campaign-edit__section-title", L["Segment_Heading"]);

        builder.OpenRegion(3);
        BuildSavedSegmentRow(builder);
        builder.CloseRegion();

        AddText(builder, 4, "h3", "campaign-edit__subsection-title", L["Segment_UsersHeading"]);
        AddCheckbox(builder, 5, L["Segment_IncludeUsers"], "campaign-seg-include-users", _segIncludeUsers, value => _segIncludeUsers = value);

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "campaign-edit__subgroup " + (_segIncludeUsers ? null : "is-disabled"));
        AddSelectField(builder, 8, L["Segment_Locale"], "campaign-seg-locale", _segLocale, value => _segLocale = value, usersOff,
            [("", L["Segment_Locale_Any"].Value), .. LanguageOptions()]);
        AddCheckbox(builder, 9, L["Segment_WriterOnly"], "campaign-seg-writer", _segWriterOnly, value => _segWriterOnly = value, usersOff);
        AddCheckbox(builder, 10, L["Segment_PremiumOnly"], "campaign-seg-premium", _segPremiumOnly, value => _segPremiumOnly = value, usersOff);
        AddCheckbox(builder, 11, L["Segment_NewsletterOnly"], "campaign-seg-newsletter", _segNewsletterOnly, value => _segNewsletterOnly = value, usersOff);

        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "campaign-edit__row");
        AddDateField(builder, 14, L["Segment_SignedUpAfter"], "campaign-seg-after", _segSignedUpAfter, value => _segSignedUpAfter = value, usersOff);
        AddDateField(builder, 15, L["Segment_SignedUpBefore"], "campaign-seg-before", _segSignedUpBefore, value => _segSignedUpBefore = value, usersOff);
        builder.CloseElement();

        AddText(builder, 16, "h4", "campaign-edit__subgroup-title", L["Segment_DemographicsHeading"]);
        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "campaign-edit__row");
        AddSelectField(builder, 19, L["Segment_Gender"], "campaign-seg-gender", _segGender, value => _segGender = value, usersOff,
            [("", L["Segment_Gender_Any"].Value), .. LocalizedOptions("Segment_Gender_", "Female", "Male", "NonBinary", "PreferNotToSay")]);
        AddSelectField(builder, 20, L["Segment_MaritalStatus"], "campaign-seg-marital", _segMaritalStatus, value => _segMaritalStatus = value, usersOff,
            [("", L["Segment_MaritalStatus_Any"].Value), .. LocalizedOptions("Segment_MaritalStatus_",
                "Single", "InARelationship", "Engaged", "Married", "InACivilPartnership",
                "Separated", "Divorced", "Widowed", "ItsComplicated", "PreferNotToSay")]);
        builder.CloseElement();

        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "campaign-edit__row");
        AddTextField(builder, 23, L["Segment_Country"], "campaign-seg-country", _segCountry, value => _segCountry = value, usersOff);
        AddTextField(builder, 24, L["Segment_City"], "campaign-seg-city", _segCity, value => _segCity = value, usersOff);
        builder.CloseElement();

        builder.OpenElement(25, "div");
        builder.AddAttribute(26, "class", "campaign-edit__row");
        AddNumberField(builder, 27, L["Segment_MinAge"], "campaign-seg-min-age", _segMinAge, value => _segMinAge = value, usersOff);
        AddNumberField(builder, 28, L["Segment_MaxAge"], "campaign-seg-max-age", _segMaxAge, value => _segMaxAge = value, usersOff);
        builder.CloseElement();

        AddText(builder, 29, "h4", "campaign-edit__subgroup-title", L["Segment_InterestsHeading"]);
        AddSelectField(builder, 30, L["Segment_Profession"], "campaign-seg-profession", _segProfessionGroupId, value => _segProfessionGroupId = value, usersOff,
            [("", L["Segment_Profession_Any"].Value), .. _professionGroups.Select(p => (p.Id.ToString(), p.Name))]);
        AddSelectField(builder, 31, L["Segment_MusicGenre"], "campaign-seg-music", _segMusicGenreId, value => _segMusicGenreId = value, usersOff,
            [("", L["Segment_MusicGenre_Any"].Value), .. _musicGenres.Select(g => (g.Id.ToString(), g.Name))]);
        AddSelectField(builder, 32, L["Segment_Hobby"], "campaign-seg-hobby", _segHobbyCategoryId, value => _segHobbyCategoryId = value, usersOff,
            [("", L["Segment_Hobby_Any"].Value), .. _hobbies.Select(h => (h.Id.ToString(), h.Name))]);

        builder.OpenElement(33, "div");
        builder.AddAttribute(34, "class", "campaign-edit__row");
        AddSelectField(builder, 35, L["Segment_AffinityCategory"], "campaign-seg-affinity-category", _segAffinityCategoryId, value => _segAffinityCategoryId = value, usersOff,
            [("", L["Segment_AffinityCategory_Any"].Value), .. _categories.Select(c => (c.Id.ToString(), c.DisplayName(CurrentLanguage)))]);
        // Step 0.1 lets the affinity score take one decimal; the other number inputs keep the
        // default step.
        AddNumberField(builder, 36, L["Segment_MinAffinityScore"], "campaign-seg-min-affinity", _segMinAffinityScore, value => _segMinAffinityScore = value, usersOff, "0.1");
        builder.CloseElement();

        AddText(builder, 37, "h4", "campaign-edit__subgroup-title", L["Segment_ActivityHeading"]);
        builder.OpenElement(38, "div");
        builder.AddAttribute(39, "class", "campaign-edit__row");
        AddNumberField(builder, 40, L["Segment_MinStoryCount"], "campaign-seg-min-stories", _segMinStoryCount, value => _segMinStoryCount = value, usersOff);
        AddNumberField(builder, 41, L["Segment_MinFollowerCount"], "campaign-seg-min-followers", _segMinFollowerCount, value => _segMinFollowerCount = value, usersOff);
        builder.CloseElement();
        builder.CloseElement();

        AddText(builder, 42, "h3", "campaign-edit__subsection-title", L["Segment_OrHeading"]);
        AddText(builder, 43, "span", "campaign-edit__hint", L["Segment_OrHelper"]);

        builder.OpenRegion(44);
        BuildOrGroupEditors(builder);
        builder.CloseRegion();

        AddText(builder, 45, "h3", "campaign-edit__subsection-title", L["Segment_LeadsHeading"]);
        // Lead inputs are not tied to the users switch. The category select is disabled while all
        // leads are included.
        AddCheckbox(builder, 46, L["Segment_IncludeAllLeads"], "campaign-seg-include-all-leads", _segIncludeAllLeads, value => _segIncludeAllLeads = value);
        AddSelectField(builder, 47, L["Segment_LeadCategory"], "campaign-seg-lead-category", _segLeadCategoryId, value => _segLeadCategoryId = value, _segIncludeAllLeads,
            [("", L["Segment_LeadCategory_Any"].Value), .. _leadCategories.Select(c => (c.Id.ToString(), $"{c.Name} ({c.LeadCount})"))]);
        AddText(builder, 48, "span", "campaign-edit__hint", L["Segment_LeadsHelper"]);

        AddText(builder, 49, "h3", "campaign-edit__subsection-title", L["Segment_SourceCampaignHeading"]);
        // The source campaign select is not disabled by any switch. The engagement select is
        // disabled until a source is chosen.
        AddSelectField(builder, 50, L["Segment_SourceCampaign"], "campaign-seg-source-campaign", _segSourceCampaignId, value => _segSourceCampaignId = value, false,
            [("", L["Segment_SourceCampaign_None"].Value), .. _sourceCampaigns.Select(c => (c.Id.ToString(), $"{c.Name} ({c.SentCount})"))]);
        AddSelectField(builder, 51, L["Segment_SourceEngagement"], "campaign-seg-source-engagement", _segSourceEngagement, value => _segSourceEngagement = value,
            string.IsNullOrWhiteSpace(_segSourceCampaignId),
            LocalizedOptions("Segment_SourceEngagement_", "Any", "NotOpened", "OpenedNotClicked", "Clicked"));
        AddText(builder, 52, "span", "campaign-edit__hint", L["Segment_SourceCampaignHelper"]);

        builder.OpenElement(53, "div");
        builder.AddAttribute(54, "class", "campaign-edit__count-row");
        AddButton(builder, 55, "os-btn os-btn-outline", Click(RefreshCountAsync),
            _counting ? L["Segment_Counting"] : L["Segment_RefreshCount"], _counting, "campaign-refresh-count");
        // The count shows with N0 formatting when present. Otherwise the failure note appears only
        // after a failed count.
        if (_countResult.HasValue)
        {
            AddText(builder, 56, "span", "campaign-edit__count",
                string.Format(L["Segment_CountResult"].Value, _countResult.Value.ToString("N0")), "campaign-count");
        }
        else if (_countFailed)
        {
            AddText(builder, 57, "span", "campaign-edit__count campaign-edit__count--err", L["Segment_CountFailed"]);
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    private void BuildSavedSegmentRow(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "campaign-edit__saved-row");

        builder.OpenElement(2, "label");
        builder.AddAttribute(3, "class", "campaign-edit__field campaign-edit__saved-select");
        AddText(builder, 4, "span", "campaign-edit__label", L["Segment_SavedHeading"]);
        builder.OpenElement(5, "select");
        builder.AddAttribute(6, "class", "os-input");
        // The select's value is set directly, without SetUpdatesAttributeName, and
        // OnSavedSegmentChanged writes _selectedSegmentId itself.
        builder.AddAttribute(7, "value", _selectedSegmentId);
        builder.AddAttribute(8, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnSavedSegmentChanged));
        builder.AddAttribute(9, "data-testid", "campaign-seg-saved-select");
        builder.OpenElement(10, "option");
        builder.AddAttribute(11, "value", "");
        builder.AddContent(12, L["Segment_SavedSelectPlaceholder"].Value);
        builder.CloseElement();
        foreach (var segment in _savedSegments)
        {
            builder.OpenElement(13, "option");
            builder.AddAttribute(14, "value", segment.Id);
            builder.AddContent(15, segment.Name);
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(16, "button");
        builder.AddAttribute(17, "type", "button");
        builder.AddAttribute(18, "class", "os-btn os-btn-outline campaign-edit__saved-delete");
        builder.AddAttribute(19, "onclick", Click(ShowSegmentDeleteConfirm));
        // Delete is disabled while no segment is selected, matching the guard in
        // ShowSegmentDeleteConfirm.
        builder.AddAttribute(20, "disabled", string.IsNullOrEmpty(_selectedSegmentId));
        builder.AddAttribute(21, "aria-label", L["Segment_Delete"].Value);
        builder.AddAttribute(22, "data-tooltip", L["Segment_Delete"].Value);
        builder.AddAttribute(23, "data-testid", "campaign-seg-delete");
        builder.AddMarkupContent(24, TrashSvg);
        builder.CloseElement();

        AddButton(builder, 25, "os-btn os-btn-outline", Click(ShowSegmentSave), L["Segment_SaveAs"], false, "campaign-seg-save-as");
        builder.CloseElement();

        if (_segmentMessage is not null)
        {
            AddText(builder, 26, "span", "campaign-edit__count " + (_segmentMessageOk ? null : "campaign-edit__count--err"),
                _segmentMessage, "campaign-seg-message");
        }
    }

    private void BuildOrGroupEditors(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "campaign-edit__or-groups " + (_segIncludeUsers ? null : "is-disabled"));
        for (var i = 0; i < _orGroups.Count; i++)
        {
            // Copies the loop variable so each remove and change callback keeps its own index.
            // Capturing i directly would give every closure the final loop count.
            var index = i;
            AddText(builder, 2, "div", "campaign-edit__or-divider", L["Segment_OrDivider"]);
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "campaign-edit__or-group");
            builder.AddAttribute(5, "data-testid", "campaign-seg-or-group");
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "campaign-edit__or-group-head");
            AddText(builder, 8, "span", "campaign-edit__or-group-label",
                string.Format(L["Segment_OrGroupLabel"].Value, (index + 1).ToString()));
            // Remove and add buttons are disabled while users are excluded, matching the
            // is-disabled class on the container.
            AddButton(builder, 9, "os-btn os-btn-outline", Click(() => RemoveOrGroupAsync(index)),
                L["Segment_OrRemoveGroup"], !_segIncludeUsers, "campaign-seg-or-remove");
            builder.CloseElement();
            builder.OpenComponent<AudienceGroupFields>(10);
            builder.AddComponentParameter(11, "Value", _orGroups[index]);
            builder.AddComponentParameter(12, "ValueChanged", EventCallback.Factory.Create<AudienceDefinitionDto>(this, group => OnOrGroupChanged(index, group)));
            builder.AddComponentParameter(13, "ProfessionGroups", _professionGroups);
            builder.AddComponentParameter(14, "MusicGenres", _musicGenres);
            builder.AddComponentParameter(15, "Hobbies", _hobbies);
            builder.AddComponentParameter(16, "Categories", _categories);
            builder.AddComponentParameter(17, "OnChanged", EventCallback.Factory.Create(this, RefreshCountAsync));
            builder.CloseComponent();
            builder.CloseElement();
        }

        AddButton(builder, 18, "os-btn os-btn-outline campaign-edit__or-add", Click(AddOrGroupAsync),
            L["Segment_OrAddGroup"], !_segIncludeUsers, "campaign-seg-or-add");
        builder.CloseElement();
    }

    /// <summary>
    /// Each dialog has its own region number, so showing one does not disturb the others' sequence
    /// numbers.
    /// </summary>
    private void BuildDialogs(RenderTreeBuilder builder)
    {
        if (_showSegmentSave)
        {
            AddDialog(builder, 0, "seg-save-dialog-title", L["Segment_SaveAs"], body =>
            {
                AddTextField(body, 0, L["Segment_SaveName"], "campaign-seg-save-name", _segmentSaveName, value => _segmentSaveName = value);
                body.OpenElement(1, "div");
                body.AddAttribute(2, "class", "confirm-dialog__actions");
                AddButton(body, 3, "os-btn os-btn-outline", Click(() => _showSegmentSave = false), L["Segment_SaveCancel"]);
                AddButton(body, 4, "os-btn os-btn-primary", Click(ConfirmSegmentSaveAsync), L["Segment_SaveConfirm"],
                    _savingSegment || string.IsNullOrWhiteSpace(_segmentSaveName), "campaign-seg-save-confirm");
                body.CloseElement();
            });
        }

        if (_showSegmentDeleteConfirm)
        {
            AddDialog(builder, 1, "seg-delete-dialog-title", L["Segment_Delete"], body =>
            {
                AddText(body, 0, "p", "confirm-dialog__message", L["Segment_DeleteConfirm"]);
                body.OpenElement(1, "div");
                body.AddAttribute(2, "class", "confirm-dialog__actions");
                // Cancel in the delete dialog reuses the save dialog's cancel text key.
                AddButton(body, 3, "os-btn os-btn-outline", Click(() => _showSegmentDeleteConfirm = false), L["Segment_SaveCancel"]);
                AddButton(body, 4, "os-btn os-btn-danger", Click(ConfirmSegmentDeleteAsync), L["Segment_Delete"],
                    _deletingSegment, "campaign-seg-delete-confirm");
                body.CloseElement();
            });
        }

        if (_showSendConfirm)
        {
            AddDialog(builder, 2, "send-dialog-title", L["Confirm_SendTitle"], body =>
            {
                AddText(body, 0, "p", "confirm-dialog__message", L["Confirm_Send"]);
                body.OpenElement(1, "div");
                body.AddAttribute(2, "class", "confirm-dialog__actions");
                AddButton(body, 3, "os-btn os-btn-outline", Click(() => _showSendConfirm = false), L["Confirm_Cancel"]);
                AddButton(body, 4, "os-btn os-btn-danger", Click(ConfirmSendAsync),
                    _sending ? L["Btn_Sending"] : L["Btn_Send"], _sending, "campaign-send-confirm");
                body.CloseElement();
            });
        }

        if (_showScheduleDialog)
        {
            AddDialog(builder, 3, "schedule-dialog-title", L["Schedule_Title"], body =>
            {
                body.OpenElement(0, "label");
                body.AddAttribute(1, "class", "campaign-edit__field");
                AddText(body, 2, "span", "campaign-edit__label", L["Schedule_SendTime"]);
                body.OpenElement(3, "input");
                body.AddAttribute(4, "type", "datetime-local");
                body.AddAttribute(5, "class", "os-input");
                body.AddAttribute(6, "data-testid", "campaign-schedule-at");
                // Bound in yyyy-MM-ddTHH:mm:ss with the invariant culture, a format the
                // datetime-local input accepts. Seconds are zero after ShowScheduleDialog.
                body.AddAttribute(7, "value", BindConverter.FormatValue(_scheduleAt, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));
                body.AddAttribute(8, "onchange", EventCallback.Factory.CreateBinder(this, (DateTime? value) => _scheduleAt = value,
                    _scheduleAt, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));
                body.SetUpdatesAttributeName("value");
                body.CloseElement();
                body.CloseElement();
                if (_scheduleMessage is not null)
                {
                    AddText(body, 9, "p", "confirm-dialog__message campaign-edit__count--err", _scheduleMessage, "campaign-schedule-message");
                }

                body.OpenElement(10, "div");
                body.AddAttribute(11, "class", "confirm-dialog__actions");
                // Cancel is disabled while scheduling, so the dialog cannot be closed in the
                // middle of the call.
                AddButton(body, 12, "os-btn os-btn-outline", Click(() => _showScheduleDialog = false), L["Confirm_Cancel"], _scheduling);
                AddButton(body, 13, "os-btn os-btn-primary", Click(ConfirmScheduleAsync), L["Btn_Schedule"],
                    _scheduling, "campaign-schedule-confirm");
                body.CloseElement();
            });
        }
    }

    /// <summary>
    /// Both overloads create callbacks with this page as receiver, so the page re-renders after the
    /// handler. The Func&lt;Task&gt; form waits for async handlers.
    /// </summary>
    private EventCallback<MouseEventArgs> Click(Action handler) =>
        EventCallback.Factory.Create<MouseEventArgs>(this, handler);

    private EventCallback<MouseEventArgs> Click(Func<Task> handler) =>
        EventCallback.Factory.Create<MouseEventArgs>(this, handler);

    /// <summary>
    /// The same two codes serve the content language and the locale filter.
    /// </summary>
    private IEnumerable<(string Value, string Text)> LanguageOptions() =>
        [("en", L["Lang_En"].Value), ("de", L["Lang_De"].Value)];

    /// <summary>
    /// Builds value/text pairs whose text key is the prefix plus the value. For example ("Sender_",
    /// "Marketing") gives value "Marketing" with text from key "Sender_Marketing".
    /// </summary>
    private IEnumerable<(string Value, string Text)> LocalizedOptions(string keyPrefix, params string[] values) =>
        values.Select(value => (value, L[keyPrefix + value].Value));

    /// <summary>
    /// Writes one element with text in its own region. A null class or test id leaves the attribute
    /// out, because the renderer skips null-valued attributes.
    /// </summary>
    internal static void AddText(RenderTreeBuilder builder, int sequence, string element, string? cssClass, string? text, string? testId = null)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, element);
        builder.AddAttribute(1, "class", cssClass);
        builder.AddAttribute(2, "data-testid", testId);
        builder.AddContent(3, text);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Renders a plain button in its own region. A false disabled value and a null test id leave
    /// those attributes out of the markup.
    /// </summary>
    internal static void AddButton(RenderTreeBuilder builder, int sequence, string cssClass, EventCallback<MouseEventArgs> onClick,
        string text, bool disabled = false, string? testId = null)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", cssClass);
        builder.AddAttribute(3, "onclick", onClick);
        builder.AddAttribute(4, "disabled", disabled);
        builder.AddAttribute(5, "data-testid", testId);
        builder.AddContent(6, text);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Wraps content in an overlay and a dialog box. The overlay carries role and aria-modal, and
    /// aria-labelledby points at the h2 that gets titleId, so each dialog needs its own titleId.
    /// </summary>
    private static void AddDialog(RenderTreeBuilder builder, int sequence, string titleId, string title, RenderFragment content)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "confirm-dialog-overlay");
        builder.AddAttribute(2, "role", "dialog");
        builder.AddAttribute(3, "aria-modal", "true");
        builder.AddAttribute(4, "aria-labelledby", titleId);
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "confirm-dialog");
        // Clicks inside the dialog box stop propagating there and do not bubble past it.
        builder.AddEventStopPropagationAttribute(7, "onclick", true);
        builder.OpenElement(8, "h2");
        builder.AddAttribute(9, "class", "confirm-dialog__title");
        builder.AddAttribute(10, "id", titleId);
        builder.AddContent(11, title);
        builder.CloseElement();
        builder.OpenRegion(12);
        // The content fragment writes into this builder inside a nested region, so its sequence
        // numbers can restart at 0.
        content(builder);
        builder.CloseRegion();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Two-way text input: the value is formatted for display, onchange writes the new text through
    /// setter, and SetUpdatesAttributeName marks value as the attribute the event updates. A hint
    /// shows under the input when given.
    /// </summary>
    private void AddTextField(RenderTreeBuilder builder, int sequence, string label, string testId, string value, Action<string> setter,
        bool disabled = false, string? hint = null)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "label");
        builder.AddAttribute(1, "class", "campaign-edit__field");
        AddText(builder, 2, "span", "campaign-edit__label", label);
        builder.OpenElement(3, "input");
        builder.AddAttribute(4, "class", "os-input");
        builder.AddAttribute(5, "disabled", disabled);
        builder.AddAttribute(6, "data-testid", testId);
        builder.AddAttribute(7, "value", BindConverter.FormatValue(value));
        builder.AddAttribute(8, "onchange", EventCallback.Factory.CreateBinder(this, setter, value));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        if (hint is not null)
        {
            AddText(builder, 9, "span", "campaign-edit__hint", hint);
        }

        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Same binding as AddTextField, on a select. Options render in the given order, so callers put
    /// the empty Any entry first.
    /// </summary>
    private void AddSelectField(RenderTreeBuilder builder, int sequence, string label, string testId, string value, Action<string> setter,
        bool disabled, IEnumerable<(string Value, string Text)> options)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "label");
        builder.AddAttribute(1, "class", "campaign-edit__field");
        AddText(builder, 2, "span", "campaign-edit__label", label);
        builder.OpenElement(3, "select");
        builder.AddAttribute(4, "class", "os-input");
        builder.AddAttribute(5, "disabled", disabled);
        builder.AddAttribute(6, "data-testid", testId);
        builder.AddAttribute(7, "value", BindConverter.FormatValue(value));
        builder.AddAttribute(8, "onchange", EventCallback.Factory.CreateBinder(this, setter, value));
        builder.SetUpdatesAttributeName("value");
        foreach (var (optionValue, text) in options)
        {
            builder.OpenElement(9, "option");
            builder.AddAttribute(10, "value", optionValue);
            builder.AddContent(11, text);
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void AddCheckbox(RenderTreeBuilder builder, int sequence, string label, string testId, bool value, Action<bool> setter,
        bool disabled = false)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "label");
        builder.AddAttribute(1, "class", "campaign-edit__check");
        builder.OpenElement(2, "input");
        builder.AddAttribute(3, "type", "checkbox");
        builder.AddAttribute(4, "disabled", disabled);
        builder.AddAttribute(5, "data-testid", testId);
        builder.AddAttribute(6, "checked", BindConverter.FormatValue(value));
        builder.AddAttribute(7, "onchange", EventCallback.Factory.CreateBinder(this, setter, value));
        // Checkboxes bind checked rather than value, so this tells the renderer which attribute
        // the change event updates.
        builder.SetUpdatesAttributeName("checked");
        builder.CloseElement();
        AddText(builder, 8, "span", null, label);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Uses yyyy-MM-dd with the invariant culture, matching the date input's wire format; an empty
    /// input binds to null.
    /// </summary>
    private void AddDateField(RenderTreeBuilder builder, int sequence, string label, string testId, DateTime? value, Action<DateTime?> setter,
        bool disabled)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "label");
        builder.AddAttribute(1, "class", "campaign-edit__field");
        AddText(builder, 2, "span", "campaign-edit__label", label);
        builder.OpenElement(3, "input");
        builder.AddAttribute(4, "type", "date");
        builder.AddAttribute(5, "class", "os-input");
        builder.AddAttribute(6, "disabled", disabled);
        builder.AddAttribute(7, "data-testid", testId);
        builder.AddAttribute(8, "value", BindConverter.FormatValue(value, "yyyy-MM-dd", CultureInfo.InvariantCulture));
        builder.AddAttribute(9, "onchange", EventCallback.Factory.CreateBinder(this, setter, value, "yyyy-MM-dd", CultureInfo.InvariantCulture));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Generic so one helper binds both int? and double?. Values format and parse with the
    /// invariant culture, and a null step leaves that attribute out.
    /// </summary>
    private void AddNumberField<T>(RenderTreeBuilder builder, int sequence, string label, string testId, T value, Action<T> setter,
        bool disabled, string? step = null)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "label");
        builder.AddAttribute(1, "class", "campaign-edit__field");
        AddText(builder, 2, "span", "campaign-edit__label", label);
        builder.OpenElement(3, "input");
        builder.AddAttribute(4, "type", "number");
        builder.AddAttribute(5, "min", "0");
        builder.AddAttribute(6, "step", step);
        builder.AddAttribute(7, "class", "os-input");
        builder.AddAttribute(8, "disabled", disabled);
        builder.AddAttribute(9, "data-testid", testId);
        builder.AddAttribute(10, "value", BindConverter.FormatValue(value, CultureInfo.InvariantCulture));
        builder.AddAttribute(11, "onchange", EventCallback.Factory.CreateBinder(this, setter, value, CultureInfo.InvariantCulture));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }
}
