namespace GarreLor.Shared.DTOs;

/// <summary>
/// Which chapters a read endpoint returns, and whether their bodies are included.
///
/// This is the seam that lets one route serve two different clients:
///
///   • The reader wants every chapter with its body — it has no local copy and the
///     whole point of being read is to be read.
///   • The desktop tail client already holds most bodies locally. Re-downloading all
///     of them on every tail request is what made chapter fetching look like
///     thousands of rows; it wants the chapter *list* (numbers, titles, hashes) and
///     only the bodies of the few it does not yet have.
///
/// Default is the reader's shape, so every caller that predates this type keeps its
/// exact current response without change.
/// </summary>
public sealed record ChapterSelection
{
    /// <summary>
    /// Return <see cref="ChapterDto.Content"/>. Default: yes.
    /// </summary>
    public bool IncludeBodies { get; init; } = true;

    /// <summary>
    /// Populate <see cref="ChapterDto.ContentHash"/> on every row that DOES carry a
    /// body.
    ///
    /// Hashing is a full SHA-256 over the chapter text and is the dominant per-row
    /// cost, so it is opt-in rather than unconditional — a reader that renders bodies
    /// itself has no use for the hash and should not pay for it.
    ///
    /// Rows withheld by <see cref="IncludeBodies"/>=false never get a hash.
    /// </summary>
    public bool IncludeContentHashes { get; init; }

    /// <summary>
    /// Backing field exists so the init accessor can clamp; a positional or auto property would
    /// store the raw value.
    /// </summary>
    private readonly int _offset;

    /// <summary>
    /// First chapter to return, by chapter number, for a windowed read. 0 (the
    /// default) starts at chapter 0, so an un-paged call is unchanged. Negative
    /// values are clamped to 0.
    /// </summary>
    public int Offset
    {
        get => _offset;
        // Clamping happens in the init accessor, so every construction path (object initializer,
        // FromQuery, with-expression) yields an offset of at least 0; for example, -5 becomes 0.
        init => _offset = value < 0 ? 0 : value;
    }

    private readonly int? _limit;

    /// <summary>
    /// Maximum number of chapters to return, or null for no cap.
    ///
    /// A windowed tail asks for a window size and then walks forward by that amount
    /// until a short page signals the tail of the story. Null — the reader, and every
    /// call that predates paging — returns everything from <see cref="Offset"/>, which
    /// for Offset=0 is the full collection. A set value is clamped to 1..<see cref="MaxLimit"/>.
    /// </summary>
    public int? Limit
    {
        get => _limit;
        // Any set value lands in 1..MaxLimit: 0 or -3 becomes 1, 500 becomes 200. Null passes
        // through unchanged and means no cap, so it is never turned into a number.
        init => _limit = value.HasValue ? Math.Clamp(value.Value, 1, MaxLimit) : null;
    }

    /// <summary>Hard ceiling on a single window, whatever the caller asks for.</summary>
    public const int MaxLimit = 200;

    /// <summary>Clamps to non-negative/bounded values at the type boundary.</summary>
    public static ChapterSelection FromQuery(
        bool includeBodies = true,
        bool includeContentHashes = false,
        int offset = 0,
        int? limit = null)
        => new()
        {
            IncludeBodies = includeBodies,
            IncludeContentHashes = includeContentHashes,
            Offset = offset,
            Limit = limit
        };

    /// <summary>
    /// Shared default instance: bodies on, hashes off, offset 0, no limit. Being an init-only
    /// record, it cannot be altered by callers.
    /// </summary>
    public static readonly ChapterSelection Full = new();
}
