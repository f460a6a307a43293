namespace GarreLor.Domain.Entities;

/// <summary>Lifecycle of a source-hosted BabyLovesGrowth article in the review queue.</summary>
public enum BlgArticleStatus
{
    Received,
    Approved,
    Rejected,
    Publishing,
    Published,
    Failed,
}
