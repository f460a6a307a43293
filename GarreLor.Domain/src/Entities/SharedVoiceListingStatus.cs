namespace GarreLor.Domain.Entities;

/// <summary>Review state of a shared-voice listing.</summary>
public enum SharedVoiceListingStatus
{
    PendingReview,
    Approved,
    Rejected,
    Suspended,
}
