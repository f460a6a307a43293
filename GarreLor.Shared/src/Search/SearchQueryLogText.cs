using System.Security.Cryptography;
using System.Text;

namespace GarreLor.Shared.Search;

/// <summary>
///     Derives the privacy-safe log representation of a user-typed search query. The single owner
///     of the rule that query text is NEVER logged raw.
/// </summary>
public readonly record struct SearchQueryLogText(int Length, string Hash, string Preview)
{
    /// <summary>Maximum length of the printable preview.</summary>
    public const int PreviewLength = 32;

    /// <summary>
    ///     Length + short SHA-256 hash + a redacted preview (digits masked as '#', control chars
    ///     turned into spaces, words containing '@' folded to a placeholder, truncated to
    ///     <see cref="PreviewLength" /> chars plus "…") for a raw search query, or the empty
    ///     representation for a null/empty query.
    /// </summary>
    public static SearchQueryLogText For(string? query)
    {
        if (string.IsNullOrEmpty(query))
        {
            return new SearchQueryLogText(0, string.Empty, string.Empty);
        }

        // Only the first 4 hash bytes are kept, giving 8 lowercase hex chars: enough to correlate
        // repeats of a query in logs without storing it.
        string hash = Convert.ToHexStringLower(
            SHA256.HashData(Encoding.UTF8.GetBytes(query)).AsSpan(0, 4));

        // Word-wise so any word containing '@' can be folded to a placeholder.
        StringBuilder sb = new(query.Length);
        // Splitting and rejoining with single spaces collapses all whitespace runs, so the preview
        // length can differ from the stored raw Length.
        foreach (string word in query.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries))
        {
            if (sb.Length > 0)
            {
                sb.Append(' ');
            }

            // The whole word is replaced, not just masked, so no part of an address reaches the
            // preview.
            if (word.Contains('@'))
            {
                sb.Append("[email]");
                continue;
            }

            foreach (char c in word)
            {
                sb.Append(char.IsDigit(c) ? '#' : char.IsControl(c) ? ' ' : c);
            }
        }

        string redacted = sb.ToString();
        // Truncation is applied after redaction so the 32-char cap counts placeholders and masked
        // digits, plus one ellipsis char.
        string preview = redacted.Length > PreviewLength
            ? redacted[..PreviewLength] + "…"
            : redacted;

        return new SearchQueryLogText(query.Length, hash, preview);
    }

    public override string ToString() => $"len={Length} hash={Hash} preview=\"{Preview}\"";
}
