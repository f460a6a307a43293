namespace GarreLor.App.Shared.Services;

/// <summary>
/// Information about the host platform (browser, OS version, screen size,
/// build number, device manufacturer/model) for inclusion in bug reports,
/// gap reports, and similar feedback flows. Each field is best-effort —
/// callers should treat nulls as "unavailable" and degrade gracefully.
/// </summary>
public sealed record PlatformDebugInfo(
    string? UserAgent,
    string? Os,
    string? OsVersion,
    string? AppVersion,
    string? AppBuild,
    string? RuntimeVersion,
    string? Manufacturer,
    string? Model,
    string? DeviceType,
    string? Idiom,
    int? ScreenWidth,
    int? ScreenHeight,
    int? WindowWidth,
    int? WindowHeight,
    int? PixelRatio,
    string? Locale);
