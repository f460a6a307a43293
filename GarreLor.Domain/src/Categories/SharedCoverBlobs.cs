namespace GarreLor.Domain.Categories;

/// <summary>
/// Which cover blobs are shared by every store and must never be deleted as a store's
/// "orphaned upload". One rule, named, written once (see also <see cref="CategoryDefaultCover"/>).
/// Pure: name/URL arithmetic only — no EF type, no I/O.
/// </summary>
public static class SharedCoverBlobs
{
    /// <summary>Every generic placeholder blob name starts with this.</summary>
    public const string GenericPlaceholderPrefix = "catcover-generic-";

    /// <summary>
    /// Fail-safe gate: is this blob (bare name) shared — i.e. must a ref-counting sweeper SKIP it
    /// rather than delete it? Empty input is treated shared; any path-shaped input is treated
    /// shared; otherwise exactly <see cref="IsPlatformCover"/>'s territory.
    /// </summary>
    public static bool IsShared(string? blobName)
    {
        // Blank input returns true, so a sweeper never deletes on a missing name.
        if (string.IsNullOrWhiteSpace(blobName)) return true;
        // Any path separator or traversal marker → fail shared.
        if (blobName.Contains('/') || blobName.Contains('\\') || blobName.Contains("..")) return true;
        // Only here does a private upload become deletable: a bare name not starting with
        // "catcover-".
        return IsPlatformCover(blobName);
    }

    /// <summary>
    /// Is this blob platform-owned (its name starts with "catcover-", case-insensitive) as opposed
    /// to a store's private upload? Accepts a bare name or any URL/path form.
    /// </summary>
    public static bool IsPlatformCover(string? coverUrlOrBlob)
    {
        var blob = BlobNameOf(coverUrlOrBlob);
        return blob is not null && blob.StartsWith("catcover-", System.StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// True for the shared generic placeholder: the prefix followed by at least one digit, then
    /// either the end of the name or a '.' extension. Accepts a bare name or any URL/path form —
    /// the same tolerance as <see cref="IsPlatformCover"/>.
    /// </summary>
    public static bool IsGenericPlaceholder(string? coverUrlOrBlob)
    {
        var blob = BlobNameOf(coverUrlOrBlob);
        // Unlike IsPlatformCover, the prefix match is case-sensitive, so "CATCOVER-generic-1" is
        // platform-owned but not a placeholder.
        if (blob is null || !blob.StartsWith(GenericPlaceholderPrefix, System.StringComparison.Ordinal))
            return false;
        // At least one digit right after the prefix, then end of name or the extension.
        var span = blob.AsSpan(GenericPlaceholderPrefix.Length);
        var i = 0;
        while (i < span.Length && char.IsAsciiDigit(span[i])) i++;
        // "catcover-generic-12.png" and "catcover-generic-3" match; "catcover-generic-" (no digit)
        // and "catcover-generic-1a" do not.
        return i > 0 && (i == span.Length || span[i] == '.');
    }

    /// <summary>The bare trailing name of a path or URL (query/fragment dropped), or null when the
    /// input has no name at all.</summary>
    private static string? BlobNameOf(string? coverUrlOrBlob)
    {
        // Blank or whitespace input has no name; IsPlatformCover and IsGenericPlaceholder then
        // return false.
        if (string.IsNullOrWhiteSpace(coverUrlOrBlob)) return null;
        var s = coverUrlOrBlob.Trim();
        var cut = s.IndexOfAny(['?', '#']);
        // Query and fragment go first, so "a/b.png?x=/c" yields "b.png" and not "c".
        if (cut >= 0) s = s[..cut];
        // A trailing slash would otherwise leave an empty name; "media/catcover-x/" yields
        // "catcover-x".
        s = s.TrimEnd('/');
        var slash = s.LastIndexOfAny(['/', '\\']);
        var name = slash < 0 ? s : s[(slash + 1)..];
        // Input of only slashes, such as "///", yields null.
        return name.Length == 0 ? null : name;
    }

    /// <summary>Blob name of the generic fallback cover.</summary>
    public static readonly string GenericFallbackBlobName = CategoryDefaultCover.BlobName("generic", 1);
}
