using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs.Reader;
using GarreLor.Shared.Reader;

namespace GarreLor.App.Shared.Components;

/// <summary>
/// Per-story reader-customization panel, opened from the reader
/// settings sheet. Edits the shared Story Customization overlay — a skin plus a
/// motif (border) and a decoration (cover ornament) per title, shared by every
/// format of the same title. Reused unchanged by Web and Mobile (the only seam
/// is the skin token vocabulary, resolved by the host's shell theme).
///
/// Motif / decoration / skin are a fixed catalogue (<see cref="ReaderOrnamentCatalogue"/>
/// and <see cref="ReaderSkinCatalogue"/>); ornaments are inline SVG via the active
/// <see cref="IOrnamentInlineSvgProvider"/>. Selection edits local state; the overlay
/// is sent in one bulk PUT on Save, the skin riding along as its own placement.
///
/// Live preview + picker redesign: picking a motif/
/// decoration/skin fires <see cref="OnPlacementsChanged"/> with the current overlay
/// so the host reader composites it over what is already rendered — no save, no
/// refetch. Each ornament option shows an inline SVG thumbnail beside its name when
/// one is available; the size and mode lists are plain text buttons. The overlay
/// only persists on Save.
/// </summary>
public partial class ReaderCustomizePanel : IAsyncDisposable
{
    [Inject] private ILogger<ReaderCustomizePanel> Logger { get; set; } = default!;
    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private IShareUrlService ShareUrls { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;

    /// <summary>Host API client (apiClient for the active platform).</summary>
    [Inject] private IGarreLorApiClient ApiClient { get; set; } = default!;

    /// <summary>The active platform's ornament-inline-SVG provider.</summary>
    [Inject] public IOrnamentInlineSvgProvider OrnamentSvgProvider { get; set; } = default!;

    /// <summary>
    /// The localizer, injected as the concrete generic type so `L[...]` resolves to
    /// the marker type's resources.
    /// </summary>
    [Inject] private IStringLocalizer<ComponentsResource> L { get; set; } = default!;

    /// <summary>The story whose overlay this panel edits.</summary>
    [Parameter] public int StoryId { get; set; }

    /// <summary>The story's slug — used to build the gift-link URL to copy.</summary>
    [Parameter] public string? StorySlug { get; set; }

    /// <summary>Raised when the signed-in reader asks to close the panel (back to the settings sheet).</summary>
    [Parameter] public EventCallback OnClose { get; set; }

    /// <summary>
    /// Raised with the in-progress visualizations (border, decoration, skin)
    /// on every selection change, so the host can re-run its
    /// margin-safe placement and render the overlay immediately. Also fired
    /// after a successful Save with the saved overlay.
    /// </summary>
    [Parameter] public EventCallback<IReadOnlyList<OrnamentPlacementDto>> OnPlacementsChanged { get; set; }

    /// <summary>The three slots a reader composes in the ornaments section — Dedication has its own section.</summary>
    private static readonly OrnamentSlot[] OrnamentSlots = { OrnamentSlot.Frame, OrnamentSlot.Header, OrnamentSlot.Corners };

    /// <summary>
    /// A missing key means None for that slot. A present key always holds a non-null id, because
    /// null picks remove the key.
    /// </summary>
    private readonly Dictionary<OrnamentSlot, string?> _selected = new();
    private string? _skinId;
    /// <summary>The dedication inscription — local edit state, sent with the placement on Save.</summary>
    private string _dedicationText = string.Empty;
    /// <summary>
    /// The dedication's font/size/color/mode wire ids, mirroring <see cref="_skinId"/>.
    /// Null when unset: each falls back to its catalogue default (see <see cref="BuildPlacements"/>).
    /// </summary>
    private string? _fontId;
    private string? _sizeId;
    private string? _colorId;
    private string? _modeId;
    private bool _isLoading = true;
    private bool _hasCustomization;
    private string? _giftLinkError;
    /// <summary>Token of the gift link shown as just copied — drives the copied flash.</summary>
    private string? _copiedToken;
    /// <summary>
    /// Starts empty so the gift list renders nothing until a load or refresh replaces it.
    /// </summary>
    private IReadOnlyList<GiftLinkDto> _giftLinks = System.Array.Empty<GiftLinkDto>();
    /// <summary>When true, the create button is disabled to prevent duplicate tokens on a double-click.</summary>
    private bool _isCreatingGiftLink;
    private string _giftLinkLabel = string.Empty;

    /// <summary>Elements for the per-link remove-confirmation dialog.</summary>
    private ElementReference _removeDialogRef;
    private string? _removeDialogToken;
    private bool _removeDialogOpen;

    /// <summary>
    /// Canonical signal that a gift-link email was actually queued (<see cref="HttpStatusCode.Accepted"/>),
    /// rendered as a small inline confirmation in the gift-links section. Reset when a dialog opens.
    /// </summary>
    private bool _giftEmailSuccess;
    private ElementReference _emailDialogRef;
    private string? _emailDialogToken;
    private bool _emailDialogOpen;
    private string _emailRecipient = string.Empty;
    private string _emailMessage = string.Empty;
    private string? _emailError;
    /// <summary>True while the send request is in flight — disables inputs and prevents a duplicate send on a double-click.</summary>
    private bool _isSendingEmail;
    /// <summary>Whether Save was attempted and rejected/failed — renders the inline error.</summary>
    private bool _saveError;
    /// <summary>True while the bulk save request is in flight — the button shows the saving label and is disabled to prevent double-click.</summary>
    private bool _isSaving;
    /// <summary>Hard cap on the typed dedication inscription (wire shape has no explicit cap).</summary>
    private const int MaxDedicationLength = 120;
    /// <summary>Hard cap on a gift link's label.</summary>
    private const int MaxGiftLinkLabelLength = 60;
    /// <summary>Hard cap on the recipient's gift-email message, mirroring the API's 500-char limit so input can't exceed it client-side.</summary>
    private const int MaxGiftEmailMessageLength = 500;

    protected override async Task OnInitializedAsync()
    {
        // Logged-in only by contract — the reader opens this panel straight away.
        _ = AuthState.IsLoggedIn;

        // Set again before the first await, so the spinner shows until the fetch settles.
        _isLoading = true;
        try
        {
            // On failure ApplyCustomization is never called, so the panel keeps its field
            // defaults: nothing selected, no gift links and the gift section hidden.
            var dto = await ApiClient.GetStoryCustomizationAsync(StoryId);
            ApplyCustomization(dto);
        }
        catch (Exception ex)
        {
            // Transport failure (a warning, not an error). Renders
            // as a fresh-state panel; the next Save round-trip authoritatively reflects
            // the server.
            Logger.LogWarning(ex, "ReaderCustomizePanel initial customization fetch failed. StoryId={StoryId}", StoryId);
        }
        finally
        {
            // Cleared in finally so the spinner gives way to the panel even when the fetch throws.
            _isLoading = false;
        }
    }

    /// <summary>
    /// Mirror local dialog-opened flags to the native top layer — the
    /// declarative mirror of `showModal()`. Uses the shared `garrelorDialog` interop,
    /// registered once by the host.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Runs after every render cycle, so the top-layer dialog is re-synced
        // whenever any local state changes.
        await SyncDialogAsync(_removeDialogRef, _removeDialogToken is not null,
            open => _removeDialogOpen = open, _removeDialogOpen);
        await SyncDialogAsync(_emailDialogRef, _emailDialogToken is not null,
            open => _emailDialogOpen = open, _emailDialogOpen);
    }

