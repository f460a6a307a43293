namespace GarreLor.Shared.DTOs;

/// <summary>
/// Response body for a successful batch upload — the resolved Blob name +
/// public URL so the client can store the value against the originating
/// random key in the design JSON.
/// </summary>
public sealed record UploadCoverDesignImageResponseDto(
    string BlobName,
    string Url);
