namespace GarreLor.Domain.Entities;

/// <summary>State of a guardian verification request.</summary>
public enum ParentalConsentStatus
{
    Pending,
    Verified,
}
