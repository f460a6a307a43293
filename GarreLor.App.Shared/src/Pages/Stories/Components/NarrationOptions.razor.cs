/*
 * Holds one story's narration choice in private fields, loads voice lists from the API client on
 * demand and reports the combined choice to the parent after each change. OnInitializedAsync
 * applies the seed, loads whatever lists the seeded mode needs, moves a stale clone or listing
 * onto a valid one and raises the first event. Each tab handler sets the provider or a mode flag,
 * clears the other mode flags, loads its list and raises SelectionChanged through
 * CurrentSelection. BuildRenderTree reads the same fields and shows one panel, chosen in this
 * order: My Voice, Marketplace, Professional, then the prebuilt voice list.
 */
using System.Threading.Tasks;

namespace GarreLor.App.Shared.Pages.Stories.Components;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using GarreLor.App.Shared.Resources;
using GarreLor.Domain.Entities;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.Configuration;
using GarreLor.Shared.DTOs;

/// <summary>
/// Narration controls on the publish page. It shows the provider tabs (Azure
/// Speech, ElevenLabs, professional speakers, the author's own voice and
/// marketplace voices) and the matching voice picker. Every change is
/// raised through SelectionChanged as one NarrationSelection.
/// </summary>
public class NarrationOptions : ComponentBase
{
    /// <summary>
    /// Read only by ProfessionalBrowseHref, so it affects only the speakers browse link.
    /// </summary>
    [Parameter, EditorRequired] public int StoryId { get; set; }
    /// <summary>
    /// Read when the prebuilt voice list is fetched, which happens on init and on a provider
    /// switch, and shown in the no-voices message.
    /// </summary>
    [Parameter] public string Language { get; set; } = "en";
    /// <summary>
    /// Only one of the three conditions in ShowProfessionalTab, so setting it true does not by
    /// itself show the Speakers tab.
    /// </summary>
    [Parameter] public bool ShowProfessional { get; set; } = true;

    /// <summary>When true the My Voice tab is rendered.</summary>
    [Parameter] public bool ShowMyVoice { get; set; }

    /// <summary>When true the Marketplace tab is rendered.</summary>
    [Parameter] public bool ShowMarketplace { get; set; }

    /// <summary>True when the story is already published. The professional
    /// speakers browse link then carries published=true.</summary>
    [Parameter] public bool IsPublishedStory { get; set; }

    /// <summary>
    /// Read only in OnInitializedAsync. Later changes to this parameter are not copied into the
    /// component's fields.
    /// </summary>
    [Parameter] public NarrationSelection? InitialSelection { get; set; }
    /// <summary>
    /// Receives a freshly built NarrationSelection from every handler and once at the end of
    /// initialization.
    /// </summary>
    [Parameter] public EventCallback<NarrationSelection> SelectionChanged { get; set; }

