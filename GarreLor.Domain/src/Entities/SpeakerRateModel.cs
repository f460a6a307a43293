namespace GarreLor.Domain.Entities;

/// <summary>How a speaker prices work.</summary>
public enum SpeakerRateModel
{
    PerWord,
    PerChapter,
}
