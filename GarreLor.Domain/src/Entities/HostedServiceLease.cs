namespace GarreLor.Domain.Entities;

/// <summary>Generic Postgres row lease for a singleton hosted service.</summary>
public class HostedServiceLease : BaseEntity
{
    /// <summary>
    /// Name of the singleton service this lease guards; one logical row per service.
    /// </summary>
    public string ServiceName { get; set; } = string.Empty;
    /// <summary>
    /// Instance currently holding the lease; another instance may take over only after ExpiresAt
    /// has passed.
    /// </summary>
    public string HolderId { get; set; } = string.Empty;
    /// <summary>
    /// When the current holder took the lease, for diagnostics.
    /// </summary>
    public DateTime AcquiredAt { get; set; }
    /// <summary>
    /// Holder must renew before this instant; past it the row is free to be claimed by another
    /// instance.
    /// </summary>
    public DateTime ExpiresAt { get; set; }
}
