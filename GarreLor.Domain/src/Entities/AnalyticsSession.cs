namespace GarreLor.Domain.Entities;

/// <summary>
/// A visitor session that analytics events belong to.
/// </summary>
public class AnalyticsSession
{
    public int Id { get; set; }
    public string? UserId { get; set; }
    /// <summary>True once the browser sent a client-side signal for this session.</summary>
    public bool HasClientSignal { get; set; }
}
