using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.App.Shared.Services.Iap;
using GarreLor.Domain.Membership;
using GarreLor.Shared;
using GarreLor.Shared.Configuration;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Pages.SubscriptionPages;

[Route("/subscription")]
public partial class Index : ComponentBase, IDisposable
{
    private UserProfileDto? _currentUser;
    private AuthorDto? _author;
    private SubscriptionStatusDto? _status;
    /// <summary>
    /// Starts empty rather than null so the lookups and price helpers can run before the plans
    /// arrive.
    /// </summary>
    private IReadOnlyList<SubscriptionPlanDto> _plans = Array.Empty<SubscriptionPlanDto>();
    private bool _busy;
    private string? _errorCode;
    private string? _unavailableCode;
    /// <summary>
    /// Store product ids are compared ordinally, matching the Distinct in BuildStoreProductIdList.
    /// </summary>
    private readonly HashSet<string> _ineligibleStoreProductIds = new(StringComparer.Ordinal);
    /// <summary>
    /// Keyed by store product id and filled only by ProbeStorePricesAsync; it is read by
    /// PlanPriceDisplay.
    /// </summary>
    private readonly Dictionary<string, string> _storePrices = new(StringComparer.Ordinal);
    private bool _iapUnavailableForAllPlans;
    private bool _showTerminationDialog;
    private DateOnly _terminationNoticeDate;
    private bool _reportedNoPurchasePath;

