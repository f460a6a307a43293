namespace GarreLor.Domain.Entities;

/// <summary>One audio track of a voice offer delivery.</summary>
public class VoiceOfferDeliveryTrack : BaseEntity
{
}
