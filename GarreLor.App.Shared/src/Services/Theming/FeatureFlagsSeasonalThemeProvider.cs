using GarreLor.Shared.Configuration;
using GarreLor.Shared.Theming;

namespace GarreLor.App.Shared.Services.Theming;

/// <summary>
/// Default <see cref="ISeasonalThemeProvider"/> backed by <see cref="IFeatureFlags"/>.
/// Returns the active seasonal theme id unless the
/// <see cref="IFeatureFlags.SeasonalThemesEnabled"/> kill switch is off.
/// </summary>
public sealed class FeatureFlagsSeasonalThemeProvider : ISeasonalThemeProvider
{
    private readonly IFeatureFlags _flags;
    private readonly Func<DateOnly> _today;

    /// <summary>
    /// Pass today to pin the date, for example in tests; otherwise the current UTC date is used.
    /// </summary>
    public FeatureFlagsSeasonalThemeProvider(IFeatureFlags flags, Func<DateOnly>? today = null)
    {
        _flags = flags;
        _today = today ?? (() => DateOnly.FromDateTime(DateTime.UtcNow));
    }

    /// <summary>
    /// Read on every access, so flipping the flag or crossing a date boundary takes effect without
    /// rebuilding.
    /// </summary>
    public string? ActiveSeasonalId =>
        _flags.SeasonalThemesEnabled
            ? SeasonalThemeCalendar.GetActiveSeasonalId(_today())
            : null;
}