    [Inject] private IFeatureFlags Flags { get; set; } = default!;
    [Inject] private IStringLocalizer<SubscriptionResource> L { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private IIapPurchaseBridge IapBridge { get; set; } = default!;
    [Inject] private IGarreLorApiClient ApiClient { get; set; } = default!;
    [Inject] private IAuthState AuthState { get; set; } = default!;
    [Inject] private IExternalCheckoutPolicy Checkout { get; set; } = default!;

    [Inject] private IIapDiagnostics? IapDiagnostics { get; set; }

    // A member is one the status or the profile says is subscribed.
    private bool IsMember => _status?.Active == true || _currentUser?.IsPremium == true;

    // Plans are only sellable through the store bridge (StoreKit / Play Billing) or, on a build that
    // opts in, an external web Stripe checkout. Touching Subscribe on any other platform still
    // surfaces the unavailable state rather than presenting a broken button.
    private bool CanPurchase => IapBridge.IsAvailableFor(IapProductKind.Subscription) || Checkout.AllowExternalCheckout;

    private string? _currentPlanName
    {
        get
        {
            // With no status loaded, the lookup compares each PlanId against null, so normally no
            // plan matches and the name is null.
            var plan = _plans.FirstOrDefault(p => p.PlanId == _status?.PlanId);
            return plan is not null ? PlanDisplayName(plan) : null;
        }
    }

    // A localized plan name wins over the backend's own name when the resource carries one.
    private string PlanDisplayName(SubscriptionPlanDto plan)
    {
        // When the resource key is absent, the backend's own name is used, so a new plan id shows
        // up without a resource change.
        var localized = L["Subscription_PlanName_" + plan.PlanId];
        return localized.ResourceNotFound ? plan.Name : localized.Value;
    }

    private string PlanDisplayDescription(SubscriptionPlanDto plan)
    {
        var localized = L["Subscription_PlanDescription_" + plan.PlanId];
        return localized.ResourceNotFound ? plan.Description : localized.Value;
    }

    private string[] GetBenefits()
    {
        var benefits = new List<string>
        {
            L["Subscription_Benefit1"],
            L["Subscription_Benefit2"],
            L["Subscription_Benefit3"]
        };

        // The voice-clone benefit is listed only when both flags are on. Either flag alone leaves
        // it out.
        if (Flags.VoiceCloningEnabled && Flags.VoiceCloningIvcEnabled)
        {
            benefits.Add(L["Subscription_BenefitVoiceClone"]);
        }

        benefits.Add(L["Subscription_BenefitOffline"]);
        return benefits.ToArray();
    }

    protected override async Task OnInitializedAsync()
    {
        _plans = await ApiClient.GetSubscriptionPlansAsync();
        // The handler is attached before the first read of the user so a sign-in during LoadAsync
        // is not missed. Dispose detaches it.
        AuthState.OnAuthChanged += HandleAuthChanged;
        _currentUser = AuthState.IsLoggedIn ? AuthState.CurrentUser : null;
        await LoadAsync();

        // The portal=1 query opens the Manage flow straight away. It must run after LoadAsync,
        // because the termination check reads _author.
        if (Navigation.ToAbsoluteUri(Navigation.Uri).Query.Contains("portal=1", StringComparison.OrdinalIgnoreCase))
        {
            await HandleManageAsync();
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // A member never sees the purchase CTA, so a store that cannot sell the plans would be a
        // worry for nobody.
        if (firstRender && !IsMember)
        {
            // A non-member must be able to start a subscription from this page on every build —
            // store bridge where one exists, external checkout where the build opts in. Reported
            // once per page, not once per render.
            if (!_reportedNoPurchasePath && !CanPurchase)
            {
                _reportedNoPurchasePath = true;
                await IapDiagnostics!.CaptureAsync(
                    "ui.error",
                    "no_purchase_path_on_build",
                    "The subscription page rendered its \"not available on this device\" note: this build " +
                    "has neither a store bridge that can sell subscriptions nor external checkout, so a " +
                    "non-member cannot buy Premium at all.",
                    IapDiagnosticLevel.Warning,
                    new IapDiagnosticContext(Provider: IapBridge.StoreProvider, Kind: "Subscription"));
            }

            // Both probes run once, on the first render, and only where the bridge can sell
            // subscriptions. The availability probe runs first, then the price probe.
            if (IapBridge.IsAvailableFor(IapProductKind.Subscription))
            {
                await ProbeStoreAvailabilityAsync();
                await ProbeStorePricesAsync();
            }
        }
    }

    // Ask the store which of the plans <see cref="BuildStoreProductIdList"/> has a catalogue
    // entry for, so a plan the store cannot sell shows as unavailable before anyone taps. A null
    // or failed result changes nothing: the optimistic default of Subscribe-enabled stands.
    private async Task ProbeStoreAvailabilityAsync()
    {
        var skus = BuildStoreProductIdList();

        if (skus.Count == 0)
        {
            return;
        }

        IReadOnlyDictionary<string, IapProductAvailabilityResult>? results;

        try
        {
            // Bounded at 30 seconds so a store that never answers cannot hang the probe. A timeout
            // lands in the catch and changes nothing.
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(30));
            var probe = IapBridge.QueryProductAvailabilityAsync(skus, cts.Token);
            // The bridge may hand back no task at all. Awaiting null would throw, so this counts
            // as "no answer".
            if (probe is null)
            {
                return;
            }

            results = await probe;
        }
        catch
        {
            results = null;
        }

        if (results is null || results.Count == 0)
        {
            return;
        }

        // The set is cleared before it is refilled, so a repeated probe replaces the earlier
        // result instead of adding to it.
        _ineligibleStoreProductIds.Clear();

        foreach (var (productId, result) in results)
        {
            if (!result.IsAvailable)
            {
                _ineligibleStoreProductIds.Add(productId);
            }
        }

        // The whole page turns unavailable only when every SKU is ineligible; one ineligible plan
        // leaves the others buyable. Once set, the flag is never cleared here, so it switches on
        // at most once.
        if (skus.Count > 0
            && skus.All(s => _ineligibleStoreProductIds.Contains(s))
            && !_iapUnavailableForAllPlans)
        {
            _iapUnavailableForAllPlans = true;
            _unavailableCode = "iap_unavailable";
            StateHasChanged();
        }
    }

    private List<string> BuildStoreProductIdList()
    {
        if (_plans.Count == 0)
        {
            return [];
        }

        // The monthly and annual plans of google, amazon and samsung share the same SKU strings
        // across plans with the same interval. Distinct keeps the store from being asked twice for
        // one product.
        return _plans
            .Select(SelectStoreProductId)
            .Where(static id => !string.IsNullOrEmpty(id))
            .Select(static id => id!)
            .Distinct(StringComparer.Ordinal)
            .ToList();
    }

    // Ask the connected store for real pricing so a member is shown the figure the store actually
    // bills, rather than a static amount sitting above the Subscribe button. A null bridge,
    // failure, or an empty result leaves the static fallback untouched.
    private async Task ProbeStorePricesAsync()
    {
        var skus = BuildStoreProductIdList();
        if (skus.Count == 0)
        {
            return;
        }

        IReadOnlyDictionary<string, IapProductInfo>? info;
        try
        {
            using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(30));
            var infoTask = IapBridge.GetProductInfoAsync(skus, IapProductKind.Subscription, cts.Token);
            if (infoTask is null)
            {
                return;
            }

            info = await infoTask;
        }
        catch
        {
            return;
        }

        if (info is null || info.Count == 0)
        {
            return;
        }

        // Prices are replaced wholesale only when the store returned something. An empty or failed
        // answer keeps the previous prices.
        _storePrices.Clear();
        foreach (var (productId, product) in info)
        {
            _storePrices[productId] = product.FormattedPrice;
        }

        StateHasChanged();
    }

