namespace GarreLor.Shared.Membership;

/// <summary>
/// One thing a subscription must never unlock, asserted as a copy pattern the
/// guard scans allowlisted component source for. The manifest names the
/// overclaims rather than leaving them implicit in reviewer judgment.
/// </summary>
public sealed class PremiumExclusion
{
    /// <summary>
    /// Arguments are stored without checks; copyPatterns is kept as the given list, not copied.
    /// </summary>
    public PremiumExclusion(string id, string summary, IReadOnlyList<string> copyPatterns, string samplePhraseThatMustBeFlagged)
    {
        this.Id = id;
        this.Summary = summary;
        // Each pattern is a case-insensitive regex fragment that must not match allowlisted
        // component source.
        this.CopyPatterns = copyPatterns;
        // The guard's self-test uses this phrase to prove at least one pattern really matches it.
        this.SamplePhraseThatMustBeFlagged = samplePhraseThatMustBeFlagged;
    }

    /// <summary>
    /// Stable key naming this exclusion, used to identify it in the guard's results.
    /// </summary>
    public string Id { get; }

    /// <summary>What the exclusion rejects and why, kept human-readable for the guard's failure message.</summary>
    public string Summary { get; }

    /// <summary>
    /// Case-insensitive regex fragments that must never appear in
    /// allowlisted component source. The guard alone is not sufficient, which
    /// is why <see cref="SamplePhraseThatMustBeFlagged"/> exists: the
    /// self-test proves the patterns would actually catch the phrase rather
    /// than merely compiling as regex.
    /// </summary>
    public IReadOnlyList<string> CopyPatterns { get; }

    /// <summary>A phrase that, if ever seen in the allowlisted copy source, would violate this exclusion. Used by the guard's self-test, never to generate real UI copy.</summary>
    public string SamplePhraseThatMustBeFlagged { get; }
}
