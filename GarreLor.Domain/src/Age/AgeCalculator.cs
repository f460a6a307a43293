namespace GarreLor.Domain.Age;

/// <summary>
/// Age in whole years from a birth date, counted on the calendar: a birthday not yet reached this
/// year does not count.
/// </summary>
public static class AgeCalculator
{
    public static int CalculateAge(DateOnly birthDate, DateOnly today)
    {
        var age = today.Year - birthDate.Year;
        if (birthDate.AddYears(age) > today)
        {
            age--;
        }

        return age;
    }

    public static bool IsFutureBirthDate(DateOnly birthDate, DateOnly today) => birthDate > today;

    public static bool IsUnder(DateOnly birthDate, int years, DateOnly today) =>
        CalculateAge(birthDate, today) < years;
}
