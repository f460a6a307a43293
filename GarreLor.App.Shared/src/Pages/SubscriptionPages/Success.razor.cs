using Microsoft.AspNetCore.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.App.Shared.Services.Ga4;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Pages.SubscriptionPages;

public partial class Success : ComponentBase, IDisposable
{
    /// <summary>
    /// At most <see cref="s_maxWait"/> elapses before the timeout fallback is shown.
    /// </summary>
    private static readonly TimeSpan s_maxWait = TimeSpan.FromSeconds(20);
    private static readonly TimeSpan s_pollInterval = TimeSpan.FromMilliseconds(1500);

    private readonly CancellationTokenSource _cts = new();
    private bool _activated;
    private bool _timedOut;
    private string? _activatedPlanId;

    /// <summary>
    /// Guards against re-firing the conversion event when the component re-renders
    /// after the activation frame. One-shot per mount.
    /// </summary>
    private bool _conversionAttempted;

    /// <summary>
    /// Checkout session id passed back by the success redirect; used to build the
    /// conversion and purchase event ids.
    /// </summary>
    [SupplyParameterFromQuery(Name = "session_id")]
    public string? SessionId { get; set; }

    protected override async Task OnInitializedAsync()
    {
        // The deadline is checked only between polls, so a slow status call can push the timeout
        // past 20 seconds.
        var deadline = DateTime.UtcNow + s_maxWait;
        while (!_cts.IsCancellationRequested && DateTime.UtcNow < deadline)
        {
            // Reference AuthState.IsLoggedIn on each poll.
            _ = AuthState.IsLoggedIn;

            // If Dispose runs during this call, the token cancellation surfaces here as an
            // exception rather than through the catch below.
            var status = await ApiClient.GetSubscriptionStatusAsync(_cts.Token);
            // Null or inactive status keeps polling every 1.5 seconds until the deadline or
            // cancellation.
            if (status?.Active == true)
            {
                _activated = true;
                _activatedPlanId = status.PlanId;
                // Rendering now makes OnAfterRenderAsync see _activated and send the conversion
                // once.
                StateHasChanged();
                return;
            }

            try
            {
                await Task.Delay(s_pollInterval, _cts.Token);
            }
            catch (TaskCanceledException)
            {
                // Cancellation comes from Dispose, so the loop ends without setting _timedOut or
                // rendering.
                return;
            }
        }

        _timedOut = true;
        StateHasChanged();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Conversion event fires once, only after activation flips.
        if (!_activated || _conversionAttempted)
        {
            return;
        }

        // Set before any await so a re-render during the tracking calls cannot send the events
        // twice.
        _conversionAttempted = true;

        // Without a session id there is no stable event id, so neither event is sent.
        if (string.IsNullOrWhiteSpace(SessionId))
        {
            return;
        }

        // Resolve the plan price and currency from the plans catalog.
        var (value, currency) = await ResolvePlanPriceAsync(_activatedPlanId);

        await ConversionTracker.TrackAsync(
            "Subscribe",
            value,
            currency,
            $"subscribe:{SessionId}");

        // GA4 recommended purchase event for the subscription path.
        await Ga4.TrackPurchaseAsync(
            SessionId,
            value,
            currency,
            _activatedPlanId,
            itemCategory: "subscription",
            dedupeKey: $"purchase:{SessionId}");
    }

    /// <summary>
    /// Yields (null, null) for a missing plan id or an id not found in the catalog; events are then
    /// sent without value and currency.
    /// </summary>
    private async Task<(decimal? Amount, string? Currency)> ResolvePlanPriceAsync(string? planId)
    {
        if (string.IsNullOrWhiteSpace(planId))
        {
            return (null, null);
        }

        var plans = await ApiClient.GetSubscriptionPlansAsync(_cts.Token);
        // Plan ids match case-sensitively; the currency is upper-cased.
        var plan = plans.FirstOrDefault(p => string.Equals(p.PlanId, planId, StringComparison.Ordinal));
        return plan is null
            ? (null, null)
            : (plan.Price, plan.Currency.ToUpperInvariant());
    }

    public void Dispose()
    {
        _cts.Cancel();
        _cts.Dispose();
    }
}
