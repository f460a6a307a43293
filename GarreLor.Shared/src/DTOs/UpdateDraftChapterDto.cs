namespace GarreLor.Shared.DTOs;

public record UpdateDraftChapterDto(string Title, string ContentHtml);
