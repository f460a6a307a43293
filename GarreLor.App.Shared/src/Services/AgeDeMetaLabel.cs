namespace GarreLor.App.Shared.Services;

/// <summary>
/// Builds the rating content string for the <c>age-de.xml</c> self-rating, and normalises the
/// five authored min-age values (<c>0 / 6 / 12 / 16 / 18</c>) onto the ratings it declares.
///
/// The content string carries:
/// <list type="bullet">
///   <item><description><c>age=N</c> — the normalised site-content age rating.</description></item>
///   <item><description><c>info=</c> — location of the self-hosted <c>age-de.xml</c>.</description></item>
///   <item><description><c>v=1.0</c> — schema version</description></item>
///   <item><description><c>kind=sl</c> — Selbsteinstufung (self-rating) flavour</description></item>
///   <item><description><c>protocol=all</c> — declaration applies to every protocol</description></item>
/// </list>
///
/// <para>
/// All members are pure static functions — no state, no DI.
/// </para>
/// </summary>
public static class AgeDeMetaLabel
{
    /// <summary>
    /// RTA label constant.
    /// </summary>
    public const string RtaLabel = "RTA-5042-1996-1400-1577-RTA";

    /// <summary>
    /// Location of the self-hosted <c>age-de.xml</c>, emitted as the <c>info=</c> value.
    /// </summary>
    private const string InfoUrl = "garrelor.com/age-de.xml";

    /// <summary>
    /// Builds the <c>age-de.xml</c> rating content for <paramref name="minAge"/>.
    /// </summary>
    public static string De(int? minAge)
    {
        // Unknown or null ages become 18 before formatting, so the string always carries one of
        // the five declared values.
        int age = Normalize(minAge);
        return $"age={age} info={InfoUrl} v=1.0 kind=sl protocol=all";
    }

    /// <summary>
    /// Generic rating label for the normalised age. Three buckets only:
    /// <list type="bullet">
    ///   <item><description><c>0 / 6 / 12</c> → <c>general</c></description></item>
    ///   <item><description><c>16</c> → <c>mature</c></description></item>
    ///   <item><description><c>18</c> → <c>adult</c></description></item>
    /// </list>
    /// </summary>
    public static string Generic(int? minAge)
    {
        int age = Normalize(minAge);
        // Order of arms matters: 18 must be tested before 16, and 0, 6 and 12 all fall through to
        // general.
        return age switch
        {
            >= 18 => "adult",
            >= 16 => "mature",
            _ => "general",
        };
    }

    /// <summary>
    /// True when the resolved declared age is 18 or older.
    /// </summary>
    public static bool IsAdult(int? minAge) => Normalize(minAge) >= 18;

    /// <summary>
    /// Normalises an authored <c>MinAge</c> value onto the five valid Selbsteinstufung
    /// values. Any other input (negative integers, values between the valid buckets, and any
    /// integer greater than 18) collapses to the 18 floor. Null inputs collapse to 18.
    /// </summary>
    private static int Normalize(int? minAge) => minAge switch
    {
        0 or 6 or 12 or 16 or 18 => minAge.Value,
        _ => 18,
    };
}
