using GarreLor.Domain.Campaigns;

namespace GarreLor.Domain.Entities;

/// <summary>
/// An email address that must not receive any further campaign email. Bucket
/// <c>ConsentToReplace</c> mirrors every <c>NewsletterSubscription</c> with
/// <c>ConsentMode=Replace</c> (kind-scoped opt-out), migrating the per-kind Replace rows into
/// a single address-level guard evaluated independent of kind. Bucket <c>AllMail</c> is the
/// absolute last-resort channel for future compliance categories. Evaluated at two independent
/// points — content planning and the actual send.
/// </summary>
public class EmailSuppression : BaseEntity
{
    /// <summary>
    /// Address matched at planning and again at send; both checks must agree on how the address is
    /// compared, or one point can suppress what the other sends.
    /// </summary>
    public string Email { get; set; } = string.Empty;
    /// <summary>Exempt (NULL, no row) vs sendable (ConsentToCampaigns) vs suppressed rows below.</summary>
    public EmailSuppressionReason Reason { get; set; }
    /// <summary>On-click pointer only (the campaign whose email was unsubscribed); never a matching key.</summary>
    public int? SourceCampaignId { get; set; }
}
