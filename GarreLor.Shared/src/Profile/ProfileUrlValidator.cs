namespace GarreLor.Shared.Profile;

public static class ProfileUrlValidator
{
    public const int MaxLength = 300;

    /// <summary>
    /// Accepts only absolute http or https URLs of at most MaxLength characters after trimming, so
    /// schemes such as javascript: or mailto: are rejected.
    /// </summary>
    public static bool IsAllowed(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }

        string trimmed = value.Trim();
        if (trimmed.Length > MaxLength)
        {
            return false;
        }

        // Requiring UriKind.Absolute rejects relative paths such as "/about", which would
        // otherwise resolve against the host site.
        if (!Uri.TryCreate(trimmed, UriKind.Absolute, out Uri? uri))
        {
            return false;
        }

        return uri.Scheme is "http" or "https";
    }
}
