/*
 * Posts a store credit-pack receipt to the API and returns the credit balance it reports, or null
 * on failure. One diagnostic context, built from a correlated form of the receipt rather than the
 * receipt itself, is shared by the start trail, the success trail and both error captures. A
 * non-success status and a thrown exception are each logged and captured as errors instead of
 * surfacing, so callers see only null.
 */
using System.Net.Http.Json;
using GarreLor.App.Shared.Services.Iap;
using Microsoft.Extensions.Logging;

namespace GarreLor.App.Shared.Services;

public partial class GarreLorApiClient : IGarreLorApiClient
{
    public async Task<long?> RedeemCreditIapAsync(string provider, string productId, string receipt, CancellationToken ct = default(CancellationToken))
    {
        var redeemContext = new IapDiagnosticContext(provider, productId, IapTelemetryRedaction.Correlate(receipt), "Consumable");
        iapDiagnostics.Trail("redeem", $"Posting the {provider} credit receipt for {productId}.", redeemContext);
        try
        {
            // The reason argument records why repeating this POST is acceptable: the ledger is
            // idempotent on the provider and transaction reference.
            var response = await SendRetryableAsync(HttpMethod.Post, "api/credits/iap/redeem", new
            {
                provider = provider,
                receipt = receipt,
                productId = productId
            }, "credit-pack redeem is idempotent on the ledger ExternalRef iap:{provider}:{transactionId}", ct).ConfigureAwait(continueOnCapturedContext: false);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning("RedeemCreditIapAsync failed provider={Provider} productId={ProductId} status={Status}", provider, productId, (int)response.StatusCode);
                var responseStatus = (int)response.StatusCode;
                await iapDiagnostics.CaptureAsync("redeem", $"http_{responseStatus}", $"The {provider} credit receipt for {productId} was rejected by our API with HTTP {responseStatus}. The customer has paid the store and has no credits.", IapDiagnosticLevel.Error, redeemContext).ConfigureAwait(continueOnCapturedContext: false);
                return default(long?);
            }
            var dto = await response.Content.ReadFromJsonAsync<CreditIapRedeemResponse>(ct).ConfigureAwait(continueOnCapturedContext: false);
            iapDiagnostics.Trail("redeem", $"Our API credited the {provider} receipt for {productId}.", redeemContext);
            // A successful response with an empty body also yields null, which callers cannot tell
            // apart from a failure.
            return dto?.Balance;
        }
        catch (Exception ex)
        {
            // This catch also takes cancellation through ct, so a cancelled redeem is recorded as
            // a transport error and returns null.
            logger.LogWarning(ex, "RedeemCreditIapAsync threw provider={Provider} productId={ProductId}", provider, productId);
            await iapDiagnostics.CaptureAsync("redeem", "transport_threw", $"Posting the {provider} credit receipt for {productId} threw {ex.GetType().Name}: {ex.Message}. The customer has paid the store and the verification never reached us.", IapDiagnosticLevel.Error, redeemContext).ConfigureAwait(continueOnCapturedContext: false);
            return default(long?);
        }
    }
}