    /// <summary>
    /// Shared open/close mirror for both dialogs. The open flag flips to true only after `show`
    /// succeeds, so a failed show is simply retried on the next render. Each render calls this with
    /// the token-derived wish, so setting or clearing the token is all that opening or closing a
    /// dialog takes.
    /// </summary>
    private async Task SyncDialogAsync(ElementReference dialogRef, bool shouldBeOpen, System.Action<bool> setOpen, bool isOpen)
    {
        if (shouldBeOpen && !isOpen)
        {
            try
            {
                // `show` is called only on the closed-to-open edge. Re-rendering while the dialog
                // is already open makes no further interop call.
                await JS.InvokeVoidAsync("garrelorDialog.show", dialogRef);
                setOpen(true);
            }
            // InvalidOperationException covers ElementReference unbound in TestContext (unit tests
            // render synchronously before OnAfterRender fires); JS interop failures cover the runtime.
            catch (Exception ex) when (ex is InvalidOperationException or JSException or JSDisconnectedException)
            {
                Logger.LogWarning(ex, "ReaderCustomizePanel: garrelorDialog.show interop failed. StoryId={StoryId}", StoryId);
            }
        }
        else if (!shouldBeOpen && isOpen)
        {
            // Close the top-layer dialog through the shared interop.
            try
            {
                await JS.InvokeVoidAsync("garrelorDialog.close", dialogRef);
            }
            catch (Exception ex) when (ex is InvalidOperationException or JSException or JSDisconnectedException)
            {
                // Dialog may have been force-removed before close resolved — non-fatal.
            }
            // Cleared even when the close interop threw, so the next render does not keep retrying
            // a close on an element that may already be gone.
            setOpen(false);
        }
    }

