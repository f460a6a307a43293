using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Services;

/// <summary>Outcome envelope for owner-side save calls.</summary>
public sealed record ShortLinkSaveResult(bool Success, ShortLinkDetailDto? Link, string? ErrorCode = null);