    // The store's own formatted price for the plan when it is available in this render pass,
    // otherwise the static fallback the backend planned against.
    private string PlanPriceDisplay(SubscriptionPlanDto plan)
    {
        var skuId = SelectStoreProductId(plan);
        // For example, if the store answered with a formatted price for the plan's SKU, that
        // string is shown. If there is no SKU or no entry, null is passed and the plan's own Price
        // and Currency are used.
        return IapPriceDisplay.Resolve(skuId is not null && _storePrices.TryGetValue(skuId, out var price) ? price : null, plan.Price, plan.Currency);
    }

    private async Task LoadAsync()
    {
        if (AuthState.IsLoggedIn && _currentUser != null)
        {
            _author = await ApiClient.GetAuthorByUserIdAsync(_currentUser.Sub);
            _status = await ApiClient.GetSubscriptionStatusAsync();
        }
        else
        {
            _author = null;
            _status = null;
        }
    }

    private void HandleAuthChanged()
    {
        _currentUser = AuthState.IsLoggedIn ? AuthState.CurrentUser : null;
        // The auth event may fire outside the renderer's context, so the reload and re-render are
        // marshalled through InvokeAsync. The task is discarded on purpose.
        _ = InvokeAsync(async () =>
        {
            await LoadAsync();
            StateHasChanged();
        });
    }

    private async Task HandleSubscribeAsync(SubscriptionPlanDto plan)
    {
        // This guards against a second tap while a purchase is in flight. The failure paths reset
        // _busy through SetErrorAsync or SetUnavailableAsync, and a cancel resets it directly.
        if (_busy)
        {
            return;
        }

        _busy = true;
        _errorCode = null;
        _unavailableCode = null;

        // The store bridge takes precedence over external checkout when both are available.
        if (IapBridge.IsAvailableFor(IapProductKind.Subscription))
        {
            await HandleNativeIapAsync(plan);
        }
        else if (Checkout.AllowExternalCheckout)
        {
            await HandleStripeCheckoutAsync(plan);
        }
        else
        {
            await SetUnavailableAsync(
                "checkout_unavailable",
                "no_purchase_rail",
                $"Subscribe was tapped for {plan.PlanId} on a build with neither a store bridge nor external checkout, so there is no way to buy anything.");
        }
    }

