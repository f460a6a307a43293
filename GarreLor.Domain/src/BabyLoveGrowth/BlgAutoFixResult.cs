using System.Collections.Generic;

namespace GarreLor.Domain.BabyLoveGrowth;

/// <summary>
/// The result of repairing safe, mechanical defects in a draft: the repaired
/// content and title, plus the list of fixes that were applied.
/// </summary>
public readonly record struct BlgAutoFixResult(
    string ContentHtml,
    string Title,
    IReadOnlyList<string> AppliedFixes)
{
    /// <summary>True when any fix fired.</summary>
    public bool Changed => AppliedFixes.Count > 0;
}
