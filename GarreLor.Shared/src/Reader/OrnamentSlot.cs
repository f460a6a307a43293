namespace GarreLor.Shared.Reader;

/// <summary>
/// The slots a writer may style. The design system's ornament primitive has four path-bearing
/// hooks — <c>frame</c>, <c>header</c>, <c>corners</c>, <c>dedication</c> — plus a single
/// catch-all, <see cref="Skin"/>. Decoration never covers the reading body — that is the type
/// primitive's invariant and remains the reader's behavior.
/// </summary>
/// <remarks>
/// Persisted by name inside <c>stories.ornament_layers</c>, so declaration order is serialization
/// order — append only, never reorder. A value with no matching name is rejected by the domain.
/// </remarks>
public enum OrnamentSlot
{
    /// <summary>The border that frames the reading body.</summary>
    Frame,

    /// <summary>The band above the body, where the continuation carries its marks.</summary>
    Header,

    /// <summary>The corner marks of the framed region.</summary>
    Corners,

    /// <summary>The opening dedication block.</summary>
    Dedication,

    /// <summary>
    /// The ornament customization's designated catch-all: every property that is not addressed to
    /// a single path-bearing slot rides this one.
    /// </summary>
    Skin,
}
