using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// Response envelope for a cover-design image upload: the typed payload (<see
/// cref="UploadCoverDesignImageResponseDto"/>) plus the backend's machine-readable error code and the HTTP status code.
/// </summary>
public sealed record CoverDesignImageUploadResult(
    UploadCoverDesignImageResponseDto? Payload,
    string? ErrorCode,
    int StatusCode);
