namespace GarreLor.App.Shared.Services;

/// <summary>
/// FinishedReading is the zero value, so a default instance means this moment.
/// </summary>
public enum PushPromptMoment
{
    FinishedReading,
}
