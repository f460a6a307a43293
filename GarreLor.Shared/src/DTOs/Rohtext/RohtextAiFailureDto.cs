namespace GarreLor.Shared.DTOs.Rohtext;

/// <summary>One Rohtext AI call that kept failing, as the failures screen lists it.</summary>
public sealed record RohtextAiFailureDto(
    int Id,
    string BookId,
    string CallType,
    string ErrorMessage,
    int AttemptCount,
    DateTime? LastAttemptAt);
