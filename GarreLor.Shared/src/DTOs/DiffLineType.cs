namespace GarreLor.Shared.DTOs;

/// <summary>
/// How one line of a side-by-side diff changed; Imaginary is the empty filler opposite a line that
/// exists on the other side only.
/// </summary>
public enum DiffLineType
{
    Unchanged,
    Deleted,
    Inserted,
    Imaginary,
    Modified,
}
