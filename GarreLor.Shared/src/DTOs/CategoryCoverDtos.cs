using System.Collections.Generic;
using GarreLor.Domain.Entities;

namespace GarreLor.Shared.DTOs
{
    /// <summary>
    /// DTO для списку обкладинок категорій з метаданими
    /// </summary>
    public record CategoryCoversListDto(
        IReadOnlyList<CategoryCoverDto> Covers
    );

    /// <summary>
    /// DTO для встановлення обкладинки категорії
    /// </summary>
    public record SetCategoryCoverRequestDto(
        string BlobName
    );

    /// <summary>
    /// DTO відповіді при завантаженні обкладинки (UploadCover)
    /// </summary>
    public record UploadCoverResponseDto(string CoverUrl);

    /// <summary>
    /// Результат завантаження обкладинки.
    /// </summary>
    public record CoverUploadResult(
        string? CoverUrl,
        string? ErrorCode,
        int StatusCode);

    /// <summary>
    /// DTO відповіді при завантаженні аватара користувача (UploadAvatar)
    /// </summary>
    public record UploadAvatarResponseDto(string AvatarUrl);

    /// <summary>
    /// DTO для запиту на генерацію опису
    /// </summary>
    public record GenerateDescriptionRequestDto(
        string Tone
    );

    /// <summary>
    /// DTO відповіді на генерацію опису
    /// </summary>
    public record GenerateDescriptionResponseDto(bool IsGenerating);

    /// <summary>
    /// DTO теми довідки
    /// </summary>
    public record HelpTopicDto(int Id, string Title, string Icon);
}
