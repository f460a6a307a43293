/*
 * A payment for a voice offer. It records the checkout, payment and charge ids, the amounts in
 * integer cents, the currency, a status, the transfer id and the times the payment was held,
 * released or refunded.
 */
using System;

namespace GarreLor.Domain.Entities;

public class VoiceOfferPayment : BaseEntity
{
    public int VoiceOfferId { get; set; }
    public VoiceOffer VoiceOffer { get; set; }

    public string StripeCheckoutSessionId { get; set; } = "";
    public string StripePaymentIntentId { get; set; }
    public string StripeChargeId { get; set; }

    /// <summary>
    /// GrossCents and CommissionCents are required. The fee and the speaker's net amount are
    /// nullable, so they can stay unset until they are known, and nothing here derives one amount
    /// from another.
    /// </summary>
    public long GrossCents { get; set; }
    public long? StripeFeeCents { get; set; }
    public long CommissionCents { get; set; }
    public long? SpeakerNetCents { get; set; }

    public string Currency { get; set; } = "EUR";
    public VoiceOfferPaymentStatus Status { get; set; }
    public string StripeTransferId { get; set; }
    public DateTime? HeldAtUtc { get; set; }
    public DateTime? ReleasedAtUtc { get; set; }
    public DateTime? RefundedAtUtc { get; set; }
}
