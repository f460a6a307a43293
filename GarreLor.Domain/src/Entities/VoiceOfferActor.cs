namespace GarreLor.Domain.Entities;

/// <summary>Who asks for a voice offer transition.</summary>
public enum VoiceOfferActor
{
    Author,
    Speaker,
    System,
}
