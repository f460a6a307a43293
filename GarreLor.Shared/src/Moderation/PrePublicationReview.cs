namespace GarreLor.Shared.Moderation;

/// <summary>
/// The fixed system identity of reports filed automatically by the
/// pre-publication review, so such reports travel the existing report
/// queue and can be told apart from reports filed by real accounts.
/// </summary>
public static class PrePublicationReview
{
    /// <summary>Reporter email of every auto-filed report: a non-deliverable
    /// address that no real account can hold.</summary>
    public const string SystemReporterEmail = "pre-publication-review@auto.garrelor.local";

    /// <summary>Reporter IP of every auto-filed report: a shared literal that
    /// reads in the queue as the system, not as an address.</summary>
    public const string SystemReporterIp = "system";

    /// <summary>
    /// Whether a report row carries the pre-publication-review hold's fixed
    /// reporter identity. Empty and null reporter addresses name no hold;
    /// case-insensitive, so a differently-cased import still reads as the hold.
    /// </summary>
    public static bool IsHoldReport(string reporterEmail) =>
        string.Equals(reporterEmail, SystemReporterEmail, StringComparison.OrdinalIgnoreCase);
}