    [Inject] private IGarreLorApiClient ApiClient { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;
    /// <summary>
    /// Gates the ElevenLabs tab, the Speakers tab (through ShowProfessionalTab) and the
    /// professional-voice call to action on the My Voice panel.
    /// </summary>
    [Inject] private IFeatureFlags Flags { get; set; } = default!;
    /// <summary>
    /// Used only by PlaySampleAsync to start an audio preview.
    /// </summary>
    [Inject] private IJSRuntime JS { get; set; } = default!;
    /// <summary>
    /// Read only inside ShowProfessionalTab. The Marketplace tab depends on ShowMarketplace alone,
    /// not on this policy.
    /// </summary>
    [Inject] private IMarketplacePaymentPolicy Marketplace { get; set; } = default!;
    [Inject] private IStringLocalizer<StoriesResource> L { get; set; } = default!;
    /// <summary>
    /// Supplies the voice-status labels and the shared picker strings ("Loading", "Voice"). Other
    /// page text comes from L.
    /// </summary>
    [Inject] private IStringLocalizer<NarrationVoiceResource> LV { get; set; } = default!;

    /// <summary>
    /// The prebuilt voices for the current provider. It starts empty and is replaced on every
    /// LoadVoicesAsync call.
    /// </summary>
    private IReadOnlyList<VoiceDto> _voices = Array.Empty<VoiceDto>();
    /// <summary>
    /// Stops OnInitializedAsync from starting a second fetch, and makes the render show the loading
    /// hint in place of the list.
    /// </summary>
    private bool _loadingVoices;
    /// <summary>
    /// The ShortName of the chosen prebuilt voice. It is cleared on a provider change and whenever
    /// the My Voice or Marketplace tab opens.
    /// </summary>
    private string? _selectedVoice;

    /// <summary>Whether the "Speakers" tab is rendered. It combines the feature
    /// flag, the page's opt-in and the marketplace payment policy.</summary>
    private bool ShowProfessionalTab =>
        Flags.ProfessionalSpeakersEnabled && ShowProfessional && Marketplace.AllowMarketplacePayment;

    // ---- Voice-provider tabs ----
    // Provider is the top-level tab (ElevenLabs or Azure Speech); the model
    // toggle below it only renders for ElevenLabs, where Standard vs Expressive
    // materially changes the output. Azure Speech has no model selector today.
    private const string ElevenLabsStandardModel = "eleven_multilingual_v2";
    /// <summary>
    /// The model buttons only ever pass these two constants to SelectModel, so the toggle never
    /// produces any other model id.
    /// </summary>
    private const string ElevenLabsExpressiveModel = "eleven_v3";
    /// <summary>
    /// Holds the enum's default value unless InitialSelection seeds it. It keeps its value while My
    /// Voice or Marketplace mode is on, so leaving those modes returns to the same provider.
    /// </summary>
    private StoryAudioProvider _selectedProvider;

    /// <summary>Human-readable label for an author voice status.</summary>
    private string StatusLabel(string status) => status switch
    {
        "Pending" => LV["Voice_Status_Pending"],
        "Cloning" => LV["Voice_Status_Cloning"],
        "Verifying" => LV["Voice_Status_Verifying"],
        "Training" => LV["Voice_Status_Training"],
        "Ready" => LV["Voice_Status_Ready"],
        "Failed" => LV["Voice_Status_Failed"],
        _ => status,
    };

    /// <summary>
    /// The author's Ready voices. Only these are eligible for the picker and
    /// the preselect, which takes the IsDefault voice first and falls back
    /// to the first Ready voice in the list.
    /// </summary>
    private IReadOnlyList<AuthorVoiceDto> ReadyVoices =>
        _myVoices.Where(v => v.Status == "Ready").ToList();

    /// <summary>True when the author has at least one Ready clone — drives
    /// the picker on the My Voice tab.</summary>
    private bool HasReadyVoice => _myVoices.Any(v => v.Status == "Ready");

    /// <summary>True when the author has at least one clone in a transient
    /// state, so the empty card can show a "your clone is still
    /// processing" message rather than the "record one" CTA.</summary>
    private bool AnyVoiceInProgress => _myVoices.Any(v => s_inProgressStatuses.Contains(v.Status));

    /// <summary>Status of the first voice that is still in progress
    /// (Pending / Cloning / Verifying / Training), for the empty-card
    /// message. Null when no voice is in progress.</summary>
    private string? InProgressStatus =>
        _myVoices.FirstOrDefault(v => s_inProgressStatuses.Contains(v.Status))?.Status;

    /// <summary>
    /// Consulted only when there is no Ready clone and none in progress, so the failed message
    /// never hides a clone that is still processing.
    /// </summary>
    private bool AnyVoiceFailed => _myVoices.Any(v => v.Status == "Failed");

    // ---- My Voice tab ----
    // Loaded lazily the first time the user opens the tab so we don't pay the
    // round-trip for visitors who never look at it. Re-usable across re-opens
    // of the tab within the same component instance.
    private IReadOnlyList<AuthorVoiceDto> _myVoices = Array.Empty<AuthorVoiceDto>();
    /// <summary>
    /// Set while GetAuthorVoicesAsync runs. It stops a duplicate load on init and shows the loading
    /// hint on the My Voice panel.
    /// </summary>
    private bool _loadingMyVoices;
    /// <summary>
    /// ReadyVoices and HasReadyVoice compare against the literal "Ready", so a change here must be
    /// made there as well.
    /// </summary>
    private const string ReadyStatus = "Ready";

    /// <summary>
    /// A clone whose status is in none of these lists and is not Ready or Failed ends up in the
    /// plain "none" message on the empty card.
    /// </summary>
    private static readonly string[] s_inProgressStatuses = ["Pending", "Cloning", "Verifying", "Training"];

    /// <summary>
    /// Only ElevenLabs maps to a provider query. Azure Speech, and any other provider, calls
    /// GetVoicesAsync with null.
    /// </summary>
    private static string? ProviderQuery(StoryAudioProvider p) => p == StoryAudioProvider.ElevenLabs
        ? "elevenlabs"
        : null;

    /// <summary>
    /// Professional-speaker marketplace browse link, draft-aware. Drafts get
    /// <c>/speakers?draft={Id}</c>, published sets get
    /// <c>/speakers?draft={Id}&amp;published=true</c>.
    /// </summary>
    private string ProfessionalBrowseHref =>
        IsPublishedStory ? $"/speakers?draft={StoryId}&published=true" : $"/speakers?draft={StoryId}";

    /// <summary>
    /// When true the My Voice panel wins over every other panel in BuildRenderTree, and
    /// CurrentSelection can report UseMyVoice.
    /// </summary>
    private bool _useMyVoice;
    /// <summary>
    /// May hold a clone that is no longer offered or no longer Ready. HasUsableMyVoice checks it
    /// against _myVoices before it goes into an event.
    /// </summary>
    private int? _selectedMyVoiceId;

    /// <summary>Audit C-2 (May 2026): true when the author has opted into the
    /// My Voice tab and also picked a Ready clone from it. The cascade gates
    /// fire ONLY when both conditions hold — selecting the tab alone (or
    /// selecting a stale id that's no longer Ready) doesn't lock anything; we
    /// stay in the picker until the author actually ships with their own
    /// voice.</summary>
    private bool HasUsableMyVoice =>
        _useMyVoice && _selectedMyVoiceId.HasValue
        && _myVoices.Any(v => v.Id == _selectedMyVoiceId.Value && v.Status == ReadyStatus);

    // ----- Marketplace tab state -----
    private bool _useMarketplaceVoice;
    /// <summary>
    /// Stays set after the user leaves the Marketplace tab. CurrentSelection reports it only while
    /// _useMarketplaceVoice is true.
    /// </summary>
    private int? _selectedMarketplaceListingId;
    /// <summary>
    /// Loaded once per component instance. Reopening the tab reuses this list and only refetches it
    /// while it is empty.
    /// </summary>
    private IReadOnlyList<MarketplaceVoiceDto> _marketplaceVoices = Array.Empty<MarketplaceVoiceDto>();
    /// <summary>
    /// Always copied from the matching listing at the same moment as the listing id, so the price
    /// shown and the price reported agree.
    /// </summary>
    private int _selectedMarketplaceCreditsPerUse;
    /// <summary>
    /// Makes the Marketplace panel show the loading hint and stops OnInitializedAsync from loading
    /// the listings twice.
    /// </summary>
    private bool _loadingMarketplaceVoices;

    /// <summary>Single source of truth for the per-book settings cascade.
    /// Every interaction handler in this component calls RaiseSelectionChangedAsync
    /// through SelectVoice/SelectModel/OnMyVoiceChanged/OnMarketplaceVoiceChanged,
    /// so the parent page sees one consolidated NarrationSelection event.</summary>
    private NarrationSelection CurrentSelection => new(
        Provider: _selectedProvider,
        SelectedVoice: _selectedVoice,
        Model: _selectedModel,
        UseMyVoice: HasUsableMyVoice,
        MyVoiceId: HasUsableMyVoice ? _selectedMyVoiceId : null,
        MarketplaceListingId: _useMarketplaceVoice ? _selectedMarketplaceListingId : null,
        MarketplaceCreditsPerUse: _useMarketplaceVoice ? _selectedMarketplaceCreditsPerUse : 0);

    /// <summary>
    /// Builds a new record from the current fields on every call. For example, with
    /// _useMarketplaceVoice false and listing 7 still stored, the event carries
    /// MarketplaceListingId null and MarketplaceCreditsPerUse 0.
    /// </summary>
    private Task RaiseSelectionChangedAsync() => SelectionChanged.InvokeAsync(CurrentSelection);

    /// <summary>
    /// The order matters. The seed is applied first, then lists are loaded, then stale ids are
    /// corrected against the loaded lists, and only then is the normalized selection raised once.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // Without a seed every field keeps its default, so the first event reports the default
        // provider with no voice.
        if (InitialSelection is { } seed)
        {
            _selectedProvider = seed.Provider;
            _selectedVoice = seed.SelectedVoice;
            _selectedModel = seed.Model;
            // A seed that asks for My Voice while that tab is hidden falls back to the seeded
            // provider mode.
            _useMyVoice = seed.UseMyVoice && ShowMyVoice;
            _selectedMyVoiceId = seed.MyVoiceId;
            // Marketplace mode is inferred from the presence of a listing id, because
            // NarrationSelection carries no separate marketplace flag.
            _useMarketplaceVoice = seed.MarketplaceListingId.HasValue && ShowMarketplace;
            _selectedMarketplaceListingId = seed.MarketplaceListingId;
            _selectedMarketplaceCreditsPerUse = seed.MarketplaceCreditsPerUse;
        }

        // The voice list is fetched for the seeded provider.
        if (_voices.Count == 0 && !_loadingVoices)
            await LoadVoicesAsync();

        // The clones must be loaded before the Ready check below. Otherwise a valid seeded id
        // would look stale against an empty list.
        if (_useMyVoice && ShowMyVoice && _myVoices.Count == 0 && !_loadingMyVoices)
            await LoadMyVoicesAsync();

        // A seeded clone that is no longer Ready falls back to the default
        // Ready voice, or to the first Ready one.
        var seededStillReady = _selectedMyVoiceId is { } seededId
            && _myVoices.Any(v => v.Id == seededId && v.Status == ReadyStatus);
        // Example: seeded clone 5 is still Training while the loaded clones are 3 (Ready, default)
        // and 5. The selection moves to 3. With no Ready clone it becomes null, and a null seed id
        // is left for SelectMyVoiceAsync to fill.
        if (_useMyVoice && _selectedMyVoiceId.HasValue && !seededStillReady)
            _selectedMyVoiceId = ReadyVoices.FirstOrDefault(v => v.IsDefault)?.Id ?? ReadyVoices.FirstOrDefault()?.Id;

        // When the seed opened the marketplace tab, load its listings and fall
        // back to the first listing if the seeded one is no longer offered.
        if (_useMarketplaceVoice && ShowMarketplace && _marketplaceVoices.Count == 0 && !_loadingMarketplaceVoices)
            await LoadMarketplaceVoicesAsync();

        // All() is true when the seeded listing is missing from the loaded list. It is also true
        // when the list is empty.
        if (_useMarketplaceVoice && _selectedMarketplaceListingId.HasValue
            && _marketplaceVoices.All(v => v.ListingId != _selectedMarketplaceListingId.Value))
        {
            // With no listings at all, first is null, so the id becomes null and the credits
            // become 0.
            var first = _marketplaceVoices.FirstOrDefault();
            _selectedMarketplaceListingId = first?.ListingId;
            _selectedMarketplaceCreditsPerUse = first?.CreditsPerUse ?? 0;
        }

        // Raised even when the user has done nothing, so the parent starts from the corrected
        // selection and not from the raw seed.
        await RaiseSelectionChangedAsync();
    }

