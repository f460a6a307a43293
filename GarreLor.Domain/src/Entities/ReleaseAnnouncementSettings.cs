namespace GarreLor.Domain.Entities;

/// <summary>
/// Store links shown when announcing a release of the apps.
/// </summary>
public class ReleaseAnnouncementSettings : BaseEntity
{
    /// <summary>
    /// Master switch for showing release store links; on by default.
    /// </summary>
    public bool Enabled { get; set; } = true;
    /// <summary>
    /// Each store link is optional; a null URL means that store is not offered.
    /// </summary>
    public string? TestFlightUrl { get; set; }
    public string? GooglePlayUrl { get; set; }
    public string? AppStoreUrl { get; set; }
    public string? MacAppStoreUrl { get; set; }
    public string? MicrosoftStoreUrl { get; set; }
    public string? AmazonAppstoreUrl { get; set; }
}
