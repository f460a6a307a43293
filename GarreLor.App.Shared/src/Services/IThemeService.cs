/*
 * Contract for theme state: a theme id plus a ThemeMode, with IsDarkResolved giving the effective
 * dark or light result and OnThemeChanged raised on change.
 */
using GarreLor.Shared.Theming;

namespace GarreLor.App.Shared.Services;

public interface IThemeService
{
    string CurrentThemeId { get; }

    ThemeMode CurrentMode { get; }

    /// <summary>
    /// Default member: implementers supply only IsDarkResolved, and IsDarkMode always mirrors it.
    /// </summary>
    bool IsDarkMode => IsDarkResolved;

    bool IsDarkResolved { get; }

    event Action OnThemeChanged;

    Task InitializeAsync();

    Task SetThemeAsync(string themeId, ThemeMode mode);

    [Obsolete("Use SetThemeAsync(themeId, ThemeMode) for theme-aware callers. The legacy toggle keeps working for the TopHeader binary swap.")]
    Task ToggleThemeAsync();

    [Obsolete("Use SetThemeAsync(themeId, ThemeMode) for theme-aware callers. The legacy bool overload keeps working for the TopHeader binary swap.")]
    Task SetThemeAsync(bool isDark);
}