    /// <summary>
    /// Renders once with the loading hint and once with the result. If the fetch throws, the
    /// finally block still clears the flag, but the exception reaches the caller and the second
    /// render is skipped.
    /// </summary>
    private async Task LoadVoicesAsync()
    {
        _loadingVoices = true;
        // InvokeAsync puts the render on the renderer's context, so the hint appears before the
        // network wait starts.
        await InvokeAsync(StateHasChanged);
        try
        {
            _ = AuthState.IsLoggedIn; // access keeps the dependency explicit
            _voices = await ApiClient.GetVoicesAsync(Language, ProviderQuery(_selectedProvider));
        }
        finally
        {
            _loadingVoices = false;
        }
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Sorts each voice into a bucket by gender, ignoring case. For example "male" goes to Male,
    /// while null or "Other" goes to Neutral. The buckets are seeded Female, Male, Neutral.
    /// </summary>
    private Dictionary<string, List<VoiceDto>> GroupedVoices()
    {
        var buckets = new Dictionary<string, List<VoiceDto>>
        {
            ["Female"] = [], ["Male"] = [], ["Neutral"] = [],
        };
        foreach (var v in _voices)
        {
            // The null-conditional Equals returns bool?, so comparing with true sends a null
            // Gender to Neutral without an exception.
            var key = v.Gender?.Equals("Male", StringComparison.OrdinalIgnoreCase) == true ? "Male"
                : v.Gender?.Equals("Female", StringComparison.OrdinalIgnoreCase) == true ? "Female"
                    : "Neutral";
            buckets[key].Add(v);
        }
        // Empty buckets are dropped, so the list never shows a heading with no voices under it.
        return buckets.Where(kv => kv.Value.Count > 0)
                      .ToDictionary(kv => kv.Key, kv => kv.Value);
    }

    /// <summary>
    /// Any key other than Male or Female gets the Neutral label, which matches the bucket
    /// GroupedVoices falls back to.
    /// </summary>
    private string GenderLabel(string key) => key switch
    {
        "Male" => L["Voice_MaleLabel"],
        "Female" => L["Voice_FemaleLabel"],
        _ => L["Voice_NeutralLabel"],
    };

    /// <summary>
    /// Leaves the mode flags unchanged. It is reachable only from the prebuilt list, which renders
    /// only while both flags are false.
    /// </summary>
    private async Task SelectVoice(string shortName)
    {
        _selectedVoice = shortName;
        await RaiseSelectionChangedAsync();
    }

    // ---- ElevenLabs model toggle ----
    // Seeded to eleven_multilingual_v2 when the ElevenLabs tab opens; the
    // choice is forwarded through NarrationSelection.Model.
    private string? _selectedModel;

    /// <summary>
    /// Has no check of its own on the provider. The toggle that calls it renders only while
    /// ElevenLabs is the selected provider.
    /// </summary>
    private async Task SelectModel(string model)
    {
        _selectedModel = model;
        await RaiseSelectionChangedAsync();
    }

    /// <summary>
    /// Switching the provider tab invalidates the picked voice — IDs differ
    /// per provider — so it's cleared and the list re-fetched for the new
    /// provider. Re-selecting the active provider is a no-op.
    /// </summary>
    private async Task SelectProviderAsync(StoryAudioProvider provider)
    {
        // Both mode flags are cleared before the provider comparison, so clicking a provider tab
        // leaves My Voice or Marketplace even when the provider itself does not change.
        _useMyVoice = false;
        _useMarketplaceVoice = false;
        // Choosing the current provider again does not refetch. Example: Azure, then My Voice,
        // then Azure lands here with _selectedVoice already cleared by SelectMyVoiceAsync, so the
        // event carries no voice.
        if (_selectedProvider == provider)
        {
            await RaiseSelectionChangedAsync();
            return;
        }

        _selectedProvider = provider;
        // Prebuilt voice names belong to one provider, so a name kept from the old list could
        // point at no voice in the new one.
        _selectedVoice = null;
        // The model toggle is ElevenLabs-only — seed the default when the tab
        // opens, clear it when returning to Azure.
        _selectedModel = provider == StoryAudioProvider.ElevenLabs ? ElevenLabsStandardModel : null;
        // The Professional tab has no voice list. Its panel only links to the speakers page, so no
        // fetch is done and the old _voices list is left as it was.
        if (provider == StoryAudioProvider.Professional)
        {
            await RaiseSelectionChangedAsync();
            return;
        }

        // The event is raised only after the fetch completes, or not at all if the fetch throws.
        await LoadVoicesAsync();
        await RaiseSelectionChangedAsync();
    }

    /// <summary>
    /// Open the My Voice tab: loads the author's clones on first visit and
    /// preselects a Ready voice when none valid is picked yet.
    /// </summary>
    private async Task SelectMyVoiceAsync()
    {
        // Setting the flag first makes BuildRenderTree show the My Voice panel, including its
        // loading hint, during the fetch.
        _useMyVoice = true;
        _useMarketplaceVoice = false;
        // Clearing the prebuilt selection so the gate cascade doesn't carry
        // a leftover Azure voice.
        _selectedVoice = null;
        // Loads only while the list is empty. An author with no usable clones is queried again on
        // every visit, and a non-empty list is never refreshed here.
        if (_myVoices.Count == 0)
            await LoadMyVoicesAsync();

        // Preselect the default Ready voice — or the first Ready one when
        // there's no default.
        if (_selectedMyVoiceId is null
            || _myVoices.All(v => v.Id != _selectedMyVoiceId.Value || v.Status != ReadyStatus))
        {
            // The All() test is true when the stored id matches no Ready clone. Example: stored id
            // 9 with clones 2 (Ready) and 4 (Ready, default) gives 4. With no Ready clone the id
            // becomes null.
            _selectedMyVoiceId =
                _myVoices.FirstOrDefault(v => v.IsDefault && v.Status == ReadyStatus)?.Id
                ?? _myVoices.FirstOrDefault(v => v.Status == ReadyStatus)?.Id;
        }

        // LoadMyVoicesAsync renders only its loading state, so this render is the one that shows
        // the loaded clones and the preselection.
        await InvokeAsync(StateHasChanged);
        await RaiseSelectionChangedAsync();
    }

    /// <summary>
    /// Drops Deleted and Evicted clones and turns a null response into an empty list. It does not
    /// trigger a final render; its callers do that.
    /// </summary>
    private async Task LoadMyVoicesAsync()
    {
        _loadingMyVoices = true;
        await InvokeAsync(StateHasChanged);
        try
        {
            _ = AuthState.IsLoggedIn;
            // Deleted and evicted clones are never offered.
            IReadOnlyList<AuthorVoiceDto>? voices = (await ApiClient.GetAuthorVoicesAsync())?
                .Where(v => v.Status != "Deleted" && v.Status != "Evicted")
                .ToList();
            // The null check keeps _myVoices non-null, so the Any and All calls elsewhere need no
            // guard.
            _myVoices = voices ?? Array.Empty<AuthorVoiceDto>();
        }
        finally { _loadingMyVoices = false; }
    }

    /// <summary>
    /// Open the Marketplace tab. Same shape as SelectMyVoiceAsync: clears
    /// the prebuilt voice so the gate cascade reads the marketplace
    /// listing instead, auto-loads the listing on first visit, and
    /// preselects the first listing so the page reads as "you get a
    /// default, here's its price" rather than "you have to pick
    /// something to see any cost".
    /// </summary>
    private async Task SelectMarketplaceVoiceTabAsync()
    {
        // Clearing _useMyVoice and _selectedVoice makes CurrentSelection report only the
        // marketplace listing from now on.
        _useMarketplaceVoice = true;
        _useMyVoice = false;
        _selectedVoice = null;
        // The first listing is preselected only on a first load. On later visits the earlier
        // choice stays. An empty result leaves the selection as it was and allows a reload next
        // time.
        if (_marketplaceVoices.Count == 0)
        {
            await LoadMarketplaceVoicesAsync();
            var first = _marketplaceVoices.FirstOrDefault();
            if (first is not null)
            {
                _selectedMarketplaceListingId = first.ListingId;
                _selectedMarketplaceCreditsPerUse = first.CreditsPerUse;
            }
        }
        // Needed because LoadMarketplaceVoicesAsync renders only its loading state.
        await InvokeAsync(StateHasChanged);
        await RaiseSelectionChangedAsync();
    }

    /// <summary>
    /// Replaces the listing list with the API result and clears the loading flag even if the call
    /// throws.
    /// </summary>
    private async Task LoadMarketplaceVoicesAsync()
    {
        _loadingMarketplaceVoices = true;
        await InvokeAsync(StateHasChanged);
        try
        {
            _ = AuthState.IsLoggedIn;
            _marketplaceVoices = await ApiClient.GetVoiceMarketplaceAsync();
        }
        finally { _loadingMarketplaceVoices = false; }
    }

    /// <summary>
    /// A value that does not parse as an int is ignored. A parsed id is stored without a Ready
    /// check here, because HasUsableMyVoice filters it when the selection is built.
    /// </summary>
    private async Task OnMyVoiceChanged(ChangeEventArgs e)
    {
        if (!int.TryParse(e.Value?.ToString(), out var id)) return;
        _selectedMyVoiceId = id;
        await RaiseSelectionChangedAsync();
    }

    /// <summary>
    /// Ignores a null value, a non-numeric value and any id not in the loaded listings, so a
    /// listing id is never stored without its credits.
    /// </summary>
    private async Task OnMarketplaceVoiceChanged(ChangeEventArgs e)
    {
        if (e.Value is null) return;
        if (!int.TryParse(e.Value.ToString(), out var listingId)) return;
        var match = _marketplaceVoices.FirstOrDefault(mv => mv.ListingId == listingId);
        if (match is null) return;
        _selectedMarketplaceListingId = match.ListingId;
        _selectedMarketplaceCreditsPerUse = match.CreditsPerUse;
        await RaiseSelectionChangedAsync();
    }

    /// <summary>
    /// Any failure, whether from the sample request or from the JS call, is caught and dropped, so
    /// the voice list keeps working.
    /// </summary>
    private async Task PlaySampleAsync(VoiceDto voice)
    {
        try
        {
            _ = AuthState.IsLoggedIn; // see note in LoadVoicesAsync
            // Prefer the client-known preview URL; if it is missing fall back
            // to the sample the API hands back.
            var src = !string.IsNullOrEmpty(voice.PreviewUrl)
                ? voice.PreviewUrl
                : await ApiClient.GetVoiceSampleDataUrlAsync(voice.ShortName);
            // Nothing plays when neither the preview URL nor the API sample gives a source.
            if (string.IsNullOrEmpty(src)) return;
            // Calls the page-level JS function garreLorAudio.preview. It must exist in the host
            // page for the sample to play.
            await JS.InvokeVoidAsync("garreLorAudio.preview", src);
        }
        catch
        {
            // The preview is optional; a failed play will not sink the publish page.
        }
    }

    // ---- Markup ----
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed literals so Blazor's diff can match elements by source
        // position. A new element needs its own unused number, and loops reuse theirs on every
        // pass.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "narration-options");
        builder.AddAttribute(2, "data-testid", "narration-options");

        // With none of these four enabled there is no tab strip, and the Azure Speech voice list
        // appears without tabs.
        if (Flags.ElevenLabsAudioEnabled || ShowProfessionalTab || ShowMyVoice || ShowMarketplace)
        {
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "narration-options__provider-tabs");
            builder.AddAttribute(5, "role", "tablist");
            builder.AddAttribute(6, "data-testid", "narration-provider-tabs");

            // A provider tab counts as active only when neither mode flag is set, so the My Voice
            // or Marketplace tab is the only one highlighted while its mode is on.
            var azureActive = !_useMyVoice && !_useMarketplaceVoice && _selectedProvider == StoryAudioProvider.AzureSpeech;
            builder.OpenElement(7, "button");
            builder.AddAttribute(8, "type", "button");
            builder.AddAttribute(9, "role", "tab");
            builder.AddAttribute(10, "class", "narration-options__provider-tab " + (azureActive ? "is-active" : ""));
            builder.AddAttribute(11, "aria-selected", azureActive);
            builder.AddAttribute(12, "data-testid", "narration-provider-tab-azure");
            // Every provider tab routes through SelectProviderAsync, which also clears the My
            // Voice and Marketplace modes.
            builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectProviderAsync(StoryAudioProvider.AzureSpeech)));
            builder.AddContent(14, L["PublishAudio_Provider_Azure"]);
            builder.CloseElement();

            // Hidden behind the feature flag. A seeded ElevenLabs provider still loads ElevenLabs
            // voices when this tab is hidden.
            if (Flags.ElevenLabsAudioEnabled)
            {
                var elevenLabsActive = !_useMyVoice && !_useMarketplaceVoice && _selectedProvider == StoryAudioProvider.ElevenLabs;
                builder.OpenElement(15, "button");
                builder.AddAttribute(16, "type", "button");
                builder.AddAttribute(17, "role", "tab");
                builder.AddAttribute(18, "class", "narration-options__provider-tab " + (elevenLabsActive ? "is-active" : ""));
                builder.AddAttribute(19, "aria-selected", elevenLabsActive);
                builder.AddAttribute(20, "data-testid", "narration-provider-tab-elevenlabs");
                builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectProviderAsync(StoryAudioProvider.ElevenLabs)));
                builder.AddContent(22, L["PublishAudio_Provider_ElevenLabs"]);
                builder.CloseElement();
            }

            // Uses the same combined condition as the Professional panel further down, so the tab
            // and the panel appear together.
            if (ShowProfessionalTab)
            {
                var professionalActive = !_useMyVoice && !_useMarketplaceVoice && _selectedProvider == StoryAudioProvider.Professional;
                builder.OpenElement(23, "button");
                builder.AddAttribute(24, "type", "button");
                builder.AddAttribute(25, "role", "tab");
                builder.AddAttribute(26, "class", "narration-options__provider-tab " + (professionalActive ? "is-active" : ""));
                builder.AddAttribute(27, "aria-selected", professionalActive);
                builder.AddAttribute(28, "data-testid", "narration-provider-tab-professional");
                builder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectProviderAsync(StoryAudioProvider.Professional)));
                builder.AddContent(30, L["PublishAudio_Provider_Professional"]);
                builder.CloseElement();
            }

            if (ShowMyVoice)
            {
                builder.OpenElement(31, "button");
                builder.AddAttribute(32, "type", "button");
                builder.AddAttribute(33, "role", "tab");
                // Active is driven only by _useMyVoice, not by the selected provider.
                builder.AddAttribute(34, "class", "narration-options__provider-tab " + (_useMyVoice ? "is-active" : ""));
                builder.AddAttribute(35, "aria-selected", _useMyVoice);
                builder.AddAttribute(36, "data-testid", "narration-provider-tab-myvoice");
                builder.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SelectMyVoiceAsync));
                builder.AddContent(38, L["PublishAudio_Provider_MyVoice"]);
                builder.CloseElement();
            }

            if (ShowMarketplace)
            {
                builder.OpenElement(39, "button");
                builder.AddAttribute(40, "type", "button");
                builder.AddAttribute(41, "role", "tab");
                builder.AddAttribute(42, "class", "narration-options__provider-tab " + (_useMarketplaceVoice ? "is-active" : ""));
                builder.AddAttribute(43, "aria-selected", _useMarketplaceVoice);
                builder.AddAttribute(44, "data-testid", "narration-provider-tab-marketplace");
                builder.AddAttribute(45, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SelectMarketplaceVoiceTabAsync));
                builder.AddContent(46, L["PublishAudio_Provider_Marketplace"]);
                builder.CloseElement();
            }

            // Closes the tablist. The model toggle below is a sibling of the tabs but stays inside
            // the flag check above.
            builder.CloseElement();

            // Shown only while ElevenLabs is the stored provider and the tab strip itself is
            // rendered.
            if (_selectedProvider == StoryAudioProvider.ElevenLabs)
            {
                builder.OpenElement(47, "div");
                builder.AddAttribute(48, "class", "narration-options__model-toggle");
                builder.AddAttribute(49, "role", "radiogroup");
                builder.AddAttribute(50, "aria-label", L["PublishAudio_Model_Label"].Value);
                builder.AddAttribute(51, "data-testid", "narration-model-toggle");

                // A null model, for example from a seed that carried none, leaves both model
                // buttons inactive.
                var standardActive = _selectedModel == ElevenLabsStandardModel;
                builder.OpenElement(52, "button");
                builder.AddAttribute(53, "type", "button");
                builder.AddAttribute(54, "role", "radio");
                builder.AddAttribute(55, "class", "narration-options__model-option " + (standardActive ? "is-active" : ""));
                builder.AddAttribute(56, "aria-checked", standardActive);
                builder.AddAttribute(57, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectModel(ElevenLabsStandardModel)));
                builder.AddContent(58, L["PublishAudio_Model_Standard"]);
                builder.CloseElement();

                var expressiveActive = _selectedModel == ElevenLabsExpressiveModel;
                builder.OpenElement(59, "button");
                builder.AddAttribute(60, "type", "button");
                builder.AddAttribute(61, "role", "radio");
                builder.AddAttribute(62, "class", "narration-options__model-option " + (expressiveActive ? "is-active" : ""));
                builder.AddAttribute(63, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectModel(ElevenLabsExpressiveModel)));
                builder.AddAttribute(64, "aria-checked", expressiveActive);
                builder.AddContent(65, L["PublishAudio_Model_Expressive"]);
                builder.CloseElement();

                builder.CloseElement();

                builder.OpenElement(66, "p");
                builder.AddAttribute(67, "class", "narration-options__model-hint");
                builder.AddContent(68, L["PublishAudio_Model_Hint"]);
                builder.CloseElement();
            }
        }

        // The panel precedence here mirrors the tab highlighting: My Voice, then Marketplace, then
        // Professional, then the prebuilt list.
        if (_useMyVoice)
        {
            builder.OpenElement(69, "div");
            builder.AddAttribute(70, "class", "narration-options__professional-panel");
            builder.AddAttribute(71, "data-testid", "my-voice-panel");

            // While loading, nothing else is shown. Without the render in SelectMyVoiceAsync the
            // panel could stay on this hint.
            if (_loadingMyVoices)
            {
                builder.OpenElement(72, "p");
                builder.AddAttribute(73, "class", "publish-page__hint");
                builder.AddContent(74, LV["VoicePicker_Loading"]);
                builder.CloseElement();
            }
            else if (HasReadyVoice)
            {
                builder.OpenElement(75, "p");
                builder.AddAttribute(76, "class", "narration-options__professional-explainer");
                builder.AddContent(77, L["PublishAudio_MyVoice_ReadyExplainer"]);
                builder.CloseElement();

                // A single Ready clone gets no picker, because it was already preselected and
                // there is nothing to choose between.
                if (ReadyVoices.Count > 1)
                {
                    builder.OpenElement(78, "div");
                    builder.AddAttribute(79, "class", "narration-options__voice-picker");

                    builder.OpenElement(80, "label");
                    builder.AddAttribute(81, "class", "narration-options__voice-picker-label");
                    builder.AddAttribute(82, "for", "my-voice-select");
                    builder.AddContent(83, LV["VoicePicker_Label"]);
                    builder.CloseElement();

                    builder.OpenElement(84, "select");
                    builder.AddAttribute(85, "id", "my-voice-select");
                    builder.AddAttribute(86, "class", "os-input");
                    builder.AddAttribute(87, "data-testid", "my-voice-picker");
                    // Binds the select to the stored id. A null id writes no selected value.
                    builder.AddAttribute(88, "value", (object?)_selectedMyVoiceId);
                    builder.AddAttribute(89, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnMyVoiceChanged));
                    foreach (var voice in ReadyVoices)
                    {
                        builder.OpenElement(90, "option");
                        // Each option's value is the clone Id, which OnMyVoiceChanged parses back
                        // into an int.
                        builder.AddAttribute(91, "value", voice.Id);
                        builder.AddContent(92, voice.Name);
                        builder.CloseElement();
                    }
                    builder.CloseElement();

                    builder.CloseElement();
                }

                builder.OpenElement(93, "a");
                builder.AddAttribute(94, "class", "narration-options__voice-manage-link");
                builder.AddAttribute(95, "href", "/profile/narration-voice");
                builder.AddAttribute(96, "data-testid", "my-voice-manage");
                builder.AddContent(97, L["PublishAudio_MyVoice_ManageLink"]);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(98, "p");
                builder.AddAttribute(99, "class", "narration-options__voice-empty-message");
                builder.AddAttribute(100, "data-testid", "my-voice-empty-message");
                // Message priority: a clone in progress shows its localized status, otherwise a
                // failed clone shows the failed text, otherwise the plain "none" text.
                if (AnyVoiceInProgress && InProgressStatus is { } status)
                    builder.AddContent(101, string.Format(L["PublishAudio_MyVoice_InProgress"].Value, StatusLabel(status)));
                else if (AnyVoiceFailed)
                    builder.AddContent(102, L["PublishAudio_MyVoice_Failed"]);
                else
                    builder.AddContent(103, L["PublishAudio_MyVoice_None"]);
                builder.CloseElement();

                builder.OpenElement(104, "div");
                builder.AddAttribute(105, "class", "narration-options__voice-ctas");

                builder.OpenElement(106, "a");
                builder.AddAttribute(107, "class", "os-btn os-btn-primary");
                builder.AddAttribute(108, "href", "/profile/narration-voice");
                builder.AddAttribute(109, "data-testid", "my-voice-record-cta");
                builder.AddContent(110, L["PublishAudio_MyVoice_RecordCta"]);
                builder.CloseElement();

                // The professional-voice link needs both the cloning flag and the credits flag.
                if (Flags.VoiceCloningPvcEnabled && Flags.CreditsEnabled)
                {
                    builder.OpenElement(111, "a");
                    builder.AddAttribute(112, "class", "os-btn os-btn-ghost");
                    builder.AddAttribute(113, "href", "/profile/professional-voice");
                    builder.AddAttribute(114, "data-testid", "my-voice-pvc-cta");
                    builder.AddContent(115, L["PublishAudio_MyVoice_PvcCta"]);
                    builder.CloseElement();
                }

                builder.CloseElement();
            }

            builder.CloseElement();
        }
        else if (_useMarketplaceVoice)
        {
            builder.OpenElement(116, "div");
            builder.AddAttribute(117, "class", "narration-options__marketplace-panel");
            builder.AddAttribute(118, "data-testid", "marketplace-voice-panel");

            builder.OpenElement(119, "p");
            builder.AddAttribute(120, "class", "narration-options__professional-explainer");
            builder.AddContent(121, L["PublishAudio_Provider_Marketplace_Explainer"]);
            builder.CloseElement();

            // The explainer above is shown in every state. Only the part below changes between
            // loading, empty and the picker.
            if (_loadingMarketplaceVoices)
            {
                builder.OpenElement(122, "p");
                builder.AddAttribute(123, "class", "publish-page__hint");
                builder.AddContent(124, LV["VoicePicker_Loading"]);
                builder.CloseElement();
            }
            else if (_marketplaceVoices.Count == 0)
            {
                // Shown after a completed load that returned no listings.
                builder.OpenElement(125, "p");
                builder.AddAttribute(126, "class", "publish-page__hint");
                builder.AddContent(127, L["PublishAudio_Marketplace_Empty"]);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(128, "div");
                builder.AddAttribute(129, "class", "narration-options__voice-picker");

                builder.OpenElement(130, "label");
                builder.AddAttribute(131, "class", "narration-options__voice-picker-label");
                builder.AddAttribute(132, "for", "marketplace-voice-select");
                builder.AddContent(133, LV["VoicePicker_Label"]);
                builder.CloseElement();

                builder.OpenElement(134, "select");
                builder.AddAttribute(135, "id", "marketplace-voice-select");
                builder.AddAttribute(136, "class", "os-input");
                builder.AddAttribute(137, "data-testid", "marketplace-voice-picker");
                // The select carries no value attribute. The current listing is marked by the
                // selected attribute on its option.
                builder.AddAttribute(138, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnMarketplaceVoiceChanged));
                foreach (var listing in _marketplaceVoices)
                {
                    builder.OpenElement(139, "option");
                    builder.AddAttribute(140, "value", listing.ListingId);
                    // Compares the nullable stored id with each listing, so no option is marked
                    // when nothing is stored.
                    builder.AddAttribute(141, "selected", _selectedMarketplaceListingId == listing.ListingId);
                    builder.AddContent(142, listing.DisplayName);
                    builder.AddContent(143, " (");
                    builder.AddContent(144, listing.Language);
                    builder.AddContent(145, ") — ");
                    // The localized format receives CreditsPerUse as its only argument.
                    builder.AddContent(146, string.Format(L["PublishAudio_Marketplace_CostPerUse"].Value, listing.CreditsPerUse));
                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.CloseElement();

                // The cost hint reads the stored credits, which the handlers set together with the
                // listing id.
                if (_selectedMarketplaceListingId.HasValue)
                {
                    builder.OpenElement(147, "p");
                    builder.AddAttribute(148, "class", "publish-page__hint");
                    builder.AddContent(149, string.Format(L["PublishAudio_Marketplace_CostHint"].Value, _selectedMarketplaceCreditsPerUse));
                    builder.CloseElement();
                }
            }

            builder.CloseElement();
        }
        else if (_selectedProvider == StoryAudioProvider.Professional && ShowProfessionalTab)
        {
            // A seeded Professional provider with the tab hidden skips this panel and falls
            // through to the prebuilt list checks.
            builder.OpenElement(150, "div");
            builder.AddAttribute(151, "class", "narration-options__professional-panel");
            builder.AddAttribute(152, "data-testid", "professional-speakers-panel");

            builder.OpenElement(153, "p");
            builder.AddAttribute(154, "class", "narration-options__professional-explainer");
            builder.AddContent(155, L["PublishAudio_Provider_Professional_Explainer"]);
            builder.CloseElement();

            builder.OpenElement(156, "a");
            builder.AddAttribute(157, "class", "os-btn os-btn-primary");
            builder.AddAttribute(158, "data-testid", "browse-professional-speakers");
            builder.AddAttribute(159, "href", ProfessionalBrowseHref);
            builder.AddContent(160, L["PublishAudio_Provider_Professional_BrowseCta"]);
            builder.CloseElement();

            builder.CloseElement();
        }
        else if (_loadingVoices)
        {
            // Shown during any prebuilt voice fetch, both on init and after a provider switch.
            builder.OpenElement(161, "p");
            builder.AddAttribute(162, "class", "publish-page__hint");
            builder.AddContent(163, L["PublishAudio_LoadingVoices"]);
            builder.CloseElement();
        }
        else if (_voices.Count == 0)
        {
            // The localized format receives the Language parameter as its only argument.
            builder.OpenElement(164, "p");
            builder.AddAttribute(165, "class", "publish-page__hint");
            builder.AddContent(166, string.Format(L["PublishAudio_NoVoices"].Value, Language));
            builder.CloseElement();
        }
        else
        {
            // Each non-empty gender bucket becomes its own group with a heading and a list.
            foreach (var group in GroupedVoices())
            {
                builder.OpenElement(167, "div");
                builder.AddAttribute(168, "class", "narration-options__voice-group");
                builder.AddAttribute(169, "data-testid", "narration-voice-group");

                builder.OpenElement(170, "h3");
                builder.AddAttribute(171, "class", "narration-options__voice-group-title");
                builder.AddContent(172, GenderLabel(group.Key));
                builder.CloseElement();

                builder.OpenElement(173, "ul");
                builder.AddAttribute(174, "class", "narration-options__voice-list");
                foreach (var voice in group.Value)
                {
                    // Selection is matched by ShortName, which is the value SelectVoice stores and
                    // the value the event reports.
                    var isSelected = _selectedVoice == voice.ShortName;
                    builder.OpenElement(175, "li");
                    builder.AddAttribute(176, "class", "narration-options__voice-row " + (isSelected ? "is-selected" : ""));
                    // Clicking the row and changing the radio both call SelectVoice. Each lambda
                    // captures its own voice because foreach gives a fresh variable on every pass.
                    builder.AddAttribute(177, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectVoice(voice.ShortName)));

                    builder.OpenElement(178, "input");
                    builder.AddAttribute(179, "type", "radio");
                    builder.AddAttribute(180, "name", "voice");
                    builder.AddAttribute(181, "checked", isSelected);
                    builder.AddAttribute(182, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => SelectVoice(voice.ShortName)));
                    builder.CloseElement();

                    builder.OpenElement(183, "span");
                    builder.AddAttribute(184, "class", "narration-options__voice-name");
                    builder.AddContent(185, voice.DisplayName);
                    builder.CloseElement();

                    builder.OpenElement(186, "span");
                    builder.AddAttribute(187, "class", "narration-options__voice-locale");
                    builder.AddContent(188, voice.Locale);
                    builder.CloseElement();

                    // The HD badge is drawn only for voices the API marks as IsHd.
                    if (voice.IsHd)
                    {
                        builder.OpenElement(189, "span");
                        builder.AddAttribute(190, "class", "narration-options__voice-hd");
                        builder.AddContent(191, L["Voice_HdBadge"]);
                        builder.CloseElement();
                    }

                    builder.OpenElement(192, "button");
                    builder.AddAttribute(193, "class", "narration-options__voice-sample");
                    builder.AddAttribute(194, "type", "button");
                    builder.AddAttribute(195, "aria-label", L["Voice_SamplePlay"].Value);
                    builder.AddAttribute(196, "title", L["Voice_SamplePlay"].Value);
                    // The sample button passes the whole VoiceDto, so PlaySampleAsync can use
                    // PreviewUrl before it falls back to ShortName.
                    builder.AddAttribute(197, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PlaySampleAsync(voice)));
                    builder.AddContent(198, "🔊");
                    builder.CloseElement();

                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.CloseElement();
            }
        }

        // Closes the root div opened at the top of the render.
        builder.CloseElement();
    }
}
