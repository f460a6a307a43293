namespace GarreLor.Shared.DTOs;

/// <summary>
/// 크리에이터 챌린지 피드백 제출 요청.
/// </summary>
public sealed record SubmitTestChallengeAttemptRequest(
    int ChallengeId,
    string Platforms,
    string FeedbackText,
    string Name,
    string Email,
    string ExtraJson);

/// <summary>
/// 관리자 챌린지 피드백 화면용 DTO.
/// </summary>
public sealed record TestChallengeAttemptAdminDto(
    int Id,
    int ChallengeId,
    string ChallengeCode,
    string ChallengeTitle,
    string ChallengeCategory,
    string AppVersion,
    string Platforms,
    string FeedbackText,
    string UserId,
    string Name,
    string Email,
    string SourcePlatform,
    string UserAgent,
    string OperatingSystem,
    string AppVersionDetail,
    string RuntimeVersion,
    string Ip,
    string ExtraJson,
    DateTime CreatedAt,
    DateTime UpdatedAt);
