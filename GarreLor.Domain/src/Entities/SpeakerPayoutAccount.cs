/*
 * Links a payout account to one speaker through SpeakerId and its navigation property. It holds an
 * external account id, two verification flags, the requirement and disabled-reason texts, a payout
 * method type and a Revoked flag.
 */
namespace GarreLor.Domain.Entities;

public class SpeakerPayoutAccount : BaseEntity
{
    public int SpeakerId { get; set; }
    public Speaker Speaker { get; set; }

    public string StripeAccountId { get; set; } = "";
    public string Country { get; set; }

    public bool KycChargesEnabled { get; set; }
    public bool KycPayoutsEnabled { get; set; }

    public string RequirementsCurrentlyDue { get; set; }
    public string RequirementsPastDue { get; set; }
    public string DisabledReason { get; set; }

    public string PayoutMethodType { get; set; }
    public bool Revoked { get; set; }
}