    private async Task HandleNativeIapAsync(SubscriptionPlanDto plan)
    {
        // Log the provider up front so a stuck purchase has a diagnostic breadcrumb to lead back to.
        var provider = IapBridge.StoreProvider;

        IapDiagnostics!.Trail(
            "purchase.request",
            $"Subscribe tapped for plan {plan.PlanId} ({plan.Interval}) on provider {provider ?? "(none)"}.",
            new IapDiagnosticContext(provider, Kind: "Subscription"));

        var storeProductId = SelectStoreProductId(plan);
        if (storeProductId is null)
        {
            await SetUnavailableAsync(
                "iap_unavailable",
                "no_sku_for_provider",
                $"The page has no store SKU for provider '{provider ?? "(none)"}' at interval '{plan.Interval}', so plan {plan.PlanId} cannot be bought on this build.",
                new IapDiagnosticContext(provider, Kind: "Subscription"));
            return;
        }

        var context = new IapDiagnosticContext(provider, storeProductId, Kind: "Subscription");
        // The purchase sheet is given five minutes; the customer may take a while inside it.
        using var cts = new CancellationTokenSource(TimeSpan.FromMinutes(5));
        var attempt = await IapBridge.PurchaseAsync(storeProductId, IapProductKind.Subscription, cts.Token);

        // A dismissal is not an error: it leaves only a trail entry and shows no code.
        if (attempt.Outcome == IapPurchaseOutcome.Cancelled)
        {
            IapDiagnostics!.Trail("purchase.response", $"The customer dismissed the store sheet for {storeProductId}.", context);
            _busy = false;
            return;
        }

        // A missing Result is handled like a refusal, so purchase below is never null.
        if (attempt.Outcome == IapPurchaseOutcome.Unavailable || attempt.Result is null)
        {
            await SetUnavailableAsync(
                "iap_unavailable",
                "store_reported_unavailable",
                $"The store refused to sell {storeProductId}. THIS IS THE STATE A STORE REVIEWER SEES as \"IAP displays error\" — the most likely cause is a console SKU that is unpublished, in another marketplace, or spelled differently from IapProductIds.",
                context);
            return;
        }

        var purchase = attempt.Result;

        // The provider the purchase reports picks the endpoint, not the bridge's StoreProvider.
        // The cast gives the switch a delegate type for the other arms to convert to.
        var redeem = purchase.Provider switch
        {
            "apple" => (Func<string, string, CancellationToken, Task<IapRedemptionResultDto?>>)ApiClient.RedeemAppleReceiptAsync,
            "google" => ApiClient.RedeemGoogleReceiptAsync,
            "amazon" => ApiClient.RedeemAmazonReceiptAsync,
            "samsung" => ApiClient.RedeemSamsungReceiptAsync,
            _ => null
        };

        // The context is copied with the purchase's own provider and product. Only a value
        // correlated from the receipt is carried, not the receipt itself.
        var purchaseContext = context with
        {
            Provider = purchase.Provider,
            ProductId = purchase.ProductId,
            RequestId = IapTelemetryRedaction.Correlate(purchase.Receipt)
        };

        if (redeem is null)
        {
            await SetErrorAsync(
                "iap_unavailable",
                "unknown_provider",
                $"The store completed a purchase reporting provider '{purchase.Provider}', which this page has no redemption endpoint for. THE CUSTOMER HAS PAID. The purchase is left unsettled so the drain can retry it once the missing switch arm ships.",
                purchaseContext);
            return;
        }

        // The timeout is deliberately not passed on. Once the store has charged, redemption is not
        // cut short by the purchase timer.
        var result = await redeem(purchase.Receipt, purchase.ProductId, CancellationToken.None);
        // A receipt already tied to this same provider counts as success too. The forced load
        // reloads the app so the profile reflects Premium.
        if (result?.Status is "activated" or "already_subscribed_same_provider")
        {
            IapDiagnostics!.Trail(
                "entitlement",
                $"Premium activated from the {purchase.Provider} purchase of {purchase.ProductId}.",
                purchaseContext);
            Navigation.NavigateTo("/profile", forceLoad: true);
            return;
        }

        // Any status not listed here, including a null response, falls back to iap_unavailable.
        var code = result?.Status switch
        {
            "already_subscribed_other_provider" => "iap_other_provider",
            "invalid_receipt" => "iap_invalid_receipt",
            "unknown_product" => "iap_unknown_product",
            "provider_not_configured" => "iap_provider_not_configured",
            "already_redeemed_other_account" => "iap_already_redeemed_other_account",
            _ => "iap_unavailable"
        };

        await SetErrorAsync(code, result?.Status ?? "no_response",
            $"Our API did not activate Premium for the {purchase.Provider} purchase of {purchase.ProductId} " +
            $"(status {result?.Status ?? "none"}). The customer has paid the store.",
            purchaseContext);
    }

