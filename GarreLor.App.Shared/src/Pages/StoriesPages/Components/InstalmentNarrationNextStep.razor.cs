/*
 * Lets an author see and request narration for one instalment, using an overview either passed
 * down by the parent or fetched here by story id. The overview's entry for ChapterId decides which
 * message, hint or button is drawn, and an entry with status Unavailable counts as no entry. The
 * narrate button sends the displayed cost with a reusable idempotency key and maps any rejection
 * code to localized text. It then refreshes the self-loaded overview and notifies the parent.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs;
using GarreLor.Shared.Configuration;

namespace GarreLor.App.Shared.Pages.StoriesPages.Components;

/// <summary>
/// The place an author acts on an instalment's narration — shown in the editor,
/// next to the publish control.
///
/// <para>
/// The cost displayed is the cost the backend returns, and the request carries
/// it, so a changed price comes back as a confirmation-required error naming
/// the new price instead of an unconfirmed spend. No figure is hardcoded here.
/// </para>
/// </summary>
public class InstalmentNarrationNextStep : ComponentBase
{
    [Inject] private IStringLocalizer<StoriesResource> L { get; set; } = default!;
    [Inject] private IGarreLorApiClient ApiClient { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;
    [Inject] private IFeatureFlags Flags { get; set; } = default!;

    [Parameter, EditorRequired] public int StoryId { get; set; }
    [Parameter, EditorRequired] public int ChapterId { get; set; }

    /// <summary>
    /// The overview passed down by the component actually holding it. Optional
    /// so the editor can fetch its own copy when it has none to give.
    /// </summary>
    [Parameter] public InstalmentNarrationOverviewDto? Overview { get; set; }

    /// <summary>
    /// Raised after a narration request, so the parent re-reads the overview.
    /// </summary>
    [Parameter] public EventCallback OnChanged { get; set; }

    /// <summary>
    /// Self-fetched overview and the story id it was requested for, used only when no Overview
    /// parameter is supplied.
    /// </summary>
    private InstalmentNarrationOverviewDto? _loaded;
    private int? _loadedForStoryId;

    /// <summary>
    /// One key per confirmation point. Kept across a rejected request and
    /// refreshed once a request is accepted.
    /// </summary>
    private string _idempotencyKey = Guid.NewGuid().ToString("N");

    /// <summary>
    /// _busy blocks a second narrate request while one is running and disables the button. _error
    /// holds the localized text of the last rejection and is cleared when a new request starts.
    /// </summary>
    private bool _busy;
    private string? _error;

    /// <summary>
    /// A parent-supplied overview always takes precedence over the copy loaded here.
    /// </summary>
    private InstalmentNarrationOverviewDto? View => Overview ?? _loaded;

    private ChapterNarrationStatusDto? Row
    {
        get
        {
            // Null when there is no overview or its lookup for this chapter gives null. An
            // Unavailable entry is also reported as null, so nothing renders for it.
            var status = View?.For(ChapterId);
            return status is { Status: ChapterNarrationStatus.Unavailable } ? null : status;
        }
    }

    protected override async Task OnParametersSetAsync()
    {
        // Fetches only when audio generation is on and the parent passed no overview, and at most
        // once per story id. A changed StoryId triggers a fresh load.
        if (!Flags.AudioGeneration || Overview != null) return;
        if (_loadedForStoryId == StoryId) return;

        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        // Read AuthState before crossing the network boundary so the editor
        // component and every API response handler resolve the same current
        // identity.
        _ = AuthState.IsLoggedIn;
        // The id is recorded before awaiting, so a parameter update arriving during the fetch for
        // the same story does not start a second request.
        _loadedForStoryId = StoryId;
        _loaded = await ApiClient.GetInstalmentNarrationAsync(StoryId);
    }

    private async Task NarrateAsync()
    {
        _ = AuthState.IsLoggedIn;
        if (_busy) return;
        if (View is not { } overview) return;

        _busy = true;
        _error = null;
        try
        {
            // A cost of zero or less is sent as null rather than confirmed. For example,
            // CreditCostPerInstalment 5 sends AcceptedCreditCost 5, while 0 sends null.
            var outcome = await ApiClient.NarrateInstalmentsAsync(
                StoryId,
                new NarrateInstalmentsRequestDto(
                    ChapterId: ChapterId,
                    AcceptedCreditCost: overview.CreditCostPerInstalment <= 0
                        ? null
                        : overview.CreditCostPerInstalment,
                    IdempotencyKey: _idempotencyKey));

            if (outcome.Accepted)
            {
                // The iteration is consumed: the next one is a new confirmation
                // point with fresh terms.
                _idempotencyKey = Guid.NewGuid().ToString("N");
            }
            else
            {
                // Known rejection codes get specific text, and the three voice-related codes share
                // UnavailableText. Any other code, including null, falls back to the generic
                // message. Error! holds non-null because that arm is reached only when Error
                // matched one of those three strings.
                _error = outcome.Error switch
                {
                    "insufficient_credits" => L["InstalmentNarration_ErrorCredits"],
                    "cost_confirmation_required" => L["InstalmentNarration_ErrorPriceChanged"],
                    "narration_in_progress" => L["InstalmentNarration_ErrorInProgress"],
                    "shared_voice_unavailable"
                        or "professional_narration"
                        or "voice_unidentified" => UnavailableText(outcome.Error!),
                    "story_too_long" => L["InstalmentNarration_ErrorTooLong"],
                    _ => L["InstalmentNarration_ErrorGeneric"],
                };
            }

            // Runs after both accepted and rejected requests. The self-loaded overview is
            // refreshed only when the parent supplies none, and the parent is notified either way.
            // An exception from the API call skips both and propagates, while finally still clears
            // _busy.
            if (Overview == null) await LoadAsync();
            await OnChanged.InvokeAsync();
        }
        finally { _busy = false; }
    }

    /// <summary>
    /// Any code other than the two named ones, including shared_voice_unavailable, gets the generic
    /// voice-unavailable message.
    /// </summary>
    private string UnavailableText(string reason) => reason switch
    {
        "professional_narration" => L["InstalmentNarration_ProfessionalNarration"],
        "voice_unidentified" => L["InstalmentNarration_VoiceUnidentified"],
        _ => L["InstalmentNarration_VoiceUnavailable"],
    };

    private string MissingText(ChapterNarrationStatus status) =>
        status == ChapterNarrationStatus.Failed
            ? L["InstalmentNarration_Failed"]
            : L["InstalmentNarration_Missing"];

    /// <summary>
    /// A positive cost is formatted into the label; for example, 5 gives the NarrateForCredits text
    /// with 5 inserted. Zero or negative shows the plain label.
    /// </summary>
    private string NarrateLabel(InstalmentNarrationOverviewDto view) =>
        view.CreditCostPerInstalment <= 0
            ? L["InstalmentNarration_Narrate"]
            : string.Format(L["InstalmentNarration_NarrateForCredits"].Value, view.CreditCostPerInstalment);

    /// <summary>
    /// A blank or whitespace title falls back to a part label built from OrderIndex; for example,
    /// OrderIndex 3 formats the fallback text with 3.
    /// </summary>
    private string TitleOf(ChapterNarrationStatusDto row)
        => string.IsNullOrWhiteSpace(row.Title)
            ? string.Format(L["InstalmentNarration_PartFallback"].Value, row.OrderIndex)
            : row.Title!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Draws nothing when the flag is off, when there is no usable chapter entry, or when there
        // is no overview.
        if (!Flags.AudioGeneration) return;
        if (Row is not { } row) return;
        if (View is not { } view) return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "instalment-narration-next-step");
        builder.AddAttribute(2, "data-testid", "instalment-narration-next-step");
        // Reports NoNarration when the story has no narration at all, and otherwise the chapter's
        // status name.
        builder.AddAttribute(3, "data-status", view.HasNarration ? row.Status.ToString() : "NoNarration");
        builder.AddAttribute(4, "role", "status");

        // A story without narration shows a help link instead of any per-chapter status.
        if (!view.HasNarration)
        {
            builder.OpenElement(6, "p");
            builder.AddAttribute(7, "data-testid", "instalment-narration-none");
            builder.AddContent(9, (string)L["InstalmentNarration_NoNarration"]);
            builder.CloseElement();
            builder.AddMarkupContent(10, "\r\n            ");

            builder.OpenElement(11, "a");
            builder.AddAttribute(12, "class", "os-btn os-btn-outline os-btn-sm");
            builder.AddAttribute(13, "href", "/help/articles/adding-narration-to-your-story");
            builder.AddAttribute(14, "data-testid", "instalment-narration-how");
            builder.AddContent(16, (string)L["InstalmentNarration_HowToAdd"]);
            builder.CloseElement();
        }
        else if (row.Status == ChapterNarrationStatus.Narrated)
        {
            builder.OpenElement(17, "p");
            builder.AddAttribute(18, "data-testid", "instalment-narration-done");
            builder.AddContent(20, string.Format(L["InstalmentNarration_Narrated"].Value, TitleOf(row)));
            builder.CloseElement();
        }
        else if (row.Status == ChapterNarrationStatus.Generating)
        {
            builder.OpenElement(21, "p");
            builder.AddAttribute(22, "data-testid", "instalment-narration-generating");
            builder.AddContent(24, string.Format(L["InstalmentNarration_Generating"].Value, TitleOf(row)));
            builder.CloseElement();
        }
        else
        {
            // Every status other than Narrated and Generating lands here, such as NotNarrated or
            // Failed. The missing message is followed either by the reason narration can't be
            // requested or by the narrate controls.
            builder.OpenElement(25, "p");
            builder.AddAttribute(26, "data-testid", "instalment-narration-missing");
            builder.AddContent(28, string.Format(MissingText(row.Status), TitleOf(row)));
            builder.CloseElement();

            if (!view.CanNarrate)
            {
                builder.OpenElement(29, "p");
                builder.AddAttribute(30, "class", "instalment-narration-next-step__hint");
                builder.AddAttribute(31, "data-testid", "instalment-narration-unavailable");
                builder.AddContent(33, UnavailableText(view.UnavailableReason));
                builder.CloseElement();
            }
            else
            {
                // Only a positive cost gets a hint, matching how NarrateLabel and the request
                // treat zero.
                if (view.CreditCostPerInstalment > 0)
                {
                    builder.OpenElement(34, "p");
                    builder.AddAttribute(35, "class", "instalment-narration-next-step__hint");
                    builder.AddAttribute(36, "data-testid", "instalment-narration-cost");
                    builder.AddContent(38, string.Format(L["InstalmentNarration_CostHint"].Value, view.CreditCostPerInstalment));
                    builder.CloseElement();
                }

                builder.OpenElement(39, "button");
                builder.AddAttribute(40, "type", "button");
                builder.AddAttribute(41, "class", "os-btn os-btn-primary os-btn-sm");
                builder.AddAttribute(42, "data-testid", "instalment-narration-narrate");
                // Blazor omits a false disabled attribute, so the button is clickable except while
                // a request runs.
                builder.AddAttribute(43, "disabled", _busy);
                builder.AddAttribute(44, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NarrateAsync));
                builder.AddContent(46, NarrateLabel(view));
                builder.CloseElement();
            }
        }

        // The alert follows whichever branch rendered, so a rejection message stays visible even
        // if the refreshed overview moves the chapter to another status.
        if (_error is { } error)
        {
            builder.OpenElement(47, "p");
            builder.AddAttribute(48, "class", "instalment-narration-next-step__error");
            builder.AddAttribute(49, "data-testid", "instalment-narration-error");
            builder.AddAttribute(50, "role", "alert");
            builder.AddContent(52, error);
            builder.CloseElement();
        }

        builder.CloseElement();
    }
}
