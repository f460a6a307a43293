/*
 * Does euro-cent arithmetic on whole numbers: it splits a net amount by a percentage, converts
 * minor units of another currency to euro cents, and gives a month's first day.
 */
namespace GarreLor.Domain.Finance;

public static class FinanceMoney
{
    /// <summary>
    /// Rounds half to even, so 250 cents at 1% (2.5) gives 2 and 350 cents at 1% (3.5) gives 4.
    /// Rates outside 0 to 100 throw before any arithmetic.
    /// </summary>
    public static long Allocate(long netEurCents, decimal allocationPercent)
    {
        if (allocationPercent is < 0m or > 100m)
        {
            throw new ArgumentOutOfRangeException(
                nameof(allocationPercent),
                allocationPercent,
                "Der Umlagesatz muss zwischen 0 und 100 liegen.");
        }

        return (long)decimal.Round(
            netEurCents * allocationPercent / 100m,
            MidpointRounding.ToEven);
    }

    public static long ToEurCents(
        long amountMinor,
        string currency,
        decimal? fxRateToEur)
    {
        if (string.Equals(currency, "EUR", StringComparison.OrdinalIgnoreCase))
        {
            return amountMinor;
        }

        // A missing, zero or negative rate returns 0 instead of throwing.
        if (fxRateToEur is not > 0)
        {
            return 0;
        }

        return (long)decimal.Round(
            amountMinor * fxRateToEur.Value,
            MidpointRounding.ToEven);
    }

    public static DateOnly MonthOf(int year, int month) => new(year, month, 1);
}
