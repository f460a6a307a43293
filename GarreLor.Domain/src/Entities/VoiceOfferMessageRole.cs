namespace GarreLor.Domain.Entities;

/// <summary>Which side of a voice offer sent a message in its thread.</summary>
public enum VoiceOfferMessageRole
{
    Author,
    Speaker,
}
