using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using GarreLor.App.Shared.Resources;
using GarreLor.Domain.Entities;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Pages.Stories.Components;

/// <summary>
/// Immutable snapshot of the user's current picks inside
/// <see cref="AddAudioDialog"/>.
/// </summary>
public sealed record NarrationSelection(
    StoryAudioProvider Provider,
    string? SelectedVoice,
    string Model,
    bool UseMyVoice,
    int? MyVoiceId,
    int? MarketplaceListingId,
    int MarketplaceCreditsPerUse);

/// <summary>
/// Modal dialog for adding (or regenerating) audio on an existing
/// story. Hosts a <see cref="NarrationOptions"/> inside a
/// <c>&lt;dialog&gt;</c> so the same voice picker the Create flow uses
/// drives this surface too.
///
/// <para>State flow:</para>
/// <list type="number">
///   <item>The parent opens the dialog by passing
///   <see cref="IsVisible"/> = true.</item>
///   <item>The user picks a voice / model / My-Voice / Marketplace
///   row. Each pick raises
///   <see cref="NarrationOptions.SelectionChanged"/>, which updates
///   the in-modal <see cref="_selection"/> record.</item>
///   <item>Confirm dispatches the appropriate endpoint based on what
///   the user picked:
///   <list type="bullet">
///     <item>Standard-voice pick → <c>EnableAudioForStoryAsync</c> /
///     <c>RegenerateAudioForStoryAsync</c></item>
///     <item>My-Voice pick → <c>EnableMyVoiceAudioAsync</c></item>
///     <item>Marketplace pick → <c>EnableSharedVoiceAudioAsync</c></item>
///   </list></item>
///   <item>On success the parent's <see cref="OnQueued"/> fires
///   with the story id and the modal closes.</item>
/// </list>
/// </summary>
public class AddAudioDialog : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// This attribute is added to every element so the component's scoped stylesheet rules match.
    /// Markup strings that carry it must use the same value.
    /// </summary>
    private const string CssScope = "b-f1zyyjk49s";

    /// <summary>Story this dialog will add / regenerate audio for.</summary>
    [Parameter] public int StoryId { get; set; }

    /// <summary>Story title — surfaced in the dialog header.
    /// Optional.</summary>
    [Parameter] public string StoryTitle { get; set; } = string.Empty;

    /// <summary>Story language. Drives language-restricted surfaces
    /// (paid Custom Voice, Marketplace) the same way the Create flow does.</summary>
    [Parameter] public string Language { get; set; } = "en";

    /// <summary>Open / close switch. The dialog element stays rendered
    /// when closed so the parent can leave the component in the tree.</summary>
    [Parameter] public bool IsVisible { get; set; }

    /// <summary>True when the caller is regenerating existing audio
    /// (the regenerate endpoint is used instead of the enable one).</summary>
    [Parameter] public bool IsRegen { get; set; }

    /// <summary>Show the My-Voice tab in
    /// <see cref="NarrationOptions"/>. False for logged-out callers.</summary>
    [Parameter] public bool ShowMyVoice { get; set; }

    /// <summary>Show the Marketplace tab in <see cref="NarrationOptions"/>.
    /// Hidden when the feature flag is off.</summary>
    [Parameter] public bool ShowMarketplace { get; set; }

    /// <summary>Show paid providers (Custom Voice / ProCustomVoice) in the
    /// embedded <see cref="NarrationOptions"/>. Defaults to false for
    /// callers that don't supply it.</summary>
    [Parameter] public bool ShowProfessional { get; set; }

    /// <summary>True when the target story is currently Published. Forwards
    /// to <see cref="NarrationOptions.IsPublishedStory"/> to gate paid
    /// providers — see that property's remarks.</summary>
    [Parameter] public bool IsPublishedStory { get; set; }

    /// <summary>Fires with the story id after the API accepts the
    /// request.</summary>
    [Parameter] public EventCallback<int> OnQueued { get; set; }

    /// <summary>Fires when the dialog closes (cancel or after a
    /// successful Confirm).</summary>
    [Parameter] public EventCallback OnClosed { get; set; }

    [Inject] private IGarreLorApiClient ApiClient { get; set; } = null!;
    [Inject] private IAuthState AuthState { get; set; } = null!;
    [Inject] private IStringLocalizer<StoriesResource> L { get; set; } = null!;
    [Inject] private IJSRuntime JS { get; set; } = null!;
    [Inject] private ILogger<AddAudioDialog> Logger { get; set; } = null!;

    private ElementReference _dialogRef;
    /// <summary>
    /// Model starts as null! and stays that way until NarrationOptions reports a selection.
    /// CanConfirm never checks Model, so this value can reach the standard-voice endpoints.
    /// </summary>
    private NarrationSelection _selection = new(
        StoryAudioProvider.Vast,
        SelectedVoice: null,
        Model: null!,
        UseMyVoice: false,
        MyVoiceId: null,
        MarketplaceListingId: null,
        MarketplaceCreditsPerUse: 0);

    private bool _modalOpen;
    private bool _wasVisible;
    private bool _submitting;
    private string? _error;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "dialog");
        builder.AddAttribute(1, "class", "add-audio-dialog-native");
        builder.AddAttribute(2, "aria-labelledby", "add-audio-dialog-title");
        builder.AddAttribute(3, "onclose", EventCallback.Factory.Create<EventArgs>(this, HandleNativeClose));
        builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HandleBackdropClick));
        // Attribute with no value: the scope name alone marks the element for scoped CSS.
        builder.AddAttribute(5, CssScope);
        builder.AddElementReferenceCapture(6, value => _dialogRef = value);

        // The dialog element is always rendered and only its content is conditional. This keeps
        // _dialogRef valid across open and close cycles.
        if (IsVisible)
        {
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "add-audio-dialog");
            // Stops clicks inside the content from bubbling to the dialog's onclick, so only
            // clicks on the dialog element itself (the backdrop area) reach HandleBackdropClick
            // and close the modal.
            builder.AddEventStopPropagationAttribute(9, "onclick", true);
            builder.AddAttribute(10, CssScope);

            // Header: title + close button
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "add-audio-dialog__header");
            builder.AddAttribute(13, CssScope);

            builder.OpenElement(14, "h2");
            builder.AddAttribute(15, "class", "add-audio-dialog__title");
            builder.AddAttribute(16, "id", "add-audio-dialog-title");
            builder.AddAttribute(17, CssScope);
            // The localized format receives the title as its first placeholder. An empty title
            // still formats without error.
            builder.AddContent(18, string.Format(L["MyStories_PickVoice"].Value, StoryTitle));
            builder.CloseElement();

            builder.AddMarkupContent(19, " ");

            builder.OpenElement(20, "button");
            builder.AddAttribute(21, "type", "button");
            builder.AddAttribute(22, "class", "os-btn os-btn-ghost add-audio-dialog__close");
            builder.AddAttribute(23, "aria-label", L["MyStories_DeleteCancel"].Value);
            builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAsync));
            builder.AddAttribute(25, "disabled", _submitting);
            builder.AddAttribute(26, CssScope);
            builder.AddMarkupContent(27, " ✕ ");
            builder.CloseElement();

            builder.CloseElement();

            builder.AddMarkupContent(28, " ");

            // Voice picker
            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "add-audio-dialog__content");
            builder.AddAttribute(31, CssScope);
            builder.OpenComponent<NarrationOptions>(32);
            builder.AddComponentParameter(33, "StoryId", StoryId);
            builder.AddComponentParameter(34, "Language", Language);
            builder.AddComponentParameter(35, "ShowProfessional", ShowProfessional);
            builder.AddComponentParameter(36, "IsPublishedStory", IsPublishedStory);
            builder.AddComponentParameter(37, "ShowMyVoice", ShowMyVoice);
            builder.AddComponentParameter(38, "ShowMarketplace", ShowMarketplace);
            builder.AddComponentParameter(39, "SelectionChanged",
                EventCallback.Factory.Create<NarrationSelection>(this, OnSelectionChanged));
            builder.CloseComponent();
            builder.CloseElement();

            if (_error != null)
            {
                builder.OpenElement(40, "p");
                builder.AddAttribute(41, "class", "add-audio-dialog__error");
                builder.AddAttribute(42, "role", "alert");
                builder.AddAttribute(43, CssScope);
                builder.AddContent(44, _error);
                builder.CloseElement();
            }

            // Actions: cancel + confirm
            builder.OpenElement(45, "div");
            builder.AddAttribute(46, "class", "add-audio-dialog__actions");
            builder.AddAttribute(47, CssScope);

            builder.OpenElement(48, "button");
            builder.AddAttribute(49, "type", "button");
            builder.AddAttribute(50, "class", "os-btn os-btn-outline");
            builder.AddAttribute(51, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAsync));
            builder.AddAttribute(52, "disabled", _submitting);
            builder.AddAttribute(53, CssScope);
            builder.AddContent(54, L["MyStories_DeleteCancel"].Value);
            builder.CloseElement();

            builder.AddMarkupContent(55, " ");

            builder.OpenElement(56, "button");
            builder.AddAttribute(57, "type", "button");
            builder.AddAttribute(58, "class", "os-btn os-btn-primary");
            builder.AddAttribute(59, "data-testid", "add-audio-confirm");
            builder.AddAttribute(60, "disabled", !CanConfirm || _submitting);
            builder.AddAttribute(61, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ConfirmAsync));
            builder.AddAttribute(62, CssScope);
            if (_submitting)
            {
                // The raw markup repeats the scope attribute by hand, because AddMarkupContent
                // does not receive the builder's attributes.
                builder.AddMarkupContent(63, "<span class=\"os-spinner os-spinner-inline\" aria-hidden=\"true\" b-f1zyyjk49s></span>");
            }
            builder.AddContent(64, L["MyStories_AddAudioConfirm"].Value);
            builder.CloseElement();

            builder.CloseElement();

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private void OnSelectionChanged(NarrationSelection s) => _selection = s;

    /// <summary>Confirm is enabled only when the user has made a valid
    /// pick — either a standard voice, a My-Voice, or a Marketplace
    /// listing.</summary>
    private bool CanConfirm
    {
        get
        {
            // The order of these checks matches the branch order in ConfirmAsync. A My-Voice pick
            // wins over a Marketplace listing, and both win over a standard voice.
            if (_selection.UseMyVoice && _selection.MyVoiceId.HasValue) return true;
            if (_selection.MarketplaceListingId.HasValue) return true;
            // A standard pick counts only for Vast or OpenAI with a non-empty voice. Any other
            // provider with no My-Voice or listing leaves Confirm disabled.
            return IsSynth(_selection.Provider) && !string.IsNullOrEmpty(_selection.SelectedVoice);
        }
    }

    private static bool IsSynth(StoryAudioProvider p)
        => p == StoryAudioProvider.Vast || p == StoryAudioProvider.OpenAI;

    /// <summary>
    /// Reset transient inputs whenever the dialog transitions
    /// from hidden to visible. We clear
    /// <see cref="_selection"/> + error envelope so the second
    /// open is a clean slate.
    /// </summary>
    protected override void OnParametersSet()
    {
        // Picks are reset only on a hidden-to-visible transition. Parameter updates while the
        // dialog is open keep the user's current selection.
        if (IsVisible && !_wasVisible)
        {
            _selection = new NarrationSelection(
                StoryAudioProvider.Vast,
                SelectedVoice: null,
                Model: null!,
                UseMyVoice: false,
                MyVoiceId: null,
                MarketplaceListingId: null,
                MarketplaceCreditsPerUse: 0);
            _error = null;
            _submitting = false;
        }
        // Recorded on every call so the next parameter pass can tell a fresh open from a dialog
        // that is already showing.
        _wasVisible = IsVisible;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Showing happens after render because _dialogRef is only captured once the element
        // exists. If the call throws, _modalOpen stays false, so the next render tries again.
        if (IsVisible && !_modalOpen)
        {
            try
            {
                // The show and close calls go through the app's garrelorDialog JS helper with the
                // captured element reference.
                await JS.InvokeVoidAsync("garrelorDialog.show", _dialogRef);
                _modalOpen = true;
            }
            catch (JSException) { /* prerendering */ }
        }
        else if (!IsVisible && _modalOpen)
        {
            try { await JS.InvokeVoidAsync("garrelorDialog.close", _dialogRef); }
            catch (JSException) { /* no-op */ }
            _modalOpen = false;
        }
    }

    private async Task HandleNativeClose()
    {
        // Cleared first so the next OnAfterRenderAsync does not try to close an element the
        // browser has already closed.
        _modalOpen = false;
        // Notifies the parent only while it still considers the dialog open. When the parent hides
        // it, OnAfterRenderAsync closes the element and this event fires again; this check keeps
        // OnClosed from firing twice.
        if (IsVisible) await OnClosed.InvokeAsync();
    }

    private async Task HandleBackdropClick()
    {
        // Backdrop clicks are ignored while a request is in flight, so the modal cannot close
        // under a pending call.
        if (_submitting) return;
        await CloseAsync();
    }

    private async Task CloseAsync()
    {
        if (_submitting) return;
        await CloseModalAsync();
    }

    private async Task CloseModalAsync()
    {
        if (_modalOpen)
        {
            try { await JS.InvokeVoidAsync("garrelorDialog.close", _dialogRef); }
            catch (JSException) { /* no-op */ }
            _modalOpen = false;
        }
        // OnClosed fires even when the element was never shown, for example after a failed show
        // call, so the parent can still reset IsVisible.
        await OnClosed.InvokeAsync();
    }

    private async Task ConfirmAsync()
    {
        // Guards against a second click landing before the disabled attribute has rendered, and
        // against calls while no valid pick exists.
        if (!CanConfirm || _submitting) return;
        _submitting = true;
        _error = null;
        // Renders the spinner and disabled buttons before the first await, so the user sees the
        // busy state during the API call.
        StateHasChanged();

        try
        {
            // Force the one-time auth probe to complete before the
            // API call.
            _ = AuthState.IsLoggedIn;

            bool queued;
            // My-Voice is used only when both the flag and an id are set. A flag without an id
            // falls through to the later branches.
            if (_selection.UseMyVoice && _selection.MyVoiceId is { } mv)
            {
                queued = await ApiClient.EnableMyVoiceAudioAsync(StoryId, mv);
            }
            else if (_selection.MarketplaceListingId is { } lid)
            {
                // Per-line cast assignment isn't surfaced from this dialog
                // (the AddAudioDialog targets a single voice). Pass null.
                queued = await ApiClient.EnableSharedVoiceAudioAsync(StoryId, lid, null);
            }
            else if (IsRegen)
            {
                // SelectedVoice is non-null here because CanConfirm required a non-empty voice
                // whenever neither My-Voice nor a listing applied.
                queued = await ApiClient.RegenerateAudioForStoryAsync(
                    StoryId, _selection.SelectedVoice!, _selection.Provider, _selection.Model);
            }
            else
            {
                queued = await ApiClient.EnableAudioForStoryAsync(
                    StoryId, _selection.SelectedVoice!, _selection.Provider, _selection.Model);
            }

            if (queued)
            {
                // The parent hears about the queued story before the close notification, so
                // OnQueued is handled before OnClosed.
                await OnQueued.InvokeAsync(StoryId);
                await CloseModalAsync();
            }
            else
            {
                // An empty argument fills the resource's placeholder when the API gives no reason
                // for the refusal.
                _error = string.Format(L["MyStories_AddAudioFailed"].Value, "");
            }
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "AddAudioDialog: enabling audio for story {StoryId} failed.", StoryId);
            // The exception message goes into the resource's placeholder, so the inline error
            // shows the reason.
            _error = string.Format(L["MyStories_AddAudioFailed"].Value, ex.Message);
        }
        finally
        {
            // Runs after success too. The dialog is already closed by then, and this reset keeps
            // the buttons enabled on the next open.
            _submitting = false;
            StateHasChanged();
        }
    }

    public async ValueTask DisposeAsync()
    {
        if (_modalOpen)
        {
            // Disposal swallows every failure, because the JS side may already be unavailable when
            // the component is torn down.
            try { await JS.InvokeVoidAsync("garrelorDialog.close", _dialogRef); }
            catch { /* no-op */ }
        }
    }
}
