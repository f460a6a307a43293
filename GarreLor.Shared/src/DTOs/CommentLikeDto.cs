/*
 * Immutable record pairing a liked flag with the resulting like count.
 */
namespace GarreLor.Shared.DTOs;

public record CommentLikeDto(
    bool IsLiked,
    int Likes
);