    // Every failure leaves a warning-or-worse record before the UI reads "failed": a code alone
    // cannot be chased without the provider and the store's own reason.
    private async Task SetErrorAsync(string code, string reason, string message, IapDiagnosticContext? context = null)
    {
        // The error and unavailable codes are mutually exclusive, so the UI never shows both notes
        // at once.
        _errorCode = code;
        _unavailableCode = null;
        _busy = false;

        await IapDiagnostics!.CaptureAsync(
            "ui.error",
            reason,
            $"The subscription page showed the user '{code}'. {message}",
            IapDiagnosticLevel.Error,
            context);
    }

    private async Task SetUnavailableAsync(string code, string reason, string message, IapDiagnosticContext? context = null)
    {
        // The unavailable state is logged at Warning, below the Error level used by SetErrorAsync,
        // because no payment failed.
        _unavailableCode = code;
        _errorCode = null;
        _busy = false;

        await IapDiagnostics!.CaptureAsync(
            "ui.error",
            reason,
            $"The subscription page showed the user '{code}' (unavailable — neutral). {message}",
            IapDiagnosticLevel.Warning,
            context);
    }

    private async Task HandleStripeCheckoutAsync(SubscriptionPlanDto plan)
    {
        var checkoutUrl = await ApiClient.CreateCheckoutSessionAsync(plan.PlanId);
        if (string.IsNullOrWhiteSpace(checkoutUrl))
        {
            await SetUnavailableAsync(
                "checkout_unavailable",
                "no_checkout_session",
                $"Stripe returned no checkout session for plan {plan.PlanId}.",
                new IapDiagnosticContext("stripe", plan.PlanId, Kind: "Subscription"));
            return;
        }

        // Stripe demands a top-level navigation to its hosted checkout; a SPA pushState is refused.
        Navigation.NavigateTo(checkoutUrl, forceLoad: true);
    }

    // Map the displayed plan to the store SKU it corresponds to. Apple carries its own StoreKit
    // product ids while the other stores share one set, so the provider is resolved at runtime
    // rather than baked into the plan DTO.
    private string? SelectStoreProductId(SubscriptionPlanDto plan)
    {
        // Only "year" and "yearly" (in any case) count as annual. Any other interval maps to the
        // monthly SKU.
        var isAnnual = plan.Interval.Equals("year", StringComparison.OrdinalIgnoreCase)
            || plan.Interval.Equals("yearly", StringComparison.OrdinalIgnoreCase);

        // An unrecognised or absent provider yields null, which HandleNativeIapAsync reports as
        // no_sku_for_provider.
        return IapBridge.StoreProvider switch
        {
            "apple" => isAnnual
                ? "io.briverex.garrelor.premium.annual"
                : "io.briverex.garrelor.premium.monthly",
            "google" => isAnnual
                ? "garrelor_premium_yearly"
                : "garrelor_premium_monthly",
            "amazon" => isAnnual
                ? "garrelor_premium_yearly"
                : "garrelor_premium_monthly",
            "samsung" => isAnnual
                ? "garrelor_premium_yearly"
                : "garrelor_premium_monthly",
            _ => null
        };
    }

