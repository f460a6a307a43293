namespace GarreLor.Shared.DTOs;

/// <summary>
/// Snapshot of a writer's terms acceptance; IsCurrent is carried as its own value, so a client can
/// read it without comparing the two versions itself.
/// </summary>
public sealed record WriterTermsAcceptanceDto
{
    /// <summary>The server's current required writer terms version.</summary>
    public int CurrentVersion { get; init; }

    /// <summary>The version the user has accepted, or <c>null</c> if they haven't accepted any version.</summary>
    public int? AcceptedVersion { get; init; }

    /// <summary>When <see cref="AcceptedVersion"/> was accepted, or <c>null</c> if not yet.</summary>
    public DateTime? AcceptedAt { get; init; }

    /// <summary>True iff <see cref="AcceptedVersion"/> is not null AND equals <see cref="CurrentVersion"/>.</summary>
    public bool IsCurrent { get; init; }
}

public sealed record AcceptWriterTermsRequest(int AcceptedVersion);

/// <summary>
/// Snapshot is always set, even when Success is false and Error explains the failure.
/// </summary>
public sealed record AcceptWriterTermsResponse(bool Success, string? Error, WriterTermsAcceptanceDto Snapshot);

/// <summary>
/// Records the exact accepted text with its document version and approval time.
/// </summary>
public sealed record WriterTermsAcceptedTextDto(
    int AcceptedVersion,
    DateTime AcceptedAt,
    string Channel,
    int DocumentVersionNumber,
    DateTime DocumentApprovedAtUtc,
    string Title,
    string BodyMarkdown);
