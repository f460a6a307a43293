namespace GarreLor.Shared.DTOs;

/// <summary>
/// Response body for a successful background upload — the resolved Blob name
/// + public URL.
/// </summary>
public sealed record UploadCoverDesignBackgroundResponseDto(
    string BlobName,
    string Url);
