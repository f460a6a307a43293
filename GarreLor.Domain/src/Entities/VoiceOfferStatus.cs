namespace GarreLor.Domain.Entities;

/// <summary>Lifecycle of a voice offer; legal moves are guarded by VoiceOfferStateMachine.</summary>
public enum VoiceOfferStatus
{
    Requested,
    Quoted,
    DeclinedBySpeaker,
    WithdrawnByAuthor,
    Accepted,
    QuoteRejected,
    Expired,
    PaidEscrowed,
    Refunded,
    InProgress,
    Delivered,
    RevisionRequested,
    Approved,
    Completed,
}
