namespace GarreLor.Domain.Entities;

/// <summary>
/// A named jury member shown on a contest's public page. Unlike the shared
/// static roster in <see cref="GarreLor.Domain.Static.JuryRoster"/>, these are managed
/// per-contest (admin CRUD) and carry structured social links. The name is rendered
/// verbatim (not locale-resolved), mirroring <see cref="Judge"/>. Deleted with the
/// contest (cascade), like <c>ContestPrize</c>.
/// </summary>
public class ContestJuryMember : BaseEntity
{
    /// <summary>
    /// Foreign key to the owning contest; rows are removed with the contest rather than orphaned,
    /// so no separate cleanup is needed when a contest is deleted.
    /// </summary>
    public int ContestId { get; set; }
    /// <summary>
    /// Required navigation; the null-forgiving initializer only silences nullable warnings until EF
    /// Core loads or sets it.
    /// </summary>
    public Contest Contest { get; set; } = null!;

    /// <summary>Public display name, rendered verbatim in the language the public page serves.</summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>1–2 sentence bio, English authoring/source text.</summary>
    public string BioEn { get; set; } = string.Empty;

    /// <summary>1–2 sentence bio, German; empty = fall back to <see cref="BioEn"/> at render.</summary>
    public string? BioDe { get; set; }

    /// <summary>Blob name of the member's photo, if uploaded.</summary>
    public string? PhotoBlobName { get; set; }

    /// <summary>
    /// JSON array of social links: <c>[{"Platform":"twitter","Url":"https://..."}]</c>.
    /// Stored as double-quoted JSON (jsonb on Postgres; plain TEXT on InMemory EF Core).
    /// </summary>
    public string SocialLinksJson { get; set; } = "[]";

    /// <summary>Display order, ascending; ties break on Id.</summary>
    public int DisplayOrder { get; set; }
}
