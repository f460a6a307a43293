namespace GarreLor.Domain.Entities;

/// <summary>Error category recorded against a shared-voice usage.</summary>
public enum SharedVoiceUsageOutcome
{
}
