namespace GarreLor.Domain.Entities;

/// <summary>A message in the thread of a voice offer.</summary>
public class VoiceOfferMessage : BaseEntity
{
}
