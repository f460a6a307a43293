/*
 * Defines the accepted platform code strings and a check for them, plus records for a test
 * challenge and an attempt at it.
 */
namespace GarreLor.Shared.DTOs;

public static class TestChallengePlatformCodes
{
    public const string Web = "web";
    public const string MauiAndroid = "maui-android";
    public const string MauiIos = "maui-ios";
    public const string MauiIpadOs = "maui-ipados";
    public const string MauiMacOs = "maui-macos";
    public const string MauiWindows = "maui-windows";

    /// <summary>
    /// Lists every constant above, and IsValid searches only this array, so a new code must be
    /// added here too.
    /// </summary>
    public static readonly string[] All =
    {
        Web, MauiAndroid, MauiIos, MauiIpadOs, MauiMacOs, MauiWindows
    };

    /// <summary>
    /// The match is exact and case-sensitive: null returns false, and "Web" also fails because only
    /// lowercase "web" is in All.
    /// </summary>
    public static bool IsValid(string? token) =>
        token is not null && Array.IndexOf(All, token) >= 0;
}

public sealed record TestChallengeDto(
    int Id,
    string Code,
    string Category,
    int DisplayOrder,
    string Title,
    string Description,
    string RequiredRoles,
    TestChallengeAttemptDto? MyAttempt,
    string? TargetUrl = null);

public sealed record TestChallengeAttemptDto(
    int Id,
    string AppVersion,
    string Platforms,
    string FeedbackText,
    string Name,
    string Email,
    DateTime UpdatedAt);
