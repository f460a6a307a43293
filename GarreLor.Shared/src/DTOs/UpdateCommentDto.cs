namespace GarreLor.Shared.DTOs;

public record UpdateCommentDto(string Text);
