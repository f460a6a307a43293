/*
 * Result of an offline download, from completed through the failure reasons to out of space.
 */
namespace GarreLor.App.Shared.Services.Offline;

public enum DownloadOutcome
{
    Completed,
    Cancelled,
    Failed,
    NotPremium,
    NeedsUnmeteredNetwork,
    OutOfSpace,
}
