/*
 * Renders the /wallet page for signed-in users when the credits feature flag is on: a balance, an
 * explanation of credits, purchasable credit packs and recent ledger entries. The API client
 * supplies the balance and pack catalogue, which LoadAsync fetches together into private fields;
 * the native purchase platform then adds store prices, a per-pack availability verdict and the buy
 * flow itself. BuildRenderTree picks one of five mutually exclusive states from flags and fields,
 * and renders any purchase status, unavailable or error notice after whichever state is shown. The
 * first render triggers loading, draining of leftover store transactions and the availability
 * probe; an auth-change subscription reloads on sign-in and is removed in Dispose.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Components.Help;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.App.Shared.Services.Iap;
using GarreLor.Shared.Configuration;
using GarreLor.Shared.DTOs.Credits;

namespace GarreLor.App.Shared.Pages.Wallet;

/// <summary>
/// Routable page written as a class with a hand-built render tree; the visible state lives in the
/// private fields below and is re-rendered through StateHasChanged after each change.
/// </summary>
[Route("/wallet")]
public class Index : ComponentBase, IDisposable
{
    /// <summary>
    /// Supplies the balance and the pack catalogue; both are fetched in LoadAsync, and
    /// GetCreditBalanceAsync is called again by RefreshBalanceAsync after a completed purchase.
    /// </summary>
    [Inject] private IGarreLorApiClient Api { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;
    [Inject] private IFeatureFlags Flags { get; set; } = default!;
    /// <summary>
    /// Native store bridge: reports whether purchases are possible on this build, answers price and
    /// availability queries for the loaded packs, performs purchases and drains unfinished
    /// transactions.
    /// </summary>
    [Inject] private ICreditPurchasePlatform Platform { get; set; } = default!;
    [Inject] private IMarketplacePaymentPolicy Marketplace { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    /// <summary>
    /// Keys returned by the purchase platform as ErrorKey are looked up here too, so they need
    /// entries in the wallet resources or the localizer shows the key name itself.
    /// </summary>
    [Inject] private IStringLocalizer<WalletResource> L { get; set; } = default!;
    [Inject] private IIapDiagnostics IapDiagnostics { get; set; } = default!;

    /// <summary>
    /// Read on every render, so a change in the marketplace policy shows on the next render without
    /// reloading data.
    /// </summary>
    private string AboutCreditsBodyKey =>
        Marketplace.AllowMarketplacePayment
            ? "Wallet_AboutCredits_Body"
            : "Wallet_AboutCredits_Body_NoMarketplace";

    /// <summary>
    /// Snapshot of AuthState.IsLoggedIn taken in OnInitialized and refreshed in HandleAuthChanged;
    /// comparing old and new values is how the handler detects a sign-in.
    /// </summary>
    private bool _isLoggedIn;
    /// <summary>
    /// Together with _loadError this selects the spinner or error branch; LoadAsync sets it only
    /// when showing the skeleton and always clears it in its finally block.
    /// </summary>
    private bool _loading;
    private bool _loadError;
    /// <summary>
    /// Null until a load succeeds; a null result from the API is also treated as a load error, and
    /// the history section treats null like an empty list.
    /// </summary>
    private CreditBalanceDto? _balance;
    /// <summary>
    /// Replaced as a whole by each successful load; an empty list hides the packs section entirely.
    /// </summary>
    private List<CreditPackDto> _packs = new();
    /// <summary>
    /// Non-null while a purchase is in flight; it disables every buy button, marks which card shows
    /// the spinner and makes repeat clicks return early.
    /// </summary>
    private string? _buyingPackId;
    private string? _buyErrorMessage;
    private string? _buyStatusMessage;
    /// <summary>
    /// Store-formatted price strings keyed by PackId with ordinal comparison; a pack with no entry
    /// falls back to the catalogue price in IapPriceDisplay.Resolve.
    /// </summary>
    private Dictionary<string, string> _storePrices = new(StringComparer.Ordinal);

    // Track that the "not available on this device" fallback has been reported to the
    // diagnostics log at most once per page visit — the render-tree branch
    // is re-evaluated on every auth-state and catalog change while the page
    // is open, and the diagnostic should describe the condition, not the
    // number of renders.
    private bool _reportedNativeUnavailable;

    // True when the native store reported every pack unavailable on this device — makes the
    // page render an honest "unavailable" note instead of buttons over dead prices.
    private bool _packsUnavailable;

    // Set when a buy is refused before any charge — a neutral notice instead of the buy error.
    private bool ShowPacksGrid =>
        Platform.IsNativePurchaseAvailable && !_packsUnavailable;

    /// <summary>
    /// Holds the localized neutral note for an Unavailable purchase outcome; cleared at the start
    /// of each buy and again after a completed one.
    /// </summary>
    private string? _buyUnavailableMessage;

    /// <summary>
    /// The integer arguments are sequence numbers the diff uses to match frames between renders, so
    /// each call site keeps its own literal number; gaps between them are harmless.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
            title.AddContent(2, L["Wallet_PageTitle"].Value)));
        builder.CloseComponent();

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "wallet-page");
        builder.AddAttribute(6, "data-testid", "wallet-page");

        builder.OpenComponent<PageHero>(8);
        builder.AddComponentParameter(9, "Title", L["Wallet_Heading"].Value);
        builder.AddAttribute(10, "Breadcrumb", (RenderFragment)(crumb =>
        {
            crumb.OpenElement(11, "a");
            crumb.AddAttribute(12, "class", "page-hero__back");
            crumb.AddAttribute(13, "href", "/profile");
            crumb.AddAttribute(14, "data-testid", "wallet-back");
            crumb.AddMarkupContent(16, "← ");
            crumb.AddContent(17, L["Wallet_BackToProfile"].Value);
            crumb.CloseElement();
        }));
        builder.CloseComponent();

        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "os-page__content");

        // The flag check comes first, so a signed-in user with credits disabled never sees the
        // login prompt, spinner or data; OnAfterRenderAsync also skips loading in that case.
        if (!Flags.CreditsEnabled)
        {
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "wallet-page__not-available");
            builder.AddAttribute(24, "data-testid", "wallet-not-available");
            builder.OpenElement(26, "p");
            builder.AddContent(28, L["Wallet_NotAvailable"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (!_isLoggedIn)
        {
            // Anonymous users get the login prompt; HandleAuthChanged starts the first load once
            // they sign in.
            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "wallet-page__unauthenticated");
            builder.OpenComponent<LoginPrompt>(32);
            builder.AddComponentParameter(33, "Message", L["Wallet_SignInMessage"].Value);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (_loading)
        {
            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "wallet-page__loading");
            builder.AddAttribute(36, "aria-busy", "true");
            builder.AddAttribute(37, "data-testid", "wallet-loading");
            builder.AddMarkupContent(39, "<span class=\"btn-spinner\" aria-hidden=\"true\"></span>");
            builder.OpenElement(40, "p");
            builder.AddContent(42, L["Wallet_Loading"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (_loadError)
        {
            // Shown when the API threw or returned no balance; the button reruns LoadAsync with
            // the skeleton, so the spinner branch replaces this one during the retry.
            builder.OpenElement(43, "div");
            builder.AddAttribute(44, "class", "wallet-page__error");
            builder.AddAttribute(45, "role", "alert");
            builder.AddAttribute(46, "data-testid", "wallet-error");
            builder.OpenElement(48, "p");
            builder.AddContent(50, L["Wallet_LoadError"].Value);
            builder.CloseElement();
            builder.OpenElement(52, "button");
            builder.AddAttribute(53, "class", "os-btn os-btn-outline");
            builder.AddAttribute(54, "type", "button");
            builder.AddAttribute(55, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => LoadAsync(true)));
            builder.AddContent(57, L["Wallet_Loading"].Value);
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            // Pull-to-refresh reloads without the skeleton, so current balance and packs stay
            // visible until new data arrives; a failure still switches the page to the error
            // branch through _loadError.
            builder.OpenComponent<PullToRefresh>(58);
            builder.AddComponentParameter(59, "OnRefresh", EventCallback.Factory.Create(this, () => LoadAsync(false)));
            builder.CloseComponent();

            builder.OpenElement(60, "section");
            builder.AddAttribute(61, "class", "wallet-page__balance");
            builder.AddAttribute(62, "data-testid", "wallet-balance");
            builder.AddAttribute(63, "aria-label", L["Wallet_BalanceLabel"].Value);
            builder.OpenElement(65, "p");
            builder.AddAttribute(66, "class", "wallet-page__balance-label");
            builder.AddContent(68, L["Wallet_BalanceLabel"].Value);
            builder.OpenComponent<HelpHint>(69);
            builder.AddComponentParameter(70, "HelpKey", "credits-and-wallet");
            builder.CloseComponent();
            builder.CloseElement();
            builder.OpenElement(72, "p");
            builder.AddAttribute(73, "class", "wallet-page__balance-value");
            // The zero fallback only guards the expression; a null balance sets _loadError in
            // LoadAsync, which routes rendering to the error branch instead.
            builder.AddContent(75, $"{_balance?.Balance ?? 0L} {L["Wallet_CreditsUnit"]}");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(76, "section");
            builder.AddAttribute(77, "class", "wallet-page__about os-page__section");
            builder.AddAttribute(78, "data-testid", "wallet-about-credits");
            builder.OpenElement(80, "h2");
            builder.AddAttribute(81, "class", "wallet-page__section-heading");
            builder.AddContent(83, L["Wallet_AboutCredits_Heading"].Value);
            builder.CloseElement();
            builder.OpenElement(85, "p");
            builder.AddAttribute(86, "class", "wallet-page__about-text");
            builder.AddContent(88, L[AboutCreditsBodyKey].Value);
            builder.CloseElement();
            builder.CloseElement();

            // With an empty catalogue nothing about packs renders, not even the unavailable note,
            // which also keeps the diagnostic in OnAfterRenderAsync from firing.
            if (_packs.Count > 0)
            {
                RenderPacks(builder);
            }

            RenderHistory(builder);
        }

        // The three purchase notices sit outside the state branches, so they stay visible even if
        // the page switches to another state, such as a reload error.
        if (!string.IsNullOrEmpty(_buyStatusMessage))
        {
            builder.OpenElement(204, "div");
            builder.AddAttribute(205, "class", "wallet-page__buy-status");
            builder.AddAttribute(206, "role", "status");
            builder.AddAttribute(207, "aria-live", "polite");
            builder.AddContent(209, _buyStatusMessage);
            builder.CloseElement();
        }

        if (!string.IsNullOrEmpty(_buyUnavailableMessage))
        {
            builder.OpenElement(210, "div");
            builder.AddAttribute(211, "class", "wallet-page__buy-unavailable");
            builder.AddAttribute(212, "role", "status");
            builder.AddAttribute(213, "aria-live", "polite");
            builder.AddAttribute(214, "data-testid", "wallet-buy-unavailable");
            builder.AddContent(216, _buyUnavailableMessage);
            builder.CloseElement();
        }

        if (!string.IsNullOrEmpty(_buyErrorMessage))
        {
            builder.OpenElement(217, "div");
            builder.AddAttribute(218, "class", "wallet-page__buy-error");
            builder.AddAttribute(219, "role", "alert");
            builder.AddAttribute(220, "aria-live", "polite");
            builder.AddContent(222, _buyErrorMessage);
            builder.CloseElement();
        }

        // Closes os-page__content, then the wallet-page div; every branch above must leave its own
        // open and close calls balanced for these to match.
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Renders a single status line when the grid should not show, otherwise one card per pack with
    /// credit count, price and buy button.
    /// </summary>
    private void RenderPacks(RenderTreeBuilder builder)
    {
        builder.OpenElement(89, "section");
        builder.AddAttribute(90, "class", "wallet-page__packs");

        if (!ShowPacksGrid)
        {
            builder.OpenElement(92, "p");
            builder.AddAttribute(93, "class", "wallet-page__native-not-available");
            builder.AddAttribute(94, "role", "status");
            builder.AddAttribute(95, "data-testid", "wallet-native-not-available");
            // _packsUnavailable can only become true when native purchase is available, since the
            // probe runs only then, so the native-not-available text covers every other case.
            builder.AddContent(97, _packsUnavailable
                ? L["Wallet_BuyUnavailable"].Value
                : L["Wallet_NativeNotAvailable"].Value);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(98, "h2");
            builder.AddAttribute(99, "class", "wallet-page__section-heading");
            builder.AddContent(101, L["Wallet_PacksHeading"].Value);
            builder.CloseElement();

            builder.OpenElement(103, "ul");
            builder.AddAttribute(104, "class", "wallet-page__pack-grid");
            builder.AddAttribute(105, "role", "list");

            foreach (var pack in _packs)
            {
                builder.OpenElement(107, "li");
                builder.AddAttribute(108, "class", "wallet-page__pack-card");
                builder.AddAttribute(109, "data-testid", "wallet-pack-" + pack.PackId);

                builder.OpenElement(111, "p");
                builder.AddAttribute(112, "class", "wallet-page__pack-credits");
                // Wallet_PackCredits is a composite format string whose first placeholder receives
                // the credit count, formatted with the current culture.
                builder.AddContent(114, string.Format(L["Wallet_PackCredits"].Value, pack.Credits));
                builder.CloseElement();

                builder.OpenElement(116, "p");
                builder.AddAttribute(117, "class", "wallet-page__pack-price");
                // Prefers the store's localized string for this pack; otherwise passes the
                // catalogue price converted from cents, e.g. 499 cents becomes 4.99m, with its
                // currency.
                builder.AddContent(119, IapPriceDisplay.Resolve(
                    _storePrices.GetValueOrDefault(pack.PackId),
                    (decimal)pack.PriceCents / 100m,
                    pack.Currency));
                builder.CloseElement();

                builder.OpenElement(121, "button");
                builder.AddAttribute(122, "class", "os-btn os-btn-primary wallet-page__pack-buy");
                builder.AddAttribute(123, "type", "button");
                builder.AddAttribute(124, "data-testid", "wallet-buy-" + pack.PackId);
                // Disabled on every card while any purchase runs, so only one BuyAsync is started
                // from the page; HandleBuyClickAsync repeats the guard for clicks that slip
                // through.
                builder.AddAttribute(125, "disabled", _buyingPackId is not null || !Platform.IsNativePurchaseAvailable);
                // The foreach variable is fresh per iteration, so each button's lambda buys its
                // own card's pack.
                builder.AddAttribute(126, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleBuyClickAsync(pack)));
                // Only the card whose pack is being bought shows the spinner; the others just
                // appear disabled.
                if (_buyingPackId == pack.PackId)
                {
                    builder.AddMarkupContent(128, "<span class=\"btn-spinner\" aria-hidden=\"true\"></span>");
                    builder.OpenElement(129, "span");
                    builder.AddContent(131, L["Wallet_BuyingButton"].Value);
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(132, "span");
                    builder.AddContent(134, L["Wallet_BuyButton"].Value);
                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Lists _balance.Recent in the order the API returned it; no sorting or paging happens here.
    /// </summary>
    private void RenderHistory(RenderTreeBuilder builder)
    {
        builder.OpenElement(135, "section");
        builder.AddAttribute(136, "class", "wallet-page__history");
        builder.AddAttribute(137, "data-testid", "wallet-history");
        builder.OpenElement(139, "h2");
        builder.AddAttribute(140, "class", "wallet-page__section-heading");
        builder.AddContent(142, L["Wallet_HistoryHeading"].Value);
        builder.CloseElement();

        if (_balance is null || _balance.Recent.Count == 0)
        {
            builder.OpenComponent<EmptyState>(143);
            builder.AddComponentParameter(144, "Title", L["Wallet_HistoryEmpty"].Value);
            builder.CloseComponent();
        }
        else
        {
            builder.OpenElement(145, "div");
            builder.AddAttribute(146, "class", "wallet-page__history-table-wrap");
            builder.OpenElement(148, "table");
            builder.AddAttribute(149, "class", "wallet-page__history-table");

            builder.OpenElement(151, "thead");
            builder.OpenElement(153, "tr");
            builder.OpenElement(155, "th");
            builder.AddContent(157, L["Wallet_HistoryCol_Date"].Value);
            builder.CloseElement();
            builder.OpenElement(159, "th");
            builder.AddContent(161, L["Wallet_HistoryCol_Type"].Value);
            builder.CloseElement();
            builder.OpenElement(163, "th");
            builder.AddAttribute(164, "class", "wallet-page__history-col--num");
            builder.AddContent(166, L["Wallet_HistoryCol_Amount"].Value);
            builder.CloseElement();
            builder.OpenElement(168, "th");
            builder.AddAttribute(169, "class", "wallet-page__history-col--num");
            builder.AddContent(171, L["Wallet_HistoryCol_Balance"].Value);
            builder.CloseElement();
            builder.OpenElement(173, "th");
            builder.AddContent(175, L["Wallet_HistoryCol_Reason"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(177, "tbody");
            foreach (var entry in _balance.Recent)
            {
                builder.OpenElement(179, "tr");
                builder.AddAttribute(180, "class", "wallet-page__history-row");

                builder.OpenElement(182, "td");
                // Date only, in invariant yyyy-MM-dd form taken straight from the UTC timestamp,
                // so an entry near midnight can show a different day than the user's local date.
                builder.AddContent(184, entry.OccurredAtUtc.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
                builder.CloseElement();

                builder.OpenElement(186, "td");
                builder.AddContent(188, entry.Type);
                builder.CloseElement();

                builder.OpenElement(190, "td");
                // Zero counts as positive: it gets the positive class and a plus sign, e.g. 0
                // renders as +0, 25 as +25, and -10 keeps its own minus sign.
                builder.AddAttribute(191, "class", "wallet-page__history-col--num " +
                    (entry.AmountCredits >= 0L ? "wallet-page__amount--positive" : "wallet-page__amount--negative"));
                builder.AddContent(193, entry.AmountCredits >= 0L ? "+" : "");
                builder.AddContent(194, entry.AmountCredits);
                builder.CloseElement();

                builder.OpenElement(196, "td");
                builder.AddAttribute(197, "class", "wallet-page__history-col--num");
                builder.AddContent(199, entry.BalanceAfter);
                builder.CloseElement();

                builder.OpenElement(201, "td");
                builder.AddContent(203, entry.Reason);
                builder.CloseElement();

                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Takes the initial auth snapshot and subscribes before the first render; Dispose removes the
    /// handler so the auth service stops calling into a discarded page.
    /// </summary>
    protected override void OnInitialized()
    {
        _isLoggedIn = AuthState.IsLoggedIn;
        AuthState.OnAuthChanged += HandleAuthChanged;
    }

    /// <summary>
    /// Because loading starts here, the first paint shows only the page shell and the spinner
    /// appears once LoadAsync runs.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender && _isLoggedIn && Flags.CreditsEnabled)
        {
            // Fills _packs before the availability probe, which returns early when the list is
            // empty.
            await LoadAsync();

            // Finish any store transaction left over from an earlier session, then reload so
            // the balance reflects whatever it granted.
            await Platform.DrainUnfinishedAsync();
            // Shows the skeleton again, so the spinner appears a second time while the post-drain
            // balance loads.
            await LoadAsync();
            if (Platform.IsNativePurchaseAvailable)
            {
                // Runs only on builds with native purchase; elsewhere the native-not-available
                // note is shown without asking the store.
                await ProbePackAvailabilityAsync();
            }
        }

        // The not-available-on-this-device branch is a page-load verdict: report it once per visit.
        if (!_reportedNativeUnavailable && !Platform.IsNativePurchaseAvailable
            && _isLoggedIn && Flags.CreditsEnabled && _packs.Count > 0)
        {
            // Set before the await so a render that re-enters this method during CaptureAsync does
            // not report the condition twice.
            _reportedNativeUnavailable = true;
            await IapDiagnostics.CaptureAsync(
                "ui.error",
                "no_purchase_path_on_build",
                "The wallet page rendered its \"not available on this device\" note for credit packs: this " +
                "build's purchase platform reports IsNativePurchaseAvailable=false.",
                IapDiagnosticLevel.Warning,
                new IapDiagnosticContext(Kind: nameof(IapProductKind.Consumable)));
        }
    }

    /// <summary>
    /// Asks the store whether each loaded pack can be bought and switches to the unavailable note
    /// only on a unanimous negative; a timeout, exception, null task or empty answer leaves the
    /// grid as it is.
    /// </summary>
    private async Task ProbePackAvailabilityAsync()
    {
        if (_packs.Count == 0)
        {
            return;
        }

        IReadOnlyDictionary<string, PackAvailability>? verdicts;
        try
        {
            // Bound the store round-trip (30 s) so a stalled store SDK cannot hold the page.
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(30));
            // A null task is treated the same as no answer, leaving the grid unchanged.
            var query = Platform.QueryPackAvailabilityAsync(_packs, cts.Token);
            if (query is null)
            {
                return;
            }
            verdicts = await query;
        }
        catch
        {
            // A cancellation raised through the 30-second token lands here too, so a timeout
            // silently keeps the grid.
            return;
        }

        if (verdicts is null || verdicts.Count == 0)
        {
            return;
        }

        // Only commit the "unavailable" state on a definitive no — the native store
        // answered "no" for every pack on the page.
        if (_packs.Count > 0 && _packs.All(p =>
                verdicts.TryGetValue(p.PackId, out var v) &&
                v is PackAvailability.NotAvailableInStore
                    or PackAvailability.ProductNotFoundInStore)
            && !_packsUnavailable)
        {
            // Example: verdicts NotAvailableInStore, ProductNotFoundInStore and
            // NotAvailableInStore for three packs set the flag; one pack missing from the
            // dictionary or with any other verdict changes nothing. The flag is never reset for
            // the life of the page.
            _packsUnavailable = true;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Fetches balance and packs in parallel, then store prices; on every path it ends with
    /// _loading false and a render.
    /// </summary>
    private async Task LoadAsync(bool showSkeleton = true)
    {
        // showSkeleton=false refreshes data in place without first switching the page to
        // its loading state (pull-to-refresh).
        if (showSkeleton)
        {
            _loading = true;
            _loadError = false;
            StateHasChanged();
        }

        try
        {
            var balanceTask = Api.GetCreditBalanceAsync();
            var packsTask = Api.GetCreditPacksAsync();

            // WhenAll throws if either call fails, so the catch runs while the previous _balance
            // and _packs are still in place.
            await Task.WhenAll([balanceTask, packsTask]);

            _balance = await balanceTask;
            var packs = await packsTask;
            // A null pack list becomes empty, which hides the packs section.
            _packs = packs?.ToList() ?? new List<CreditPackDto>();

            if (_balance is null)
            {
                // No early return: packs and store prices are still loaded even though the error
                // branch will be shown.
                _loadError = true;
            }

            // Runs after _packs is replaced so prices match the current catalogue; it catches its
            // own exceptions, so a price failure never turns into a load error.
            await LoadStorePricesAsync();
        }
        catch (Exception)
        {
            _loadError = true;
        }
        finally
        {
            _loading = false;
            StateHasChanged();
        }
    }

    /// <summary>
    ///     Back-fills the localized store prices once the store SDK has answered. Failures are
    ///     swallowed — the catalogue price stays displayed (see <see cref="IapPriceDisplay"/>).
    /// </summary>
    private async Task LoadStorePricesAsync()
    {
        // An empty catalogue clears old prices instead of keeping entries for packs no longer
        // listed.
        if (_packs.Count == 0)
        {
            _storePrices = new Dictionary<string, string>(StringComparer.Ordinal);
            return;
        }

        try
        {
            // A null task or a null result both yield an empty map; a non-null result is copied
            // into a new dictionary with ordinal keys, so PackId lookups are case-sensitive
            // whatever comparer the platform used.
            var query = Platform.GetStorePricesAsync(_packs);
            _storePrices = query is null
                ? new Dictionary<string, string>(StringComparer.Ordinal)
                : await query is { } prices
                    ? new Dictionary<string, string>(prices, StringComparer.Ordinal)
                    : new Dictionary<string, string>(StringComparer.Ordinal);
        }
        catch (Exception)
        {
            // a throwing store probe must not break the page — the catalogue price stays
            // displayed (see IapPriceDisplay).
            _storePrices = new Dictionary<string, string>(StringComparer.Ordinal);
        }
    }

    /// <summary>
    /// Drives one purchase: blocks overlap, clears old notices and shows the spinner, maps the
    /// platform outcome to one notice plus a diagnostics entry, and always releases the spinner.
    /// </summary>
    private async Task HandleBuyClickAsync(CreditPackDto pack)
    {
        if (_buyingPackId is not null)
        {
            return;
        }

        // Set before the first await, so a second click arriving during BuyAsync hits the guard
        // above.
        _buyingPackId = pack.PackId;
        _buyErrorMessage = null;
        _buyUnavailableMessage = null;
        _buyStatusMessage = null;
        // Renders the spinner and disabled buttons before the store flow starts, which can take as
        // long as the user spends in it.
        StateHasChanged();

        // Own the spinner's whole time on screen: an unexpected exception from the store path
        // or the balance refresh must not leave the button spinning.
        try
        {
            var result = await Platform.BuyAsync(pack);
            switch (result.Outcome)
            {
                case CreditPurchaseOutcome.Completed:
                    // Refreshes from the API and falls back to the balance carried by the purchase
                    // result if that refresh yields nothing.
                    await RefreshBalanceAsync(result.NewBalance);
                    _buyErrorMessage = null;
                    _buyUnavailableMessage = null;
                    _buyStatusMessage = L["Wallet_BuySuccess"];
                    break;
                case CreditPurchaseOutcome.Cancelled:
                    IapDiagnostics.Trail(
                        "purchase.response",
                        $"The customer cancelled the credit-pack purchase of {pack.PackId}.",
                        new IapDiagnosticContext(ProductId: pack.PackId, Kind: nameof(IapProductKind.Consumable)));
                    _buyStatusMessage = L["Wallet_BuyCancelled"];
                    break;
                case CreditPurchaseOutcome.Unavailable:
                    // A pre-charge refusal — nobody was charged. Say exactly that,
                    // with a neutral note, rather than a flat error the customer cannot act on.
                    IapDiagnostics.Trail(
                        "ui.error",
                        $"The wallet showed the neutral '{result.ErrorKey ?? "Wallet_BuyUnavailable"}' note " +
                        $"for the credit-pack purchase of {pack.PackId} (pre-charge refusal).",
                        new IapDiagnosticContext(ProductId: pack.PackId, Kind: nameof(IapProductKind.Consumable)));
                    // An ErrorKey from the platform overrides the default resource key; either one
                    // is looked up in the wallet resources.
                    _buyUnavailableMessage = L[result.ErrorKey ?? "Wallet_BuyUnavailable"];
                    break;
                case CreditPurchaseOutcome.Failed:
                    IapDiagnostics.Trail(
                        "ui.error",
                        $"The wallet showed '{result.ErrorKey ?? "Wallet_BuyError"}' for the credit-pack " +
                        $"purchase of {pack.PackId}.",
                        new IapDiagnosticContext(ProductId: pack.PackId, Kind: nameof(IapProductKind.Consumable)));
                    // Same key rule as the Unavailable case, but the text goes to the alert-styled
                    // error notice.
                    _buyErrorMessage = L[result.ErrorKey ?? "Wallet_BuyError"];
                    break;
            }
        }
        catch (Exception ex)
        {
            // a store-path or balance-refresh throw surfaces as the buy error
            // rather than a page-killing unhandled exception.
            await IapDiagnostics.CaptureAsync(
                "ui.error",
                "wallet_buy_threw",
                $"HandleBuyClickAsync threw for pack {pack.PackId}: {ex.GetType().Name}: {ex.Message}",
                IapDiagnosticLevel.Error,
                new IapDiagnosticContext(ProductId: pack.PackId, Kind: nameof(IapProductKind.Consumable)));
            _buyErrorMessage = L["Wallet_BuyError"];
        }
        finally
        {
            // Cleared in finally so every outcome, including a throw, re-enables all buy buttons
            // and removes the spinner.
            _buyingPackId = null;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Prefers a fresh balance from the API; if that returns null or throws, patches only Balance
    /// on the current record and leaves Recent as it was. Example: a shown 100 with fallback 600
    /// becomes 600 beside the old history; with no fallback or no current balance nothing changes.
    /// </summary>
    private async Task RefreshBalanceAsync(long? fallbackBalance)
    {
        try
        {
            var fresh = await Api.GetCreditBalanceAsync();
            if (fresh is not null)
            {
                _balance = fresh;
                return;
            }
        }
        catch (Exception)
        {
            // swallow — the fallback balance below keeps the page usable
        }

        if (fallbackBalance.HasValue && _balance is not null)
        {
            // The with-expression builds a new record, so the previous _balance instance stays
            // unchanged.
            _balance = _balance with { Balance = fallbackBalance.Value };
        }
    }

    /// <summary>
    /// Sends all work through InvokeAsync so it runs on the renderer's dispatcher whichever thread
    /// raises the event; the returned tasks are not awaited.
    /// </summary>
    private void HandleAuthChanged()
    {
        var wasLoggedIn = _isLoggedIn;
        _isLoggedIn = AuthState.IsLoggedIn;
        // Only a signed-out to signed-in transition loads data; a sign-out just re-renders into
        // the login prompt while the old balance and packs remain in the fields.
        if (!wasLoggedIn && _isLoggedIn && Flags.CreditsEnabled)
        {
            _ = InvokeAsync(() => LoadAsync());
            return;
        }
        _ = InvokeAsync(StateHasChanged);
    }

    public void Dispose()
    {
        AuthState.OnAuthChanged -= HandleAuthChanged;
    }
}