    private void ApplyCustomization(StoryCustomizationDto? dto)
    {
        // Every piece of local state is reset first, so values from an earlier load cannot survive
        // into a DTO that omits them.
        _selected.Clear();
        _dedicationText = string.Empty;
        _skinId = null;
        _fontId = null;
        _sizeId = null;
        _colorId = null;
        _modeId = null;
        // A null DTO counts as no customization, which hides the gift-links section.
        _hasCustomization = dto?.Exists ?? false;
        // Story-scoped: loaded once here, refreshed only after our own create/remove.
        _giftLinks = dto?.GiftLinks ?? System.Array.Empty<GiftLinkDto>();
        if (dto is null)
        {
            return;
        }

        // When a slot appears more than once, the later placement wins, because every branch
        // assigns rather than adds.
        foreach (var placement in dto.Placements)
        {
            // Placements whose slot name doesn't parse are skipped.
            if (!System.Enum.TryParse<OrnamentSlot>(placement.Slot, out var slot))
            {
                continue;
            }

            // The skin rides the same wire as the three slots; an unknown id (e.g. a
            // future catalogue entry) is ignored rather than shown as an ghost chip.
            if (slot == OrnamentSlot.Skin)
            {
                // Unlike the ornament slots, an unknown skin id is dropped here. Saving will then
                // omit the skin.
                _skinId = ReaderSkinCatalogue.IsValid(placement.OrnamentId) ? placement.OrnamentId : null;
                continue;
            }

            // Ornament ids are stored without catalogue validation. An unknown id leaves every
            // option for that slot, including None, unhighlighted.
            _selected[slot] = placement.OrnamentId;

            // The wording + options tuple (text/font/size/color/mode) rides the Dedication
            // placement. Each option id is validated against its catalogue
            // so an unknown / future / legacy value renders the chips with none selected
            // rather than a ghost option.
            if (slot == OrnamentSlot.Dedication)
            {
                // The Dedication motif is kept in `_selected` (above) while its text and style
                // live in separate fields. BuildPlacements joins them again.
                _dedicationText = placement.Text ?? string.Empty;
                _fontId = DedicationStyleCatalogue.IsValidFont(placement.FontId) ? placement.FontId : null;
                _sizeId = DedicationStyleCatalogue.IsValidSize(placement.SizeId) ? placement.SizeId : null;
                _colorId = DedicationStyleCatalogue.IsValidColor(placement.ColorId) ? placement.ColorId : null;
                _modeId = DedicationStyleCatalogue.IsValidMode(placement.ModeId) ? placement.ModeId : null;
            }
        }
    }

    private static IEnumerable<ReaderOrnamentEntry> CatalogueFor(OrnamentSlot slot) =>
        ReaderOrnamentCatalogue.Entries
            .Where(o => o.Slot == slot)
            .OrderBy(o => o.SortOrder);

    /// <summary>
    /// The inline-SVG thumbnail for an ornament option, or null on a stale /
    /// unknown id — the option then simply shows no thumbnail.
    /// </summary>
    private MarkupString? OrnamentThumb(string ornamentId) =>
        OrnamentSvgProvider.TryGetMarkup(ornamentId, out var svg) ? svg : null;

    private bool IsSelected(OrnamentSlot slot, string? ornamentId)
    {
        // A slot with no entry counts as null, which is what highlights the None button.
        var current = _selected.TryGetValue(slot, out var value) ? value : null;
        return string.Equals(current, ornamentId, System.StringComparison.Ordinal);
    }

