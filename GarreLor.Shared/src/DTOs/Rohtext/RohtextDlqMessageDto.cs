/*
 * Immutable record describing one dead-lettered message, its failure reason and enqueue time.
 */
namespace GarreLor.Shared.DTOs.Rohtext;

public sealed record RohtextDlqMessageDto(
    string MessageId,
    string Body,
    string DeadLetterReason,
    string DeadLetterErrorDescription,
    DateTimeOffset EnqueuedTime);
