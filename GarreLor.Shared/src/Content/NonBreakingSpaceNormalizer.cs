namespace GarreLor.Shared.Content;

/// <summary>
/// Replaces non-breaking and narrow space characters with a plain space and
/// reports how many were replaced.
/// </summary>
public static class NonBreakingSpaceNormalizer
{
    /// <summary>The HTML entity for a non-breaking space.</summary>
    public const string Entity = "&nbsp;";

    /// <summary>The characters replaced with a plain space.</summary>
    public static readonly char[] Chars = ['\u00A0', '\u202F', '\u2007', '\u2009'];

    /// <summary>
    /// Like <see cref="Normalize"/>, but also replaces the <c>&amp;nbsp;</c>
    /// entity; the count includes every entity replaced.
    /// </summary>
    public static (string, int) NormalizeIncludingEntity(string text)
    {
        var entityCount = 0;
        if (text.IndexOf(Entity, StringComparison.Ordinal) >= 0)
        {
            // Counts occurrences by splitting. For example, "a&nbsp;b&nbsp;" splits into 3 parts,
            // which gives 2.
            entityCount = text.Split(Entity, StringSplitOptions.None).Length - 1;
            // Entities are replaced before Normalize runs, so they are counted once here and never
            // seen again as characters.
            text = text.Replace(Entity, " ", StringComparison.Ordinal);
        }

        var (normalized, charCount) = Normalize(text);
        return (normalized, entityCount + charCount);
    }

    /// <summary>Replaces each of <see cref="Chars"/> with a plain space.</summary>
    public static (string, int) Normalize(string text)
    {
        // When none of the characters is present, the input instance is returned and nothing is
        // allocated. A null text throws.
        var first = text.IndexOfAny(Chars);
        if (first < 0)
            return (text, 0);

        var count = 0;
        var chars = text.ToCharArray();
        // The scan starts at the first hit, because every earlier character is already known not
        // to be in Chars.
        for (var i = first; i < chars.Length; i++)
        {
            if (Array.IndexOf(Chars, chars[i]) >= 0)
            {
                chars[i] = ' ';
                count++;
            }
        }

        return (new string(chars), count);
    }
}
