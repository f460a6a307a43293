/*
 * Polls the credit balance API every 1.5 s until a 20 s deadline, looking for a recent "Purchase"
 * entry whose BalanceAfter equals the current balance. A match sets _activated and keeps the
 * entry, and the render switches from the spinner to the confirmation. A passed deadline sets
 * _timedOut and shows the pending message instead. After the activated render, OnAfterRenderAsync
 * sends one conversion event and one GA4 purchase event, keyed by the session id and priced from
 * the pack id found in the entry's Reason. Dispose cancels the token shared by polling and the
 * pack lookup, which ends the loop.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.App.Shared.Services.Ga4;
using GarreLor.Shared.DTOs.Credits;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;

namespace GarreLor.App.Shared.Pages.CreditsPages;

/// <summary>
/// Checkout <c>session_id</c> landing page. We do NOT trust the
/// redirect alone for credit crediting — the redirect often arrives
/// before the purchase is recorded server-side. Instead this page polls
/// the credit balance for up to ~20&#160;s waiting for a fresh
/// "Purchase" ledger entry. When one shows up, we render the success
/// confirmation and link back to the wallet; on timeout we render a
/// "still processing" message that still offers the wallet link.
/// </summary>
[Route("/credits/success")]
public class Success : ComponentBase, IDisposable
{
    /// <summary>Ledger Reason prefix of credit pack purchases.</summary>
    private const string PurchaseReasonPrefix = "CreditPackPurchase ";

    /// <summary>
    /// Raw SVG added unescaped through AddMarkupContent, only in the activated state.
    /// </summary>
    private const string CheckIconMarkup =
        "<svg class=\"credits-success__check\" xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"0 0 24 24\" width=\"64\" height=\"64\" aria-hidden=\"true\">" +
        "<path d=\"M9 16.17L4.83 12l-1.42 1.41L9 19 21 7l-1.41-1.41z\" fill=\"var(--os-primary)\"></path></svg>";

    [Inject] private IAuthState          AuthState { get; set; } = default!;
    [Inject] private IStringLocalizer<CreditsResource> L
                                              { get; set; } = default!;
    [Inject] private NavigationManager   Navigation { get; set; } = default!;
    [Inject] private IGarreLorApiClient           ApiClient { get; set; } = default!;
    [Inject] private IConversionTracker  ConversionTracker { get; set; } = default!;
    [Inject] private IGa4EventTracker    Ga4 { get; set; } = default!;

    /// <summary>
    /// Read only by the tracking step: when it is missing or blank, no events are sent, but polling
    /// and rendering run as usual.
    /// </summary>
    [SupplyParameterFromQuery(Name = "session_id")]
    public string? SessionId { get; set; }

    /// <summary>
    /// With these values and instant API replies, polls start at 0, 1.5, … 19.5 s, which makes
    /// about fourteen attempts before the deadline check fails.
    /// </summary>
    private static readonly TimeSpan s_maxWait          = TimeSpan.FromSeconds(20);
    private static readonly TimeSpan s_pollInterval     = TimeSpan.FromMilliseconds(1500);

    /// <summary>
    /// Shared by the balance call, the delay between polls and the pack lookup, so Dispose stops
    /// all three.
    /// </summary>
    private readonly CancellationTokenSource _cts = new();

    /// <summary>True when our polling saw a fresh Purchase ledger entry.</summary>
    private bool _activated  = false;
    /// <summary>
    /// Render checks _activated first, then _timedOut, and shows the spinner when neither is set.
    /// </summary>
    private bool _timedOut   = false;
    /// <summary>
    /// OnAfterRenderAsync runs after every render, so this flag keeps tracking to a single attempt.
    /// </summary>
    private bool _conversionAttempted;
    private CreditLedgerEntryDto? _activatedEntry;

    /// <summary>
    /// Each state has its own fixed sequence range (8–19 activated, 20–30 pending, 31–37 waiting),
    /// so the diff treats the three branches as distinct content.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddComponentParameter(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, L["Credits_SuccessPageTitle"].Value)));
        builder.CloseComponent();

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "credits-success");
        builder.AddAttribute(5, "data-testid", "credits-success-page");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "credits-success__card os-page__section");

        if (_activated)
        {
            builder.AddMarkupContent(8, CheckIconMarkup);

            builder.OpenElement(9, "h1");
            builder.AddAttribute(10, "class", "credits-success__title");
            builder.AddAttribute(11, "data-testid", "credits-success-title");
            builder.AddContent(12, L["Credits_Success_Title"].Value);
            builder.CloseElement();

            builder.OpenElement(13, "p");
            builder.AddAttribute(14, "class", "credits-success__body");
            builder.AddContent(15, L["Credits_Success_Body"].Value);
            builder.CloseElement();

            builder.OpenElement(16, "a");
            builder.AddAttribute(17, "class", "os-btn os-btn-primary");
            builder.AddAttribute(18, "href", "/wallet");
            builder.AddContent(19, L["Credits_Success_Continue"].Value);
            builder.CloseElement();
        }
        else if (_timedOut)
        {
            builder.OpenElement(20, "h1");
            builder.AddAttribute(21, "class", "credits-success__title");
            builder.AddAttribute(22, "data-testid", "credits-success-pending");
            builder.AddContent(23, L["Credits_Success_PendingTitle"].Value);
            builder.CloseElement();

            builder.OpenElement(24, "p");
            builder.AddAttribute(25, "class", "credits-success__body");
            builder.AddContent(26, L["Credits_Success_PendingBody"].Value);
            builder.CloseElement();

            builder.OpenElement(27, "a");
            builder.AddAttribute(28, "class", "os-btn os-btn-outline");
            builder.AddAttribute(29, "href", "/wallet");
            builder.AddContent(30, L["Credits_Success_Reload"].Value);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "credits-success__spinner");
            builder.AddAttribute(33, "role", "status");
            builder.AddAttribute(34, "aria-live", "polite");
            builder.AddMarkupContent(35, "<div class=\"credits-success__spinner-ring\"></div>");
            builder.OpenElement(36, "p");
            builder.AddContent(37, L["Credits_Success_Waiting"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        var deadline = DateTime.UtcNow + s_maxWait;
        var loggedIn = AuthState.IsLoggedIn;
        var baseline = default(CreditBalanceDto);

        while (!_cts.IsCancellationRequested && DateTime.UtcNow < deadline)
        {
            loggedIn = AuthState.IsLoggedIn;
            // A null reply is not an error here: the loop waits one interval and asks again.
            baseline = await ApiClient.GetCreditBalanceAsync(_cts.Token);

            if (baseline is not null)
            {
                // Match rule, in the order of Recent: Type must equal "Purchase" exactly, and
                // BalanceAfter must equal the current Balance. Example: a balance of 150 with a
                // Purchase entry whose BalanceAfter is 150 matches, but if a later spend left the
                // balance at 120, that entry no longer matches and polling runs on until the
                // deadline.
                var latest = baseline.Recent.FirstOrDefault(e =>
                    string.Equals(e.Type, "Purchase", StringComparison.Ordinal)
                    && e.BalanceAfter == baseline.Balance);

                if (latest is not null)
                {
                    _activated       = true;
                    _activatedEntry  = latest;
                    // This render brings OnAfterRenderAsync with _activated set, which is where
                    // tracking runs.
                    StateHasChanged();
                    return;
                }
            }

            // Dispose cancels the delay and the resulting exception ends the method without
            // setting _timedOut or asking a disposed component to render.
            try { await Task.Delay(s_pollInterval, _cts.Token); }
            catch (TaskCanceledException) { return; }
        }

        // Reached when the deadline passes, or when cancellation is seen at the loop check.
        _timedOut = true;
        StateHasChanged();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!_activated || _conversionAttempted)
            return;

        // Set before the blank-id check and the awaits, so neither a missing id nor a render
        // during the awaits leads to a second attempt.
        _conversionAttempted = true;

        if (string.IsNullOrWhiteSpace(SessionId))
            return;

        // Price and currency may both be null, and the trackers receive them that way.
        var (packPrice, packCurrency) = await ResolvePackPriceAsync(_activatedEntry);
        // The same "purchase:{SessionId}" string is passed to both trackers as the last argument.
        await ConversionTracker.TrackAsync("Purchase", packPrice, packCurrency, $"purchase:{SessionId}");
        await Ga4.TrackPurchaseAsync(
            SessionId,
            packPrice,
            packCurrency,
            ResolvePackId(_activatedEntry),
            "credits",
            $"purchase:{SessionId}");
    }

    /// <summary>
    /// Example: Reason "CreditPackPurchase starter" gives pack id "starter". The packs are fetched,
    /// PackId is matched exactly, and PriceCents 499 becomes (4.99m, that pack's Currency). A
    /// missing prefix, a blank id or an unknown pack gives (null, null).
    /// </summary>
    private async Task<(decimal? Price, string? Currency)> ResolvePackPriceAsync(CreditLedgerEntryDto? entry)
    {
        if (entry is null || !entry.Reason.StartsWith(PurchaseReasonPrefix, StringComparison.Ordinal))
            return (null, null);

        // The prefix includes its trailing space, so "CreditPackPurchase" with no id after it
        // fails the StartsWith test above, and a whitespace-only remainder is rejected below.
        var packId = entry.Reason[PurchaseReasonPrefix.Length..];
        if (string.IsNullOrWhiteSpace(packId))
            return (null, null);

        var packs = await ApiClient.GetCreditPacksAsync(_cts.Token);
        var pack = packs.FirstOrDefault(p => string.Equals(p.PackId, packId, StringComparison.Ordinal));
        return pack is null
            ? (null, null)
            : ((decimal)pack.PriceCents / 100m, pack.Currency);
    }

    /// <summary>
    /// Parses the pack id the same way as ResolvePackPriceAsync but without the API call. The two
    /// must stay in step so the GA4 item id matches the priced pack.
    /// </summary>
    private static string? ResolvePackId(CreditLedgerEntryDto? entry)
    {
        if (entry is null || !entry.Reason.StartsWith(PurchaseReasonPrefix, StringComparison.Ordinal))
            return null;

        var packId = entry.Reason[PurchaseReasonPrefix.Length..];
        return string.IsNullOrWhiteSpace(packId) ? null : packId;
    }

    /// <summary>
    /// Cancels before disposing, so a pending delay or API call sees cancellation first.
    /// </summary>
    public void Dispose()
    {
        _cts.Cancel();
        _cts.Dispose();
    }
}
