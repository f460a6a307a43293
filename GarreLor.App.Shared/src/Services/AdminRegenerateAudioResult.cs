/*
 * Outcomes of an admin request to regenerate audio, success or failure.
 */
namespace GarreLor.App.Shared.Services;

public enum AdminRegenerateAudioResult
{
    Enqueued,
    SharedWithAnotherVersion,
    Failed,
}
