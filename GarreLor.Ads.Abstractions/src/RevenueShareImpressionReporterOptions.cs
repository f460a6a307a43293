namespace GarreLor.Ads.Abstractions;

/// <summary>
/// The <c>Ads:RevenueShareImpressions</c> configuration section, read by <see cref="HttpRevenueShareImpressionReporter"/>.
/// </summary>
public class RevenueShareImpressionReporterOptions
{
    /// <summary>API path, relative to the client's base address, that impressions are POSTed to.</summary>
    public string Endpoint { get; set; } = "/api/revenueshare/impressions";

    /// <summary>How long one report may take before it is abandoned.</summary>
    public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(10);
}
