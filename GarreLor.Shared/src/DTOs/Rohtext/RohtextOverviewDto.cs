/*
 * Immutable record holding four summary counts, including pending failures and dead-letter
 * messages.
 */
namespace GarreLor.Shared.DTOs.Rohtext;

public sealed record RohtextOverviewDto(
    int ImportedStoryCount,
    int ImportedAuthorCount,
    int PendingFailureCount,
    int DlqMessageCount);
