namespace GarreLor.Shared.Theming;

/// <summary>
/// Wire names for <see cref="ThemeMode"/>, shared by client and API so the two
/// cannot drift.
/// </summary>
public static class ThemeModeNames
{
    /// <summary>
    /// Wire names are lower-case; TryParse lower-cases input, so "Dark" parses too.
    /// </summary>
    public const string Light = "light";
    public const string Dark = "dark";
    public const string System = "system";

    /// <summary>
    /// Out-of-range enum values serialize as "system" rather than throwing.
    /// </summary>
    public static string ToWire(ThemeMode mode) => mode switch
    {
        ThemeMode.Light => Light,
        ThemeMode.Dark => Dark,
        ThemeMode.System => System,
        _ => System,
    };

    /// <summary>Parses a wire name, or null for anything unrecognized.</summary>
    public static ThemeMode? TryParse(string? value) => value?.ToLowerInvariant() switch
    {
        Light => ThemeMode.Light,
        Dark => ThemeMode.Dark,
        System => ThemeMode.System,
        _ => null,
    };
}
