/*
 * Renders and drives one voice-offer page as a hand-built Blazor render tree. The offer is fetched
 * after the first render, again when the route id changes, and again after an action succeeds. The
 * loaded offer's status decides which panels and buttons appear. Each button handler runs the same
 * cycle: mark the page busy, call the API client, reload on success, log and swallow exceptions,
 * then clear busy. After each reload, audio URLs for the latest delivery's tracks are resolved
 * through the delivery audio source and cached per chapter. They are released before the offer
 * changes and on disposal.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using GarreLor.Domain.Entities;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs;
using GarreLor.Shared.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;

namespace GarreLor.App.Shared.Pages.VoiceOffers;

/// <summary>
/// One voice-offer negotiation. Loads the offer for the current viewer; a
/// failed or unanswered load falls back to the same "not found" render.
///
/// Depending on the offer's status the page shows the payment panel, the
/// escrow panel, the delivered-track review or the completion panel, plus the
/// accept / reject / withdraw actions. Every message is rendered with its
/// sender's role and timestamp.
/// </summary>
[Route("/voice-offers/{Id:int}")]
public class Detail : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Added as a value-less attribute to every element opened through OpenScoped, and by hand to
    /// the back link, so the page's isolated stylesheet selectors match the hand-built markup.
    /// </summary>
    private const string CssScope = "b-xkkuk0v1nv";

    [Inject] private IAuthState AuthState { get; set; } = null!;
    [Inject] private IGarreLorApiClient ApiClient { get; set; } = null!;
    [Inject] private IDeliveryAudioSource DeliveryAudio { get; set; } = null!;
    [Inject] private IFeatureFlags Flags { get; set; } = null!;
    /// <summary>
    /// Its AllowMarketplacePayment flag decides whether the quote amount is shown, which payment
    /// panel an accepted offer gets, and whether PayAsync does anything at all.
    /// </summary>
    [Inject] private IMarketplacePaymentPolicy Marketplace { get; set; } = null!;
    [Inject] private IStringLocalizer<SpeakersResource> L { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;
    [Inject] private ILogger<Detail> Logger { get; set; } = null!;

    /// <summary>Route parameter: the offer id.</summary>
    [Parameter] public int Id { get; set; }

    /// <summary>
    /// Becomes true once the first load starts. From then on it stops OnAfterRenderAsync from
    /// loading twice and makes SetParametersAsync reload when the id changes.
    /// </summary>
    private bool _loaded;
    /// <summary>
    /// Starts true so the first render, which happens before any fetch, shows the loading text
    /// rather than the not-found panel.
    /// </summary>
    private bool _loading = true;
    private VoiceOfferDetailDto? _offer;
    /// <summary>
    /// Bound to the message textarea through its change event, so the send button only enables
    /// after the textarea raises change (on blur), not while the user is typing.
    /// </summary>
    private string? _messageBody;
    /// <summary>
    /// Shared by every action. While it is true all action buttons render disabled and the approve
    /// button shows its working label.
    /// </summary>
    private bool _busy;
    /// <summary>Set when a payment start fails (no redirect for an unavailable offer).</summary>
    private bool _payError;
    /// <summary>Set when the user returns from checkout with <c>?paid=1</c> — the UI shows "processing" rather than claiming the charge happened.</summary>
    private bool _paidHint;
    /// <summary>
    /// Bound to the revision textarea. It is trimmed before sending and cleared only after the
    /// server accepts the revision request.
    /// </summary>
    private string? _revisionNotes;
    /// <summary>
    /// Drives the warning asking for notes. It is set when changes are requested with blank notes
    /// and cleared on the next non-blank attempt.
    /// </summary>
    private bool _revisionNeeded;
    private bool _reviewError;
    /// <summary>
    /// Localizer key of the message shown after approval, chosen from the approve result's payout
    /// flag. It is rendered only inside the Delivered review panel.
    /// </summary>
    private string? _reviewResultKey;
    /// <summary>
    /// Resolved audio URL per chapter id of the latest delivery. A chapter whose lookup failed or
    /// returned an empty URL has no entry, and its audio element gets no src.
    /// </summary>
    private readonly Dictionary<int, string> _trackUrls = [];
    /// <summary>
    /// Delivery id the cached URLs belong to, or null when none is recorded. ReleaseTrackAsync
    /// needs it together with Id, so it must describe the URLs currently in _trackUrls.
    /// </summary>
    private int? _resolvedDeliveryId;

    /// <summary>Reloads when the page is reused for another offer id after the first load.</summary>
    public override async Task SetParametersAsync(ParameterView parameters)
    {
        // Only a page that has already loaded and receives a different Id takes the reload path.
        // The first parameter set and unchanged ids go straight to the base implementation.
        if (_loaded && parameters.TryGetValue<int>(nameof(Id), out var id) && id != Id)
        {
            // A ParameterView can only be read synchronously, so a copy is set after the release awaits.
            parameters = ParameterView.FromDictionary(parameters.ToDictionary().ToDictionary());
            // Release runs before the base call assigns the new Id, because ReleaseTrackAsync is
            // called with Id and must still see the previous offer's id.
            await ReleaseResolvedTrackUrlsAsync();
            // Clearing the offer and raising _loading makes the next render show the loading text
            // instead of the previous offer's content.
            _offer = null;
            _loading = true;
            await base.SetParametersAsync(parameters);
            await ReloadAsync();
            return;
        }
        await base.SetParametersAsync(parameters);
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed per call site. The helpers add offsets to the number they
        // receive, up to +7 and up to +24 for AddBriefRow, so call sites are spaced so that no two
        // frames share a number.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
        {
            title.AddContent(2, L["Offer_Heading"].Value);
            title.AddMarkupContent(3, " — GarreLor");
        }));
        builder.CloseComponent();

        OpenScoped(builder, 10, "div", "voice-offer-page os-page voice-offer-page--v2", "voice-offer-page");
        // The feature flag is checked first, so a disabled feature shows the unavailable panel
        // even while _loading is still true. Then come loading, then a missing offer, and only
        // then the offer itself.
        if (!Flags.ProfessionalSpeakersEnabled)
        {
            OpenScoped(builder, 20, "div", "voice-offer-page__unavailable", "speakers-unavailable");
            AddTextElement(builder, 30, "h1", null, null, L["Unavailable_Title"]);
            AddTextElement(builder, 40, "p", null, null, L["Unavailable_Body"]);
            builder.CloseElement();
        }
        else if (_loading)
        {
            AddTextElement(builder, 50, "p", "voice-offer-page__loading", null, L["Offer_Loading"]);
        }
        else if (_offer is null)
        {
            OpenScoped(builder, 60, "div", "voice-offer-page__not-found", "offer-not-found");
            AddTextElement(builder, 70, "h1", "voice-offer-page__not-found-title", null, L["Offer_NotFound_Title"]);
            AddTextElement(builder, 80, "p", "voice-offer-page__not-found-body", null, L["Offer_NotFound_Body"]);
            builder.CloseElement();
        }
        else
        {
            RenderOffer(builder, _offer);
        }
        builder.CloseElement();
    }

    private void RenderOffer(RenderTreeBuilder builder, VoiceOfferDetailDto offer)
    {
        builder.OpenComponent<PageHero>(100);
        builder.AddComponentParameter(101, "Title", L["Offer_Heading"].Value);
        builder.AddAttribute(102, "Breadcrumb", (RenderFragment)(crumb =>
        {
            // This link sits inside PageHero's render fragment rather than going through
            // OpenScoped, so the scoped attribute is added explicitly.
            crumb.OpenElement(103, "a");
            crumb.AddAttribute(104, "class", "page-hero__back");
            crumb.AddAttribute(105, "href", $"/write/{offer.StoryId}");
            crumb.AddAttribute(106, "data-testid", "voice-offer-back");
            crumb.AddAttribute(107, CssScope);
            crumb.AddMarkupContent(108, "← ");
            crumb.AddContent(109, L["Offer_BackToStory"].Value);
            crumb.CloseElement();
        }));
        builder.CloseComponent();

        OpenScoped(builder, 110, "div", "os-page__content");
        OpenScoped(builder, 120, "span", "voice-offer-page__status voice-offer-page__status--v2", "offer-status");
        builder.AddContent(124, L["Offer_StatusLabel"].Value);
        builder.AddContent(125, ": ");
        builder.AddContent(126, VoiceOfferStatusLabels.Resolve(offer.Status.ToString(), L));
        builder.CloseElement();

        // The sections always render in this order. The payment and review helpers emit nothing
        // when the status does not concern them, and RenderActions leaves an empty container.
        RenderBrief(builder, offer);
        RenderQuote(builder, offer);
        RenderMessages(builder, offer);
        RenderPaymentPanel(builder, offer);
        RenderReviewOrCompletion(builder, offer);
        RenderActions(builder, offer);
        builder.CloseElement();
    }

    private void RenderBrief(RenderTreeBuilder builder, VoiceOfferDetailDto offer)
    {
        OpenScoped(builder, 200, "section", "voice-offer-page__section os-card os-page__section");
        AddTextElement(builder, 210, "h2", "voice-offer-page__section-title", null, L["Offer_BriefHeading"]);
        OpenScoped(builder, 220, "dl", "voice-offer-page__brief");
        // Brief rows start 30 sequences apart (230, 260, 290) because AddBriefRow uses its
        // sequence through sequence + 24.
        AddBriefRow(builder, 230, L["Offer_BriefStory"], offer.BriefStoryTitle);
        if (!string.IsNullOrEmpty(offer.BriefTone))
        {
            AddBriefRow(builder, 260, L["Offer_BriefTone"], offer.BriefTone);
        }
        if (offer.TargetDeadlineUtc.HasValue)
        {
            AddBriefRow(builder, 290, L["Offer_BriefDeadline"],
                offer.TargetDeadlineUtc.Value.ToString("d", CultureInfo.CurrentCulture));
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderQuote(RenderTreeBuilder builder, VoiceOfferDetailDto offer)
    {
        OpenScoped(builder, 400, "section", "voice-offer-page__section os-card os-page__section");
        AddTextElement(builder, 410, "h2", "voice-offer-page__section-title", null, L["Offer_QuoteHeading"]);
        // Without marketplace payment the amount stays hidden even when the offer carries a quote.
        if (!Marketplace.AllowMarketplacePayment)
        {
            AddTextElement(builder, 420, "p", "voice-offer-page__quote-unavailable", "offer-quote-unavailable", L["Offer_QuoteUnavailable"]);
        }
        else if (offer.QuoteAmountCents.HasValue)
        {
            AddTextElement(builder, 430, "p", "voice-offer-page__quote", "offer-quote",
                FormatQuote(offer.QuoteAmountCents.Value, offer.Currency));
        }
        else
        {
            AddTextElement(builder, 440, "p", "voice-offer-page__quote-none", null, L["Offer_NoQuoteYet"]);
        }
        builder.CloseElement();
    }

    private void RenderMessages(RenderTreeBuilder builder, VoiceOfferDetailDto offer)
    {
        OpenScoped(builder, 500, "section", "voice-offer-page__section os-page__section");
        AddTextElement(builder, 510, "h2", "voice-offer-page__section-title", null, L["Offer_MessagesHeading"]);
        OpenScoped(builder, 520, "ul", "voice-offer-page__messages");
        // Messages render in the order the DTO lists them; an empty list leaves an empty list
        // element followed by the composer.
        foreach (var message in offer.Messages)
        {
            OpenScoped(builder, 530, "li", "voice-offer-page__message", "offer-message");
            AddTextElement(builder, 540, "span", "voice-offer-page__message-role", null, RoleLabel(message.SenderRole));
            AddTextElement(builder, 550, "span", "voice-offer-page__message-body", null, message.Body);
            AddTextElement(builder, 560, "span", "voice-offer-page__message-time", null,
                message.CreatedAtUtc.ToString("g", CultureInfo.CurrentCulture));
            builder.CloseElement();
        }
        builder.CloseElement();

        OpenScoped(builder, 570, "div", "voice-offer-page__composer");
        AddTextArea(builder, 580, "offer-message-input", "2", L["Offer_MessagePlaceholder"],
            _messageBody, value => _messageBody = value);
        // Sending is disabled while any action runs or while the bound text is blank.
        // PostMessageAsync repeats the blank check on its own.
        AddButton(builder, 590, "os-btn os-btn-outline", "offer-message-send",
            _busy || string.IsNullOrWhiteSpace(_messageBody), PostMessageAsync, L["Offer_MessageSend"]);
        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderPaymentPanel(RenderTreeBuilder builder, VoiceOfferDetailDto offer)
    {
        // An accepted offer without marketplace payment only gets the withdraw button. An accepted
        // offer with payment gets the amount, hints and pay button. PaidEscrowed gets a refund
        // cancel, the three terminal statuses show just their label, and any other status renders
        // no panel.
        if (offer.Status == VoiceOfferStatus.Accepted && !Marketplace.AllowMarketplacePayment)
        {
            OpenScoped(builder, 600, "section", "voice-offer-page__section os-card os-page__section voice-offer-page__pay", "offer-pay-panel");
            AddTextElement(builder, 610, "h2", "voice-offer-page__section-title", null, L["Pay_Heading"]);
            AddTextElement(builder, 620, "p", "voice-offer-page__pay-hint", "offer-pay-unavailable", L["Pay_UnavailableOnDevice"]);
            OpenScoped(builder, 630, "div", "voice-offer-page__actions");
            AddButton(builder, 640, "os-btn os-btn-outline", "offer-cancel", _busy, CancelAsync, L["Pay_Withdraw"]);
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (offer.Status == VoiceOfferStatus.Accepted)
        {
            OpenScoped(builder, 650, "section", "voice-offer-page__section os-card os-page__section voice-offer-page__pay", "offer-pay-panel");
            AddTextElement(builder, 660, "h2", "voice-offer-page__section-title", null, L["Pay_Heading"]);
            if (offer.QuoteAmountCents.HasValue)
            {
                AddTextElement(builder, 670, "p", "voice-offer-page__pay-amount", "offer-pay-amount",
                    string.Format(L["Pay_AmountLabel"].Value, FormatQuote(offer.QuoteAmountCents.Value, offer.Currency)));
            }
            AddTextElement(builder, 680, "p", "voice-offer-page__pay-hint", null, L["Pay_Hint"]);
            // _paidHint is only read from the return URL on first load, so the processing note
            // stays for this component's lifetime while the offer remains Accepted.
            if (_paidHint)
            {
                AddTextElement(builder, 690, "p", "voice-offer-page__pay-processing", "offer-pay-processing", L["Pay_Processing"]);
            }
            if (_payError)
            {
                AddTextElement(builder, 700, "p", "voice-offer-page__pay-error", "offer-pay-error", L["Pay_Error"]);
            }
            OpenScoped(builder, 710, "div", "voice-offer-page__actions");
            AddButton(builder, 720, "os-btn os-btn-primary", "offer-pay", _busy, PayAsync, L["Pay_Start"]);
            AddButton(builder, 730, "os-btn os-btn-outline", "offer-cancel", _busy, CancelAsync, L["Pay_Withdraw"]);
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (offer.Status == VoiceOfferStatus.PaidEscrowed)
        {
            OpenScoped(builder, 740, "section", "voice-offer-page__section os-card os-page__section voice-offer-page__escrow", "offer-escrow-panel");
            AddTextElement(builder, 750, "h2", "voice-offer-page__section-title", null, L["Escrow_Heading"]);
            AddTextElement(builder, 760, "p", "voice-offer-page__escrow-body", null, L["Escrow_Body"]);
            OpenScoped(builder, 770, "div", "voice-offer-page__actions");
            // The refund button and both withdraw buttons in the Accepted panels call CancelAsync;
            // only the label differs.
            AddButton(builder, 780, "os-btn os-btn-outline", "offer-cancel", _busy, CancelAsync, L["Pay_CancelRefund"]);
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (offer.Status is VoiceOfferStatus.DeclinedBySpeaker or VoiceOfferStatus.QuoteRejected or VoiceOfferStatus.WithdrawnByAuthor)
        {
            OpenScoped(builder, 790, "section", "voice-offer-page__section os-card os-page__section", "offer-terminal-panel");
            AddTextElement(builder, 800, "p", "voice-offer-page__terminal", null,
                VoiceOfferStatusLabels.Resolve(offer.Status.ToString(), L));
            builder.CloseElement();
        }
    }

    private void RenderReviewOrCompletion(RenderTreeBuilder builder, VoiceOfferDetailDto offer)
    {
        // The review panel appears only for Delivered offers. Without a LatestDelivery only the
        // result messages, revision controls and approve button render.
        if (offer.Status == VoiceOfferStatus.Delivered)
        {
            OpenScoped(builder, 900, "section", "voice-offer-page__section os-card os-page__section", "offer-review-panel");
            AddTextElement(builder, 910, "h2", "voice-offer-page__section-title", null, L["Review_Heading"]);

            var delivery = offer.LatestDelivery;
            if (delivery is not null)
            {
                AddTextElement(builder, 920, "h3", "voice-offer-page__review-subtitle", null, L["Review_TracksHeading"]);
                OpenScoped(builder, 930, "ul", "voice-offer-page__tracks");
                foreach (var track in delivery.Tracks)
                {
                    OpenScoped(builder, 940, "li", "voice-offer-page__track", "offer-track");
                    AddTextElement(builder, 950, "span", "voice-offer-page__track-label", null,
                        string.Format(L["Review_ChapterLabel"].Value, track.OrderIndex));
                    OpenScoped(builder, 960, "audio", "voice-offer-page__track-audio");
                    builder.AddAttribute(964, "controls");
                    builder.AddAttribute(965, "preload", "none");
                    // Until ResolveDeliveryTrackUrlsAsync fills the cache, GetValueOrDefault
                    // yields null, and Blazor omits a null-valued attribute, so the player renders
                    // without a source.
                    builder.AddAttribute(966, "src", _trackUrls.GetValueOrDefault(track.ChapterId));
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
                if (!string.IsNullOrWhiteSpace(delivery.Notes))
                {
                    AddTextElement(builder, 970, "p", "voice-offer-page__track-notes", null, delivery.Notes);
                }
            }

            if (_reviewResultKey is not null)
            {
                // The field holds a localizer key rather than text, so the message is looked up in
                // the current culture on each render.
                AddTextElement(builder, 980, "p", "voice-offer-page__review-result", "offer-review-result", L[_reviewResultKey]);
            }
            if (_reviewError)
            {
                AddTextElement(builder, 990, "p", "voice-offer-page__review-error", "offer-review-error", L["Review_Error"]);
            }

            OpenScoped(builder, 1000, "div", "voice-offer-page__review-changes");
            AddTextElement(builder, 1010, "h3", "voice-offer-page__review-subtitle", null, L["Review_RequestChangesHeading"]);
            AddTextArea(builder, 1020, "offer-revision-input", "3", L["Review_RequestChangesPlaceholder"],
                _revisionNotes, value => _revisionNotes = value);
            if (_revisionNeeded)
            {
                AddTextElement(builder, 1030, "p", "voice-offer-page__review-warning", "offer-revision-needed", L["Review_RequestChangesNeeded"]);
            }
            OpenScoped(builder, 1040, "div", "voice-offer-page__actions");
            // Both review buttons only respect _busy. RequestRevisionAsync checks the notes itself
            // instead of the button being disabled for blank notes.
            AddButton(builder, 1050, "os-btn os-btn-outline", "offer-request-revision", _busy, RequestRevisionAsync, L["Review_RequestChanges"]);
            builder.CloseElement();
            builder.CloseElement();

            AddTextElement(builder, 1060, "p", "voice-offer-page__review-approve-hint", null, L["Review_ApproveHint"]);
            OpenScoped(builder, 1070, "div", "voice-offer-page__actions");
            AddButton(builder, 1080, "os-btn os-btn-primary", "offer-approve", _busy, ApproveWorkAsync,
                _busy ? L["Review_Working"] : L["Review_Approve"]);
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (offer.Status == VoiceOfferStatus.Completed)
        {
            OpenScoped(builder, 1100, "section", "voice-offer-page__section os-card os-page__section", "offer-completed-panel");
            AddTextElement(builder, 1110, "h2", "voice-offer-page__section-title", null, L["Completed_Heading"]);
            AddTextElement(builder, 1120, "p", "voice-offer-page__completed-body", null, L["Completed_Body"]);
            OpenScoped(builder, 1130, "a", "os-btn os-btn-primary", "offer-publish-link");
            builder.AddAttribute(1134, "href", $"/write/{offer.StoryId}/publish");
            builder.AddContent(1135, L["Completed_PublishLink"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }
    }

    private void RenderActions(RenderTreeBuilder builder, VoiceOfferDetailDto offer)
    {
        OpenScoped(builder, 1200, "div", "voice-offer-page__actions");
        // Accept and reject appear only for a Quoted offer and withdraw only for a Requested one.
        // Every other status leaves this container empty.
        if (offer.Status == VoiceOfferStatus.Quoted)
        {
            AddButton(builder, 1210, "os-btn os-btn-primary", "offer-accept", _busy, AcceptAsync, L["Offer_Accept"]);
            AddButton(builder, 1220, "os-btn os-btn-outline", "offer-reject", _busy, RejectAsync, L["Offer_Reject"]);
        }
        else if (offer.Status == VoiceOfferStatus.Requested)
        {
            AddButton(builder, 1230, "os-btn os-btn-outline", "offer-withdraw", _busy, WithdrawAsync, L["Offer_Withdraw"]);
        }
        builder.CloseElement();
    }

    /// <summary>Opens an element carrying the page's scoped-CSS attribute.</summary>
    private static void OpenScoped(RenderTreeBuilder builder, int sequence, string element, string? cssClass = null, string? testId = null)
    {
        builder.OpenElement(sequence, element);
        // Offsets used here are +1 for class, +2 for data-testid and +3 for the scope attribute,
        // so callers add further attributes or content from +4. A null class or test id just skips
        // that attribute.
        if (cssClass is not null) builder.AddAttribute(sequence + 1, "class", cssClass);
        if (testId is not null) builder.AddAttribute(sequence + 2, "data-testid", testId);
        builder.AddAttribute(sequence + 3, CssScope);
    }

    private static void AddTextElement(RenderTreeBuilder builder, int sequence, string element, string? cssClass, string? testId, string? text)
    {
        OpenScoped(builder, sequence, element, cssClass, testId);
        // Content goes at sequence + 4, just past the three attribute slots OpenScoped may use.
        builder.AddContent(sequence + 4, text);
        builder.CloseElement();
    }

    private static void AddBriefRow(RenderTreeBuilder builder, int sequence, string label, string? value)
    {
        // The row div takes sequence to +3, the dt takes +10 to +14 and the dd takes +20 to +24.
        OpenScoped(builder, sequence, "div", "voice-offer-page__brief-row");
        AddTextElement(builder, sequence + 10, "dt", null, null, label);
        AddTextElement(builder, sequence + 20, "dd", null, null, value);
        builder.CloseElement();
    }

    private void AddTextArea(RenderTreeBuilder builder, int sequence, string testId, string rows, string placeholder, string? value, Action<string?> setValue)
    {
        OpenScoped(builder, sequence, "textarea", "os-input", testId);
        builder.AddAttribute(sequence + 4, "rows", rows);
        builder.AddAttribute(sequence + 5, "placeholder", placeholder);
        builder.AddAttribute(sequence + 6, "value", BindConverter.FormatValue(value));
        // A value attribute plus an onchange binder are the frames that @bind produces. The next
        // call tells the renderer that this event updates value, so the tree's copy stays in step
        // with what the user typed.
        builder.AddAttribute(sequence + 7, "onchange", EventCallback.Factory.CreateBinder(this, setValue, value));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
    }

    private void AddButton(RenderTreeBuilder builder, int sequence, string cssClass, string testId, bool disabled, Func<Task> onClick, string text)
    {
        OpenScoped(builder, sequence, "button", cssClass, testId);
        builder.AddAttribute(sequence + 4, "type", "button");
        // Blazor leaves out a boolean attribute whose value is false, so disabled only appears in
        // the markup while the flag is true.
        builder.AddAttribute(sequence + 5, "disabled", disabled);
        // The callback is created with this component as receiver, so the component re-renders
        // after the handler completes.
        builder.AddAttribute(sequence + 6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.AddContent(sequence + 7, text);
        builder.CloseElement();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Loading waits until after the first render, so the initial render shows the loading
        // state or the unavailable panel. Later renders and an already loaded page return at once.
        if (!firstRender || _loaded) return;
        // With the feature off nothing is fetched and _loaded stays false; BuildRenderTree's flag
        // branch already covers the display.
        if (!Flags.ProfessionalSpeakersEnabled)
        {
            _loading = false;
            return;
        }
        _loaded = true;
        // Hints are read once, before the first fetch. A later id change keeps whatever _paidHint
        // was set here.
        ReadReturnHints();
        await ReloadAsync();
    }

    /// <summary>Reads the checkout return query string (<c>?paid=1</c>).</summary>
    private void ReadReturnHints()
    {
        // Only the query part of the current absolute URI is examined, with an ordinal substring
        // test for paid=1.
        var query = new Uri(Navigation.Uri).Query;
        _paidHint = query.Contains("paid=1", StringComparison.Ordinal);
    }

    /// <summary>Fetches the offer or leaves it null (the not-found state).</summary>
    private async Task ReloadAsync()
    {
        _ = AuthState.IsLoggedIn;
        _loading = true;
        try
        {
            // An exception from the fetch is logged and treated like a null result, so both end in
            // the not-found panel.
            try
            {
                _offer = await ApiClient.GetVoiceOfferAsync(Id);
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "Failed to load voice offer {Id}", Id);
                _offer = null;
            }
        }
        finally
        {
            _loading = false;
            // The offer is rendered before track URLs are resolved, so the page does not wait on
            // the audio source. A second render follows once URLs are cached.
            await InvokeAsync(StateHasChanged);
        }
        // Runs after every reload, including those triggered by actions. It only does work when
        // the latest delivery changed or has no cached URLs.
        await ResolveDeliveryTrackUrlsAsync();
    }

    /// <summary>
    /// Rebuilds the delivered-track audio URL cache. Releases whatever the
    /// previous delivery resolved first. A load failure leaves the track
    /// without a URL; the review section still names the chapter.
    /// </summary>
    private async Task ResolveDeliveryTrackUrlsAsync()
    {
        var delivery = _offer?.LatestDelivery;
        // Worked case: with delivery 7 cached, a reload that returns delivery 7 keeps the cache. A
        // reload returning delivery 8, or no delivery, releases delivery 7's URLs first.
        if (delivery is null || delivery.Id != _resolvedDeliveryId)
        {
            await ReleaseResolvedTrackUrlsAsync();
        }
        // After a release _resolvedDeliveryId is null, so this returns early only for a missing
        // delivery or for the same delivery that already has URLs. The same delivery with an empty
        // cache, for example after every track failed, is resolved again.
        if (delivery is null || (delivery.Id == _resolvedDeliveryId && _trackUrls.Count > 0)) return;

        _ = AuthState.IsLoggedIn;

        // Tracks are resolved one at a time. A failure for one chapter is logged and the loop
        // continues, so the other chapters still get URLs.
        foreach (var track in delivery.Tracks)
        {
            try
            {
                var url = await DeliveryAudio.ResolveTrackUrlAsync(Id, delivery.Id, track.ChapterId);
                if (!string.IsNullOrEmpty(url))
                {
                    // Keyed by chapter id, so two tracks sharing a chapter id end up with the
                    // later URL.
                    _trackUrls[track.ChapterId] = url;
                }
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex,
                    "Failed to resolve delivery audio URL for offer {OfferId} delivery {DeliveryId} chapter {ChapterId}",
                    _offer!.Id, delivery.Id, track.ChapterId);
            }
        }
        // Recorded even when no URL was obtained. The empty cache then lets a later reload of the
        // same delivery try again.
        _resolvedDeliveryId = delivery.Id;
        await InvokeAsync(StateHasChanged);
    }

    private async ValueTask ReleaseResolvedTrackUrlsAsync()
    {
        if (_trackUrls.Count == 0 && _resolvedDeliveryId is null) return;
        // Release calls need the delivery id. URLs cached without a recorded delivery skip this
        // block and are just dropped below.
        if (_resolvedDeliveryId is { } deliveryId)
        {
            // Keys are copied to a list so the dictionary is not enumerated across the awaits.
            // Each failed release is logged and the rest still run.
            foreach (var chapterId in _trackUrls.Keys.ToList())
            {
                try
                {
                    await DeliveryAudio.ReleaseTrackAsync(Id, deliveryId, chapterId);
                }
                catch (Exception ex)
                {
                    Logger.LogWarning(ex,
                        "Failed to release delivery audio URL for delivery {DeliveryId} chapter {ChapterId}",
                        deliveryId, chapterId);
                }
            }
        }
        // The cache and recorded delivery are cleared even when some releases failed.
        _trackUrls.Clear();
        _resolvedDeliveryId = null;
    }

    /// <summary>Revokes held delivery audio URLs when the page is torn down.</summary>
    public async ValueTask DisposeAsync()
    {
        await ReleaseResolvedTrackUrlsAsync();
    }

    private async Task PostMessageAsync()
    {
        // A blank or whitespace body returns before any state changes.
        if (string.IsNullOrWhiteSpace(_messageBody)) return;
        _ = AuthState.IsLoggedIn;
        // Buttons are disabled and the page re-rendered before the API call, so a second click
        // cannot start another action. The finally block re-enables them whatever happens.
        _busy = true;
        await InvokeAsync(StateHasChanged);
        try
        {
            try
            {
                // The body is trimmed before sending. It is cleared and the offer reloaded only
                // when the server returns true; otherwise the typed text stays.
                if (await ApiClient.PostOfferMessageAsync(Id, new PostOfferMessageDto(_messageBody.Trim())))
                {
                    _messageBody = null;
                    await ReloadAsync();
                }
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "Failed to post message on voice offer {Id}", Id);
            }
        }
        finally
        {
            _busy = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    private async Task AcceptAsync()
    {
        _ = AuthState.IsLoggedIn;
        _busy = true;
        await InvokeAsync(StateHasChanged);
        try
        {
            try
            {
                // A false return leaves the page unchanged with no error shown; only true reloads
                // the offer.
                if (await ApiClient.AcceptOfferAsync(Id)) await ReloadAsync();
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "Failed to accept voice offer {Id}", Id);
            }
        }
        finally
        {
            _busy = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    private async Task RejectAsync()
    {
        _ = AuthState.IsLoggedIn;
        _busy = true;
        await InvokeAsync(StateHasChanged);
        try
        {
            try
            {
                if (await ApiClient.RejectOfferAsync(Id)) await ReloadAsync();
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "Failed to reject voice offer {Id}", Id);
            }
        }
        finally
        {
            _busy = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    private async Task WithdrawAsync()
    {
        _ = AuthState.IsLoggedIn;
        _busy = true;
        await InvokeAsync(StateHasChanged);
        try
        {
            try
            {
                if (await ApiClient.WithdrawOfferAsync(Id)) await ReloadAsync();
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "Failed to withdraw voice offer {Id}", Id);
            }
        }
        finally
        {
            _busy = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Starts a payment and sends the author to the returned checkout URL.
    /// </summary>
    private async Task PayAsync()
    {
        // Returns without any state change when marketplace payment is off, matching the panel
        // that hides the pay button then.
        if (!Marketplace.AllowMarketplacePayment) return;
        _ = AuthState.IsLoggedIn;
        // Cleared first so a retry does not keep showing the previous failure while the new
        // request runs.
        _payError = false;
        _busy = true;
        await InvokeAsync(StateHasChanged);
        try
        {
            try
            {
                var result = await ApiClient.StartOfferPaymentAsync(Id);
                if (result is not null && !string.IsNullOrWhiteSpace(result.CheckoutUrl))
                {
                    // forceLoad performs a full browser navigation to the checkout URL. The return
                    // inside try still runs the finally block, which resets _busy.
                    Navigation.NavigateTo(result.CheckoutUrl, forceLoad: true);
                    return;
                }

                // A null result or a blank checkout URL counts as a failure and shows the pay
                // error.
                _payError = true;
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "Failed to start payment for voice offer {Id}", Id);
                _payError = true;
            }
        }
        finally
        {
            _busy = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>
    /// Withdraws from the negotiation, or cancels a funded offer for a refund.
    /// </summary>
    private async Task CancelAsync()
    {
        _ = AuthState.IsLoggedIn;
        _busy = true;
        await InvokeAsync(StateHasChanged);
        try
        {
            try
            {
                // One API call serves the withdraw buttons and the refund button; a true result
                // reloads the offer to show its new status.
                if (await ApiClient.CancelOfferAsync(Id)) await ReloadAsync();
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "Failed to cancel voice offer {Id}", Id);
            }
        }
        finally
        {
            _busy = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    private async Task RequestRevisionAsync()
    {
        _ = AuthState.IsLoggedIn;
        // The previous outcome and error are cleared before validation, so a blank-notes attempt
        // shows only the notes warning.
        _reviewError = false;
        _reviewResultKey = null;
        if (string.IsNullOrWhiteSpace(_revisionNotes))
        {
            _revisionNeeded = true;
            return;
        }
        _revisionNeeded = false;
        _busy = true;
        await InvokeAsync(StateHasChanged);
        try
        {
            try
            {
                // Unlike most other actions, a false result here sets the review error so the
                // author sees the request did not go through.
                if (await ApiClient.RequestRevisionAsync(Id, new RequestRevisionDto(_revisionNotes.Trim())))
                {
                    _revisionNotes = null;
                    await ReloadAsync();
                }
                else
                {
                    _reviewError = true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "Failed to request revision on voice offer {Id}", Id);
                _reviewError = true;
            }
        }
        finally
        {
            _busy = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    private async Task ApproveWorkAsync()
    {
        _ = AuthState.IsLoggedIn;
        _reviewError = false;
        _reviewResultKey = null;
        _busy = true;
        await InvokeAsync(StateHasChanged);
        try
        {
            try
            {
                var result = await ApiClient.ApproveWorkAsync(Id);
                if (result is not null)
                {
                    // The key is set before the reload, so the render that follows can show it if
                    // the offer is still Delivered.
                    _reviewResultKey = result.PayoutPending
                        ? "Review_ApprovedPayoutPending"
                        : "Review_ApprovedReleased";
                    await ReloadAsync();
                }
                else
                {
                    _reviewError = true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogWarning(ex, "Failed to approve voice offer {Id}", Id);
                _reviewError = true;
            }
        }
        finally
        {
            _busy = false;
            await InvokeAsync(StateHasChanged);
        }
    }

    /// <summary>Cents to a displayed amount in the offer's currency (de-DE formatting for EUR, otherwise the current culture).</summary>
    private string FormatQuote(long cents, string currency)
    {
        // EUR is always shown in German formatting, whatever the viewer's culture. Other
        // currencies use the current culture's formatting with `currency` as the symbol.
        var culture = string.Equals(currency, "EUR", StringComparison.OrdinalIgnoreCase)
            ? new CultureInfo("de-DE")
            : CultureInfo.CurrentCulture;
        // The NumberFormatInfo is cloned so the currency symbol can be changed on a writable copy
        // without touching the culture's own format.
        var format = (NumberFormatInfo)culture.NumberFormat.Clone();
        if (!string.Equals(currency, "EUR", StringComparison.OrdinalIgnoreCase)) format.CurrencySymbol = currency;
        // Cents become decimal before dividing, so 123456 is exactly 1234.56. For EUR the de-DE
        // format shows it as 1.234,56 €, and C2 always gives two decimal places.
        return ((decimal)cents / 100m).ToString("C2", format);
    }

    /// <summary>
    /// Any role other than Author or Speaker, including an undefined enum value, gets the system
    /// label.
    /// </summary>
    private string RoleLabel(VoiceOfferMessageRole role) => role switch
    {
        VoiceOfferMessageRole.Author => L["Role_Author"].Value,
        VoiceOfferMessageRole.Speaker => L["Role_Speaker"].Value,
        _ => L["Role_System"].Value,
    };
}
