namespace GarreLor.Domain.Entities;

/// <summary>Why an address is suppressed from campaign email.</summary>
public enum EmailSuppressionReason
{
    ConsentToCampaigns,
    ConsentToReplace,
    AllMail,
}
