namespace GarreLor.Domain.Entities;

/// <summary>Listing state of a professional speaker.</summary>
public enum SpeakerStatus
{
    Draft,
    Active,
    Inactive,
    Suspended,
}