    /// <summary>
    /// Whether <paramref name="optionId"/> is the active choice for a dedication style
    /// axis, resolved against its catalogue default — an unset (null) choice still
    /// highlights the default chip, matching what the reader actually renders.
    /// </summary>
    private static bool IsStyleSelected(string? currentId, string optionId, string defaultId) =>
        string.Equals(currentId ?? defaultId, optionId, System.StringComparison.Ordinal);

    private static string OptionClass(bool active) =>
        "reader-customize-panel__option" + (active ? " reader-customize-panel__option--active" : string.Empty);

    /// <summary>The styling for a skin chip — same active treatment as an ornament option.</summary>
    private string SkinChipClass(string? skinId) =>
        "reader-customize-panel__skin-chip" + (_skinId == skinId ? " reader-customize-panel__skin-chip--active" : string.Empty);

    private async Task SelectAsync(OrnamentSlot slot, string? ornamentId)
    {
        // Logged-in only by contract — the reader entry point only surfaces this panel to signed-in users.
        _ = AuthState.IsLoggedIn;

        if (ornamentId is null)
        {
            // The slot is removed rather than set to null. BuildPlacements only emits slots that
            // have an entry.
            _selected.Remove(slot);
            // A dedication is meaningless without a motif — picking "none" clears the
            // typed inscription too (the placement won't be sent, so local state resets).
            if (slot == OrnamentSlot.Dedication)
            {
                // Only the text is cleared. Font, size, colour and mode stay set and come back if
                // a motif is picked again.
                _dedicationText = string.Empty;
            }
        }
        else
        {
            _selected[slot] = ornamentId;
        }

        await NotifyPreviewAsync();
    }

    /// <summary>Pick (or clear) the skin; propagates to the reader immediately like a motif.</summary>
    private async Task SelectSkinAsync(string? skinId)
    {
        // Logged-in only by contract — the reader entry point only surfaces this panel to signed-in users.
        _ = AuthState.IsLoggedIn;

        _skinId = skinId;
        await NotifyPreviewAsync();
    }

    /// <summary>Pick a Dedication typeface; propagates to the reader immediately like a motif/skin.</summary>
    private async Task SelectFontAsync(string fontId)
    {
        _fontId = fontId;
        await NotifyPreviewAsync();
    }

    /// <summary>Pick a Dedication size; propagates to the reader immediately.</summary>
    private async Task SelectSizeAsync(string sizeId)
    {
        _sizeId = sizeId;
        await NotifyPreviewAsync();
    }

    /// <summary>Pick a Dedication color; propagates to the reader immediately.</summary>
    private async Task SelectColorAsync(string colorId)
    {
        _colorId = colorId;
        await NotifyPreviewAsync();
    }

    /// <summary>Pick a Dedication display mode; propagates to the reader immediately.</summary>
    private async Task SelectModeAsync(string modeId)
    {
        _modeId = modeId;
        await NotifyPreviewAsync();
    }

    /// <summary>
    /// The dedication inscription input changed. Clamped to the cap; propagates to
    /// the reader immediately.
    /// </summary>
    private async Task HandleDedicationInput(Microsoft.AspNetCore.Components.ChangeEventArgs e)
    {
        var raw = e.Value?.ToString() ?? string.Empty;
        // The markup's maxlength already limits typing. This clamp also covers values that reach
        // the handler by other routes. For example, a 150-character value is stored as its first
        // 120 characters.
        _dedicationText = raw.Length > MaxDedicationLength ? raw.Substring(0, MaxDedicationLength) : raw;
        await NotifyPreviewAsync();
    }

    /// <summary>
    /// Fires <see cref="OnPlacementsChanged"/> with the in-progress overlay so the
    /// host re-runs its margin-safe placement and renders immediately.
    /// Nothing persists — the overlay only reaches the server on <see cref="SaveAsync"/>.
    /// </summary>
    private Task NotifyPreviewAsync()
    {
        // With no host listener the preview is skipped, so selections still change local state and
        // are still saved.
        if (!OnPlacementsChanged.HasDelegate)
        {
            return Task.CompletedTask;
        }

        // A fresh list is built for each notification, so the host never holds a reference that
        // later edits would mutate.
        return OnPlacementsChanged.InvokeAsync(BuildPlacements());
    }

