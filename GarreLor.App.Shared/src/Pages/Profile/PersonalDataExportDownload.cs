using System.Globalization;

namespace GarreLor.App.Shared.Pages.Profile;

/// <summary>
/// Naming for the personal-data (DSAR) export file the Privacy page hands to the browser.
/// </summary>
internal static class PersonalDataExportDownload
{
    /// <summary>JSON file name stamped with the UTC time of the export.</summary>
    public static string FileName(DateTime utcNow) =>
        "garrelor-personal-data-" + utcNow.ToString("yyyyMMdd-HHmmss", CultureInfo.InvariantCulture) + ".json";
}
