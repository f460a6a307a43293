namespace GarreLor.Domain.Entities;

/// <summary>State of the escrowed payment of a voice offer.</summary>
public enum VoiceOfferPaymentStatus
{
}
