namespace GarreLor.Shared.Seo;

/// <summary>
/// Single source of truth for the public story and author-profile path strings. Pure string construction.
/// </summary>
public static class RemovedContentPaths
{
    public static string ForStory(string slug)
        => "/stories/" + slug;

    public static string ForProfile(string slug)
        => "/authors/" + slug;

    /// <summary>De-duplicated, order-preserved list of "/authors/{slug}" for each distinct <paramref name="profileSlugs"/>
    /// entry (blank/whitespace dropped) followed by "/stories/{slug}" for each distinct <paramref name="storySlugs"/>
    /// entry (blank/whitespace dropped). Profiles precede stories.</summary>
    public static IReadOnlyList<string> Build(IEnumerable<string> profileSlugs, IEnumerable<string> storySlugs)
    {
        // One set spans both loops; profile and story paths cannot collide because their prefixes
        // differ, so this only removes repeats within each list.
        HashSet<string> seen = new(StringComparer.Ordinal);
        List<string> paths = [];
        foreach (string slug in profileSlugs)
        {
            // Non-blank slugs are used untrimmed, so " a" and "a" produce two distinct paths.
            if (string.IsNullOrWhiteSpace(slug))
            {
                continue;
            }

            string path = ForProfile(slug);
            if (seen.Add(path))
            {
                paths.Add(path);
            }
        }

        foreach (string slug in storySlugs)
        {
            if (string.IsNullOrWhiteSpace(slug))
            {
                continue;
            }

            string path = ForStory(slug);
            if (seen.Add(path))
            {
                paths.Add(path);
            }
        }

        return paths;
    }
}
