namespace GarreLor.Shared.Theming;

/// <summary>
/// Decides from a date alone which seasonal theme is active. No network is
/// involved: each theme has a fixed window, and the first window containing the
/// date wins.
/// </summary>
public static class SeasonalThemeCalendar
{
    /// <summary>Seasonal ids, in priority order — the first window containing the date wins.</summary>
    public static IReadOnlyList<string> SeasonalIds { get; } =
        ["christmas", "new-year", "valentine", "carnival", "easter", "halloween"];

    /// <summary>The active seasonal theme's id for <paramref name="date"/>, or null when none is in season.</summary>
    public static string? GetActiveSeasonalId(DateOnly date)
    {
        // List order matters: an earlier id wins if windows ever overlap.
        foreach (var id in SeasonalIds)
            if (IsInWindow(id, date))
                return id;
        return null;
    }

    /// <summary>
    /// Easter Sunday for <paramref name="year"/> (Anonymous Gregorian — Meeus/Jones/Butcher):
    /// carnival and easter windows both run off this date.
    /// </summary>
    public static DateOnly GetEasterSunday(int year)
    {
        // Integer division and remainder throughout; for 2024 this yields March 31.
        int a = year % 19;
        int b = year / 100;
        int c = year % 100;
        int d = b / 4;
        int e = b % 4;
        int f = (b + 8) / 25;
        int g = (b - f + 1) / 3;
        int h = (19 * a + b - d - g + 15) % 30;
        int i = c / 4;
        int k = c % 4;
        int l = (32 + 2 * e + 2 * i - h - k) % 7;
        int m = (a + 11 * h + 22 * l) / 451;
        // Month comes out as 3 or 4 only.
        int month = (h + l - 7 * m + 114) / 31;
        int day = (h + l - 7 * m + 114) % 31 + 1;
        // Throws for years outside DateOnly's 1–9999 range.
        return new DateOnly(year, month, day);
    }

    /// <summary>
    /// Unknown ids are never in season. Easter is recomputed per call, so carnival spans Easter−52
    /// to Easter−46 and easter spans ±4 days.
    /// </summary>
    public static bool IsInWindow(string id, DateOnly date) => id switch
    {
        "christmas" => date.Month == 12 && date.Day is >= 18 and <= 27,
        "new-year" => (date.Month == 12 && date.Day >= 28) || (date.Month == 1 && date.Day <= 3),
        "valentine" => date.Month == 2 && date.Day is >= 11 and <= 15,
        "carnival" => date >= GetEasterSunday(date.Year).AddDays(-52)
                      && date <= GetEasterSunday(date.Year).AddDays(-46),
        "easter" => date >= GetEasterSunday(date.Year).AddDays(-4)
                    && date <= GetEasterSunday(date.Year).AddDays(4),
        "halloween" => (date.Month == 10 && date.Day >= 25) || (date.Month == 11 && date.Day <= 2),
        _ => false,
    };
}
