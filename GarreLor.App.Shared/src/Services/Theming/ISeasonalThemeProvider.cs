using GarreLor.App.Shared.Services;
using GarreLor.Shared.Configuration;
using GarreLor.Shared.Theming;

namespace GarreLor.App.Shared.Services.Theming;

public interface ISeasonalThemeProvider
{
    /// <summary>
    /// Nullable, so callers must handle the case where no seasonal id is active.
    /// </summary>
    string? ActiveSeasonalId { get; }
}