    private async Task HandleManageAsync()
    {
        if (!Checkout.AllowExternalCheckout)
        {
            // The portal is Stripe's. A build that forbids external checkout must not reach for it.
            return;
        }

        // An author with stories is shown the full termination notice on the first tap on Manage
        // instead of the portal; the interstitial's action button is the one that opens it.
        var terminationNoticeApplies = _author is { StoryCount: > 0 };
        if (Flags.AuthorTerminationNoticeEnabled && terminationNoticeApplies)
        {
            // The effective date is derived from today's UTC date, computed at the moment of the
            // tap.
            _terminationNoticeDate = AuthorTerminationNotice.ComputeEffectiveDate(DateOnly.FromDateTime(DateTime.UtcNow));
            _showTerminationDialog = true;
            return;
        }

        await ProceedToPortalAsync();
    }

    // The real portal exchange. Dispatched by Manage when there is no notice to
    // show, and by the interstitial's action button once the member has read it.
    private async Task ProceedToPortalAsync()
    {
        // The dialog closes even when one of the early returns below is taken.
        _showTerminationDialog = false;

        // The portal is Stripe's; a build that forbids external checkout never opens it.
        if (!Checkout.AllowExternalCheckout)
        {
            return;
        }

        // The same busy guard as Subscribe, so a portal request and a purchase cannot overlap.
        if (_busy)
        {
            return;
        }

        _busy = true;
        _errorCode = null;
        _unavailableCode = null;

        // The return URL is made absolute because the portal lives on another origin and needs a
        // full address back.
        var returnUrl = Navigation.ToAbsoluteUri("/profile").ToString();

        var portalUrl = await ApiClient.CreatePortalSessionAsync(returnUrl);
        if (string.IsNullOrWhiteSpace(portalUrl))
        {
            await SetErrorAsync(
                "portal_unavailable",
                "no_portal_session",
                "Stripe returned no customer-portal session, so the member cannot manage their subscription.",
                new IapDiagnosticContext("stripe"));
            return;
        }

        Navigation.NavigateTo(portalUrl, forceLoad: true);
    }

    // A code the API returns that this switch has never heard of falls through to `_` and wears
    // the generic "couldn't verify" copy.
    private string FormatError(string? code) => code switch
    {
        "checkout_unavailable" => L["Subscription_Error_CheckoutUnavailable"],
        "portal_unavailable" => L["Subscription_Error_PortalUnavailable"],
        "iap_other_provider" => L["Subscription_Error_IapOtherProvider"],
        "iap_invalid_receipt" => L["Subscription_Error_IapInvalidReceipt"],
        "iap_unknown_product" => L["Subscription_Error_IapUnknownProduct"],
        "iap_provider_not_configured" => L["Subscription_Error_IapProviderNotConfigured"],
        "iap_already_redeemed_other_account" => L["Subscription_Error_IapAlreadyRedeemedOtherAccount"],
        // The store itself declined to sell: wording is the same honest "not available" the
        // unavailable control uses, distinct from a receipt we could not verify.
        "iap_unavailable" => L["Subscription_Error_IapUnavailable"],
        _ => L["Subscription_Error_Generic"]
    };

    /// <summary>
    /// Both codes share the same unavailable wording. Any other code falls back to the generic "not
    /// on this device" note.
    /// </summary>
    private string FormatUnavailable(string? code) => code switch
    {
        "checkout_unavailable" => L["Subscription_Unavailable_IapUnavailable"],
        "iap_unavailable" => L["Subscription_Unavailable_IapUnavailable"],
        _ => L["Subscription_UnavailableOnDevice"]
    };

    public void Dispose() => AuthState.OnAuthChanged -= HandleAuthChanged;

    /// <summary>
    /// Dismissing only hides the dialog; the portal is not opened.
    /// </summary>
    private void DismissTermination() => _showTerminationDialog = false;
}
