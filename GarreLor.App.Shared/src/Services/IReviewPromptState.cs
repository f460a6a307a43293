/*
 * Settable review-prompt state: positive-event and clean-open counts, the last prompted and
 * completed versions, and the first-launch and last-prompt times.
 */
namespace GarreLor.App.Shared.Services;

public interface IReviewPromptState
{
    int PositiveEventCount { get; set; }
    int CleanOpenCount { get; set; }
    string? LastPromptVersion { get; set; }
    string? CompletedForVersion { get; set; }
    DateTimeOffset? FirstLaunchUtc { get; set; }
    DateTimeOffset? LastPromptUtc { get; set; }
}
