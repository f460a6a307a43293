using System.ComponentModel.DataAnnotations;

namespace GarreLor.Shared.DTOs;

/// <param name="DocumentJson">Full PictureDocument serialized as JSON.</param>
public sealed record CoverCandidatePayload(string BlobUrl, string BlobName, string DocumentJson);

public record GenerateCoversResponseDto(IReadOnlyList<CoverCandidateDto> Candidates, int RoundsRemaining);

/// <summary>
/// HideLogo defaults to false, so a request that omits it keeps the logo on the chosen cover.
/// </summary>
public record SelectCoverRequestDto(int CandidateId, bool HideLogo = false);

public record SelectCoverResponseDto(string CoverUrl);

public record CoverGenerationStatusDto(int RoundsRemaining);

public sealed record EnsureCoverResponseDto(bool Enqueued, string Reason);

/// <summary>
/// LastError is null when nothing has failed. The optional CurrentRoundIsAutomatic stays last so
/// callers can leave it out.
/// </summary>
public record CoverCandidatesListDto(
    IReadOnlyList<CoverCandidateDto> Candidates,
    int RoundsRemaining,
    bool IsGenerating,
    string? LastError,
    /// <summary>
    /// Whether the most recent generation round was auto-triggered or user-
    /// triggered. Null when no round has been started yet.
    /// </summary>
    bool? CurrentRoundIsAutomatic = null);

/// <summary>
/// Both colours are six hex digits with no leading '#'; the regex enforces this and StringLength
/// repeats it. TextColor is optional and falls back to "ffffff". Only BackgroundColor is required.
/// </summary>
public record ColorCoverRequestDto(
    [Required]
    [RegularExpression(@"^[0-9a-fA-F]{6}$", ErrorMessage = "Color must be a 6-character hex code without #.")]
    [StringLength(6, MinimumLength = 6)]
    string BackgroundColor,
    
    [RegularExpression(@"^[0-9a-fA-F]{6}$", ErrorMessage = "Color must be a 6-character hex code without #.")]
    [StringLength(6, MinimumLength = 6)]
    string TextColor = "ffffff");

/// <summary>
/// Exposes a readily available blob name and its URL for a Category picture.
/// </summary>
public record CategoryCoverDto(string BlobName, string Url);
