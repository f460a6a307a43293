namespace GarreLor.Domain.Stories
{
    /// <summary>
    /// Age rating of a story, as a minimum age. 0 means no sexual, violent or frightening content.
    /// Until an author chooses otherwise, a story is treated as 18, because no one has
    /// classified it yet and "everyone" would be a claim nobody made.
    /// </summary>
    public static class StoryAgeRating
    {
        /// <summary>The only values an author can pick. Anything else coming from the client is rejected.</summary>
        public static readonly int[] AllowedMinAges = [0, 6, 12, 16, 18];

        /// <summary>
        /// Must stay in step with AllowedMinAges, which NormalizeUp walks in ascending order.
        /// </summary>
        public static bool IsValid(int minAge)
            => minAge is 0 or 6 or 12 or 16 or 18;

        public static bool IsValid(int? minAge)
            => minAge.HasValue && IsValid(minAge.Value);

        /// <summary>
        /// A story may not be rated above its category's recommended minimum age. A category
        /// without a valid recommendation accepts any rating.
        /// </summary>
        public static bool IsAllowedInCategory(int minAge, int? categoryRecommendedMinAge)
        {
            // A null recommendation, or one outside the allowed degrees (for example 14), lets any
            // rating through.
            if (!(categoryRecommendedMinAge is { } recommended) || !IsValid(recommended))
            {
                return true;
            }

            // The rule is an upper bound: with a recommendation of 12, ratings 0, 6 and 12 pass
            // and 16 fails.
            return minAge <= recommended;
        }

        /// <summary>
        /// A story rated above 12, or not rated at all, is hidden from anonymous visitors.
        /// </summary>
        public static bool IsHiddenFromAnonymousReaders(int? minAge)
            => (minAge ?? 18) > 12;

        /// <summary>
        /// Rounds a minimum age up to the nearest allowed degree; values above the highest
        /// degree become 18.
        /// </summary>
        public static int NormalizeUp(int minAge)
        {
            // Relies on AllowedMinAges being ascending. 7 becomes 12, 13 becomes 16, and negative
            // values become 0.
            foreach (var degree in AllowedMinAges)
            {
                if (minAge <= degree)
                {
                    return degree;
                }
            }

            return 18;
        }
    }
}