    /// <summary>
    /// Maps a catalogue default to null so the wire carries "absent" for it. For example, ("serif",
    /// "serif") gives null, any other id passes through, and null stays null.
    /// </summary>
    private static string? NullIfDefault(string? id, string defaultId) =>
        string.Equals(id, defaultId, System.StringComparison.Ordinal) ? null : id;

    /// <summary>
    /// Renders the current picker selections as placements — border, decoration,
    /// skin, and the accompanying dedication inscription/motif/style. The ONLY
    /// placement source for both paths: the live preview sends exactly what Save
    /// persists (the two can no longer drift).
    /// </summary>
    private List<OrnamentPlacementDto> BuildPlacements()
    {
        var placements = new List<OrnamentPlacementDto>();
        // Placements go out in the fixed order Border, TopDecoration, BottomDecoration, then
        // Dedication, then Skin. A slot holding no entry in `_selected` is omitted rather than
        // sent empty.
        foreach (var slot in OrnamentSlots)
        {
            if (_selected.TryGetValue(slot, out var ornamentId) && ornamentId is not null)
            {
                placements.Add(new OrnamentPlacementDto(slot.ToString(), ornamentId, string.Empty));
            }
        }

        // The dedication pairs a typed inscription with a motif (both ride one placement).
        // The inscription is trimmed and capped for the wire; an omitted motif selection
        // defaults to the first catalogue entry — but only when there is an inscription
        // to render. The style options (font, size, color, mode) go out ONLY when off
        // their catalogue default: a default-styled dedication persists exactly as before
        // (null/absent contract), and the server treats absent = source default.
        var dedicationText = (_dedicationText ?? string.Empty).Trim();
        // Trim runs before the cap, so surrounding spaces never count toward the 120 characters.
        // For example, 5 leading spaces plus 118 letters trims to 118 letters and is kept whole,
        // while 130 letters are cut to the first 120.
        if (dedicationText.Length > MaxDedicationLength)
        {
            dedicationText = dedicationText.Substring(0, MaxDedicationLength);
        }

        var dedicationMotif = _selected.TryGetValue(OrnamentSlot.Dedication, out var motifId) ? motifId : null;
        // Only an inscription forces a motif. An empty or whitespace-only text with no motif
        // chosen produces no Dedication placement.
        if (dedicationMotif is null && dedicationText.Length > 0)
        {
            // Fallback motif is the first Dedication entry by SortOrder. If the catalogue has no
            // Dedication entries this yields null, and the typed inscription is not sent at all.
            dedicationMotif = CatalogueFor(OrnamentSlot.Dedication)
                .Select(o => o.Id)
                .FirstOrDefault();
        }

        // Font, size, colour and mode travel only on the Dedication placement. Style picks made
        // with no motif and no text are therefore neither previewed nor saved.
        if (dedicationMotif is not null)
        {
            placements.Add(new OrnamentPlacementDto(
                OrnamentSlot.Dedication.ToString(),
                dedicationMotif,
                dedicationText.Length > 0 ? dedicationText : null,
                NullIfDefault(_fontId, "serif"),
                NullIfDefault(_sizeId, "md"),
                NullIfDefault(_colorId, "theme"),
                NullIfDefault(_modeId, "footer")));
        }

        // The skin rides the same wire as its own Skin placement — shared by every
        // format of the title like the motif and decoration.
        if (_skinId is not null)
        {
            placements.Add(new OrnamentPlacementDto(OrnamentSlot.Skin.ToString(), _skinId, string.Empty));
        }

        return placements;
    }

