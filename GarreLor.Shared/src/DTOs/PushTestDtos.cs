namespace GarreLor.Shared.DTOs;

/// <summary>
/// Inbound test-harness publish: drives the REAL enqueue
/// path (publish_resolve → newsletter.push_email → outside-Publisher
/// invoke_push_dispatcher), never a direct dispatcher payload, so it proves the
/// exact production route.
/// </summary>
public sealed record PushTestRequestDto(string Title, string Body, string? TargetEmail = null);

/// <summary>
/// Synthetic result shape for the harness row: RecipientOutcome.Synthetic
/// recipient_count=0, accepted_count=ctx.Recipients.Length, detail echoed.
/// recipient_count=0 never sweeps dormancy (merge-js module doc).
/// </summary>
public sealed record PushTestResultDto(int Recipients, bool Accepted, string? Detail);
