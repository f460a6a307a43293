namespace GarreLor.Shared.Authors;

/// <summary>How author names are shown in the author browse.</summary>
public static class AuthorNameFormatter
{
    /// <summary>The author's public name, trimmed; <paramref name="fallback"/> when it is blank.</summary>
    public static string PublicDisplayName(string? name, string fallback) =>
        string.IsNullOrWhiteSpace(name) ? fallback : name.Trim();

    /// <summary>
    /// "Last, First" under <see cref="AuthorNameOrder.Last"/> and "First Last" under
    /// <see cref="AuthorNameOrder.First"/> when both parts are known; otherwise the public name.
    /// </summary>
    public static string Display(string? name, string? firstName, string? lastName, AuthorNameOrder order)
    {
        if (string.IsNullOrWhiteSpace(firstName) || string.IsNullOrWhiteSpace(lastName))
        {
            return PublicDisplayName(name, string.Empty);
        }

        return order == AuthorNameOrder.Last
            ? $"{lastName.Trim()}, {firstName.Trim()}"
            : $"{firstName.Trim()} {lastName.Trim()}";
    }
}