    private async Task SaveAsync()
    {
        // Logged-in only by contract — the reader entry point only surfaces this panel to signed-in users.
        _ = AuthState.IsLoggedIn;

        // Double-click guard.
        if (_isSaving)
        {
            return;
        }

        // The busy flag is set before the first await, so a second click during the request
        // returns early at the guard above.
        _isSaving = true;
        _saveError = false;
        try
        {
            // The overlay is sent WHOLESALE — the server replaces every placement
            // on each save, so all slots always travel together from local state.
            var placements = BuildPlacements();

            // All of the placements are sent in one request. A slot left out of the list is
            // cleared server-side, so the list must always be built from the full local state.
            var accepted = await ApiClient.SaveStoryCustomizationAsync(
                StoryId, new StoryCustomizationUpdateDto(placements));

            // The preview is re-fired only after an accepted save. After a rejection the live
            // preview still shows the unsaved choices.
            if (accepted)
            {
                // Re-fetch so hasCustomization reflects the just-persisted overlay.
                var refreshed = await ApiClient.GetStoryCustomizationAsync(StoryId);
                // A null refresh keeps the previous flag and links rather than hiding the
                // gift-links section.
                _hasCustomization = refreshed?.Exists ?? _hasCustomization;
                // Gift links are untouched by decoration saves, but the response already
                // carries them — refresh so the shared DTO stays authoritative.
                _giftLinks = refreshed?.GiftLinks ?? _giftLinks;
                // Feed the saved overlay back through the same preview channel.
                await NotifyPreviewAsync();
            }
            else
            {
                // Server rejection — inline error, panel stays open. A warning, not an
                // error: the user saw the failure and can retry.
                Logger.LogWarning(
                    "ReaderCustomizePanel save rejected. StoryId={StoryId}", StoryId);

                _saveError = true;
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "ReaderCustomizePanel save failed. StoryId={StoryId}", StoryId);
            _saveError = true;
        }
        finally
        {
            // Reset in finally so the Save button re-enables after success, rejection or exception
            // alike.
            _isSaving = false;
        }
    }

    /// <summary>
    /// The reader-facing URL for a gift token — the same story-read route the reader
    /// renders, carrying `?gift=`. Built from the shared
    /// client-side share-URL helper.
    /// </summary>
    private string BuildGiftUrl(string token) =>
        $"{ShareUrls.BuildStoryReadUrl(StorySlug ?? string.Empty, 1)}?gift=" + System.Uri.EscapeDataString(token);

    /// <summary>Re-reads the story's gift links.</summary>
    private async Task RefreshGiftLinksAsync()
    {
        _ = AuthState.IsLoggedIn;
        _giftLinks = await ApiClient.GetGiftLinksAsync(StoryId);
    }

