/*
 * Lists the reader skins and checks IDs against that list. IsValid rejects blank input, then scans
 * Entries for an exact, case-sensitive ID match.
 */
namespace GarreLor.Shared.Reader
{
    /// <summary>
    /// SortOrder in the catalogue runs from 10 to 60 in steps of 10, following array order.
    /// </summary>
    public sealed record ReaderSkinEntry(
        string Id,
        string NameKey,
        int SortOrder);

    public static class ReaderSkinCatalogue
    {
        /// <summary>
        /// The search is ordinal, so "Parchment" is not valid where "parchment" is.
        /// </summary>
        public static bool IsValid(string? id)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                return false;
            }

            foreach (ReaderSkinEntry entry in Entries)
            {
                if (string.Equals(entry.Id, id, StringComparison.Ordinal))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// There are six skins, each with a unique ID.
        /// </summary>
        public static IReadOnlyList<ReaderSkinEntry> Entries { get; } = new[]
        {
            new ReaderSkinEntry("parchment", "Skin_Parchment", 10),
            new ReaderSkinEntry("console",   "Skin_Console",   20),
            new ReaderSkinEntry("open-book", "Skin_OpenBook",  30),
            new ReaderSkinEntry("grimoire",  "Skin_Grimoire",  40),
            new ReaderSkinEntry("starfield", "Skin_Starfield", 50),
            new ReaderSkinEntry("typewriter","Skin_Typewriter",60),
        };
    }
}
