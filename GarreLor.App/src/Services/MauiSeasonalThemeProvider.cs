using GarreLor.App.Shared.Services;
using GarreLor.App.Shared.Services.Theming;
using GarreLor.Shared.Theming;

namespace GarreLor.App.Services;

/// <summary>
/// MAUI implementation of <see cref="ISeasonalThemeProvider"/>. Reports the active seasonal theme only
/// when the runtime-flags snapshot enables seasonal themes.
/// </summary>
public sealed class MauiSeasonalThemeProvider : ISeasonalThemeProvider
{
    private readonly IRuntimeFlagsSnapshotProvider _snapshotProvider;
    private readonly Func<DateOnly> _today;

    public MauiSeasonalThemeProvider(IRuntimeFlagsSnapshotProvider snapshotProvider, Func<DateOnly>? today = null)
    {
        _snapshotProvider = snapshotProvider;
        // The default clock uses the UTC date, so near midnight it can differ from the user's
        // local date. Tests can inject a fixed date.
        _today = today ?? (() => DateOnly.FromDateTime(DateTime.UtcNow));
    }

    public string? ActiveSeasonalId
    {
        get
        {
            var snapshot = _snapshotProvider.Current;
            // A missing snapshot, from no prime yet or a failed fetch, counts as seasonal themes
            // disabled.
            if (snapshot is null || !snapshot.SeasonalThemesEnabled)
            {
                return null;
            }
            return SeasonalThemeCalendar.GetActiveSeasonalId(_today());
        }
    }
}
