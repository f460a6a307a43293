namespace GarreLor.Domain.Entities;

/// <summary>A voice sample of a professional speaker.</summary>
public class SpeakerSample : BaseEntity
{
}
