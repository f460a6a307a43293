/*
 * Splits a gross amount in cents into the platform commission and the speaker's net after the
 * Stripe fee. Compute rejects negative amounts and commission rates outside 0–10000 basis points.
 */
using System;

namespace GarreLor.Domain.VoiceOffers
{
    public readonly record struct PricingBreakdown(long CommissionCents, long SpeakerNetCents);

    public sealed class VoiceOfferPricingCalculator
    {
        public PricingBreakdown Compute(long grossCents, int commissionBps, long stripeFeeCents)
        {
            if (grossCents < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(grossCents), grossCents, "Gross must be non-negative.");
            }
            if (commissionBps < 0 || commissionBps > 10000)
            {
                throw new ArgumentOutOfRangeException(nameof(commissionBps), commissionBps,
                    "Commission basis points must be in [0, 10000].");
            }
            if (stripeFeeCents < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(stripeFeeCents), stripeFeeCents,
                    "Stripe fee must be non-negative.");
            }

            // The math is done in decimal, so grossCents × bps cannot overflow long, and rounding
            // is half away from zero. For example, 1999 cents at 1500 bps gives 299.85, which
            // rounds to 300.
            var commission = (long)Math.Round(
                (decimal)grossCents * commissionBps / 10000m,
                MidpointRounding.AwayFromZero);
            var net = grossCents - commission - stripeFeeCents;
            // Fees larger than what remains floor the net at 0, and the commission is left
            // unchanged.
            if (net < 0)
            {
                net = 0;
            }

            return new PricingBreakdown(commission, net);
        }
    }
}
