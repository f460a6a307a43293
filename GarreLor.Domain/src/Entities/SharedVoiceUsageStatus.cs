namespace GarreLor.Domain.Entities;

/// <summary>Lifecycle of a shared-voice usage: charged, then settled or refunded.</summary>
public enum SharedVoiceUsageStatus
{
}
