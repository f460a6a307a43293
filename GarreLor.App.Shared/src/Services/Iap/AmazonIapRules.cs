namespace GarreLor.App.Shared.Services.Iap;

/// <summary>
/// The provider-specific Amazon rules, held as plain decisions so the host's raw
/// callback handling can stay free of them.
/// </summary>
public static class AmazonIapRules
{
    /// <summary>The provider tag carried by every Amazon-sourced callback.</summary>
    public const string Provider = "amazon";

    /// <summary>Machine code for a settled purchase that carried no redeemable receipt for THIS account.</summary>
    public const string NoRedeemableReceiptReason = "no_redeemable_receipt";

    /// <summary>
    /// Machine code for the settled outcome of the reset drain that found nothing to
    /// redeem (<see cref="ShouldResetDrain"/>), so a device that settled with an empty
    /// queue is not handed the reset drain again.
    /// </summary>
    public const string ResetDrainRecoveredNothingReason = "reset_drain_recovered_nothing";

    /// <summary>
    /// True when an Amazon buy concluded on the device's OWN record (it reported
    /// <see cref="AmazonPurchaseStatus.AlreadyPurchased"/>) but no redeemable receipt
    /// arrived on that settle and the one-shot reset drain has not run yet.
    ///
    /// <para>
    /// The caller passes the drain's persisted outcome as
    /// <paramref name="resetDrainAlreadyRan"/>, so the drain runs at most once: a drain
    /// that already settled with nothing redeemable must NOT run again on every launch.
    /// </para>
    /// </summary>
    public static bool ShouldResetDrain(
        AmazonPurchaseStatus status,
        bool hasRedeemableReceipt,
        bool resetDrainAlreadyRan) =>
        status == AmazonPurchaseStatus.AlreadyPurchased
        && !hasRedeemableReceipt
        && !resetDrainAlreadyRan;

    /// <summary>
    /// Picks the one receipt to redeem from the recovered rows of the requested
    /// <paramref name="kind"/>.
    /// <para>
    /// The tapped product's receipt when one surfaced, else — for subscriptions only —
    /// the first subscription receipt. <b>Null when nothing redeemable surfaced: the
    /// caller must still SETTLE</b> and report "nothing found".
    /// </para>
    /// </summary>
    public static IapPurchaseResult? SelectRecoveredReceipt(
        IReadOnlyList<IapPurchaseResult> recovered,
        string tappedProductId,
        IapProductKind kind)
    {
        // Throws only when the list itself is null; an empty list returns null.
        ArgumentNullException.ThrowIfNull(recovered);

        IapPurchaseResult? fallback = null;
        foreach (var row in recovered)
        {
            // Rows of another kind are never picked, not even as a fallback.
            if (row.Kind != kind)
            {
                continue;
            }

            // Ordinal match: product ids must match exactly, including case.
            if (string.Equals(row.ProductId, tappedProductId, StringComparison.Ordinal))
            {
                // An exact product match wins even when a fallback row appeared earlier in the
                // list.
                return row;
            }

            // Keeps the first row of the matching kind in list order; later rows never replace it.
            fallback ??= row;
        }

        // The fallback is used only for subscriptions. For any other kind without an exact match
        // the result is null, and the caller still settles.
        return kind == IapProductKind.Subscription ? fallback : null;
    }

    /// <summary>
    /// The diagnostics level for a purchase that settled with nothing to verify.
    ///
    /// <para>
    /// An already-purchased item that settled without a receipt is expected and is
    /// reported as a <see cref="IapDiagnosticLevel.Warning"/>; any other status without a
    /// receipt remains an <see cref="IapDiagnosticLevel.Error"/>.
    /// </para>
    /// </summary>
    public static IapDiagnosticLevel NoReceiptLevel(AmazonPurchaseStatus status) =>
        status == AmazonPurchaseStatus.AlreadyPurchased
            ? IapDiagnosticLevel.Warning
            : IapDiagnosticLevel.Error;
}
