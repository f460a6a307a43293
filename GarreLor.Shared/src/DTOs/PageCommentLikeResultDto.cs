namespace GarreLor.Shared.DTOs;

/// <summary>Результат переключения лайка комментария: итоговое число лайков и состояние этой сессии.</summary>
public sealed record PageCommentLikeResultDto(int Likes, bool IsLiked);
