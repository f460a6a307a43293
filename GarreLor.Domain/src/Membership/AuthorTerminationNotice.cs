/*
 * Works out when an author's cancellation takes effect: six months after the cancellation date,
 * moved forward to the next calendar quarter end.
 */
namespace GarreLor.Domain.Membership;

public static class AuthorTerminationNotice
{
    public static DateOnly ComputeEffectiveDate(DateOnly cancellationDate)
    {
        // AddMonths clamps to the month's last day. A cancellation in mid-May reaches
        // mid-November, so the result is the December quarter end.
        var earliest = cancellationDate.AddMonths(6);

        foreach (var quarterEnd in new[]
        {
            new DateOnly(earliest.Year, 3, 31),
            new DateOnly(earliest.Year, 6, 30),
            new DateOnly(earliest.Year, 9, 30),
            new DateOnly(earliest.Year, 12, 31)
        })
        {
            if (quarterEnd >= earliest)
            {
                return quarterEnd;
            }
        }

        return new DateOnly(earliest.Year + 1, 3, 31);
    }
}