    /// <summary>
    /// Creates a new own gift link, then re-lists. The reader chose this Save-free path —
    /// the link lives server-side immediately, independent of customization. Double-click
    /// guard (mirrors SaveAsync pattern) prevents two tokens from being minted.
    /// </summary>
    private async Task CreateGiftLinkAsync()
    {
        _ = AuthState.IsLoggedIn;

        if (_isCreatingGiftLink)
        {
            return;
        }

        _isCreatingGiftLink = true;
        _giftLinkError = null;
        _giftEmailSuccess = false;
        try
        {
            // A blank or whitespace-only label is sent as null rather than as an empty string.
            var trimmedLabel = _giftLinkLabel.Trim();
            var createdLink = await ApiClient.CreateGiftLinkAsync(
                StoryId, trimmedLabel.Length > 0 ? trimmedLabel : null);

            // A null result is treated as a failed create: the error is shown and the list is not
            // re-read.
            if (createdLink is null)
            {
                Logger.LogWarning("ReaderCustomizePanel gift-link create failed. StoryId={StoryId}", StoryId);
                _giftLinkError = "Reader_GiftLinks_CreateError";
                return;
            }

            // The typed label is cleared only after a successful create, so a failed attempt keeps
            // it for a retry.
            _giftLinkLabel = string.Empty;
            await RefreshGiftLinksAsync();
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "ReaderCustomizePanel gift-link create threw. StoryId={StoryId}", StoryId);
            _giftLinkError = "Reader_GiftLinks_CreateError";
        }
        finally
        {
            // Reset in finally so the create button re-enables on every path, including the early
            // return above.
            _isCreatingGiftLink = false;
        }
    }

    /// <summary>
    /// Opens the remove-link confirmation dialog. The dialog's card
    /// only renders once <see cref="_removeDialogToken"/> is set; the dialog is shown
    /// in OnAfterRenderAsync once the element reference is bound.
    /// </summary>
    private void OpenRemoveDialog(string token)
    {
        // Any earlier error and success messages are cleared, so only the outcome of this removal
        // is shown.
        _giftLinkError = null;
        _giftEmailSuccess = false;
        _removeDialogToken = token;
    }

    private void CloseRemoveDialog()
    {
        // Closing is done by clearing the token. SyncDialogAsync then closes the native dialog
        // after the render.
        _removeDialogToken = null;
    }

    /// <summary>
    /// Native dialog close event. Clears the flag and token so OnAfterRenderAsync
    /// does not re-open a dialog the user just dismissed.
    /// </summary>
    private void HandleRemoveDialogNativeClose()
    {
        // The native dialog is already closed here, so the open flag is cleared directly. Clearing
        // the token as well stops the next render from reopening it.
        _removeDialogOpen = false;
        _removeDialogToken = null;
    }

    /// <summary>Actually removes the chosen gift link server-side, then re-lists.</summary>
    private async Task ConfirmRemoveGiftLinkAsync()
    {
        _ = AuthState.IsLoggedIn;

        var token = _removeDialogToken;
        if (token is null)
        {
            return;
        }

        // The token is cleared before the request is awaited. The dialog then closes on the next
        // render, and a second click on confirm hits the null-token return instead of deleting
        // twice.
        _removeDialogToken = null;

        try
        {
            // On a false result or an exception the list is left as it was. Only a confirmed
            // removal triggers a re-list.
            var removed = await ApiClient.DeleteGiftLinkAsync(StoryId, token);

            if (!removed)
            {
                Logger.LogWarning("ReaderCustomizePanel gift-link remove failed. StoryId={StoryId}", StoryId);
                _giftLinkError = "Reader_GiftLinks_RemoveError";
                return;
            }

            await RefreshGiftLinksAsync();
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "ReaderCustomizePanel gift-link remove threw. StoryId={StoryId}", StoryId);
            _giftLinkError = "Reader_GiftLinks_RemoveError";
        }
    }

    /// <summary>
    /// Copies a link's URL through the shared client-side helper and flashes the
    /// copied label on that row.
    /// </summary>
    private async Task CopyGiftLinkAsync(string token)
    {
        try
        {
            // The flash runs only when the interop reports a successful copy. A false result or a
            // thrown error leaves the button label unchanged.
            var copied = await JS.InvokeAsync<bool>("garrelorShare.copy", BuildGiftUrl(token));
            if (copied)
            {
                _copiedToken = token;
                StateHasChanged();
                // The copied label stays for 2000 ms. StateHasChanged is called explicitly on both
                // sides of the delay because the handler is still running.
                await System.Threading.Tasks.Task.Delay(2000);
                _copiedToken = null;
                StateHasChanged();
            }
        }
        catch
        {
            // Clipboard interop failed (permission/transport) — non-fatal.
        }
    }

    /// <summary>Opens the gift-link email dialog for the chosen link row.</summary>
    private void OpenEmailDialog(string token)
    {
        // Each opening starts from blank fields and no error, and clears the earlier success note.
        _emailDialogToken = token;
        _emailRecipient = string.Empty;
        _emailMessage = string.Empty;
        _emailError = null;
        _giftEmailSuccess = false;
        // The busy flag is reset here as well, so a new dialog opens with enabled inputs.
        _isSendingEmail = false;
    }

    private void CloseEmailDialog()
    {
        // Release blocked while their own request is in flight — prevents an orphaned
        // in-flight send continuing to run after the dialog element has been torn down.
        if (_isSendingEmail)
        {
            // Cancel and backdrop clicks are ignored while a send is in flight. The dialog closes
            // only once the request has settled.
            return;
        }

        // The card disappears on re-render, and the native dialog is then closed by
        // SyncDialogAsync.
        _emailDialogToken = null;
    }

    /// <summary>
    /// Native dialog close event. Clears the flag and token so OnAfterRenderAsync
    /// does not re-open a dialog the user dismissed.
    /// </summary>
    private void HandleEmailDialogNativeClose()
    {
        // Same as the remove dialog. A native dismissal, such as Escape, still clears the token
        // even while a send is in flight.
        _emailDialogOpen = false;
        _emailDialogToken = null;
    }

    /// <summary>Backdrop click closes the dialog; clicks inside the card stop propagation.</summary>
    private void HandleEmailDialogBackdropClick()
    {
        // Backdrop clicks go through the same in-flight guard as Cancel.
        CloseEmailDialog();
    }

    /// <summary>Clamps the message input to <see cref="MaxGiftEmailMessageLength"/> (mirrors the dedication input pattern).</summary>
    private void HandleEmailMessageInput(Microsoft.AspNetCore.Components.ChangeEventArgs e)
    {
        var raw = e.Value?.ToString() ?? string.Empty;
        // Same clamp for the email message, keeping the counter at or below 500/500.
        _emailMessage = raw.Length > MaxGiftEmailMessageLength ? raw.Substring(0, MaxGiftEmailMessageLength) : raw;
    }

    /// <summary>
    /// Client-side validation uses <see cref="MailAddress"/>'s static
    /// <c>TryCreate</c> before the send request goes out.
    /// </summary>
    private async Task SendGiftEmailAsync()
    {
        _ = AuthState.IsLoggedIn;

        // Blocks a second send while one is in flight, and a click arriving after the dialog has
        // closed.
        if (_isSendingEmail || _emailDialogToken is not { } token)
        {
            return;
        }

        // The trimmed address is both validated and sent. An empty or whitespace-only entry fails
        // TryCreate and shows the invalid-address message without a request.
        var recipient = _emailRecipient.Trim();

        if (!MailAddress.TryCreate(recipient, out _))
        {
            _emailError = "Reader_GiftEmail_InvalidAddress";
            return;
        }

        // Set only after validation passes, so an invalid address never disables the inputs.
        _isSendingEmail = true;
        _emailError = null;
        try
        {
            var trimmedMessage = _emailMessage.Trim();
            // The culture's two-letter ISO code is sent alongside the request.
            var status = await ApiClient.SendGiftLinkEmailAsync(
                StoryId,
                token,
                recipient,
                trimmedMessage.Length > 0 ? trimmedMessage : null,
                System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName);

            // Only 202 counts as success. Every other status keeps the dialog open with an error
            // key, which the markup passes through the localizer.
            switch (status)
            {
                case HttpStatusCode.Accepted:
                    _giftEmailSuccess = true;
                    // Clearing the token closes the dialog on the next render. The success note
                    // then shows in the gift-links section.
                    _emailDialogToken = null;
                    break;
                case HttpStatusCode.BadRequest:
                    Logger.LogWarning(
                        "Gift email rejected as invalid address. StoryId={StoryId}", StoryId);
                    _emailError = "Reader_GiftEmail_InvalidAddress";
                    break;
                case HttpStatusCode.UnprocessableEntity:
                    Logger.LogWarning(
                        "Gift email blocked by content rules. StoryId={StoryId}", StoryId);
                    _emailError = "Reader_GiftEmail_ContentBlocked";
                    break;
                case HttpStatusCode.TooManyRequests:
                    Logger.LogWarning(
                        "Gift email rate-limited. StoryId={StoryId}", StoryId);
                    _emailError = "Reader_GiftEmail_RateLimited";
                    break;
                default:
                    Logger.LogWarning(
                        "Gift email send failed. StoryId={StoryId} Status={Status}", StoryId, (int)status);
                    _emailError = "Reader_GiftEmail_Failed";
                    break;
            }
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "Gift email send threw. StoryId={StoryId}", StoryId);
            _emailError = "Reader_GiftEmail_Failed";
        }
        finally
        {
            // Reset in finally so the inputs and Cancel re-enable after an error, letting the
            // reader correct and resend.
            _isSendingEmail = false;
        }
    }

    /// <summary>
    /// Close any open native dialogs on component disposal so they are not left
    /// dangling after the panel is navigated away from or removed from the tree.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        // Only dialogs recorded as open are closed. Interop errors are swallowed because the
        // circuit or page may already be gone during disposal.
        if (_removeDialogOpen)
        {
            try { await JS.InvokeVoidAsync("garrelorDialog.close", _removeDialogRef); } catch { }
        }
        if (_emailDialogOpen)
        {
            try { await JS.InvokeVoidAsync("garrelorDialog.close", _emailDialogRef); } catch { }
        }
    }
}
