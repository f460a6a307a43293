using System;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// A non-durable <see cref="IReviewPromptState"/> for apps that don't (yet) persist prompt
/// state across sessions: every cold start re-reads zeros.
/// </summary>
public sealed class InMemoryReviewPromptState : IReviewPromptState
{
    /// <summary>
    /// Plain settable properties with no synchronisation, so concurrent writers can overwrite each
    /// other, and nothing survives a restart.
    /// </summary>
    public int PositiveEventCount { get; set; }

    public DateTimeOffset? FirstLaunchUtc { get; set; }

    public DateTimeOffset? LastPromptUtc { get; set; }

    public string? LastPromptVersion { get; set; }

    public int CleanOpenCount { get; set; }

    /// <summary>
    /// Null means no prompt has completed yet in this session.
    /// </summary>
    public string? CompletedForVersion { get; set; }
}
