namespace GarreLor.Shared.Configuration;

/// <summary>
/// Configuration for the DSAR fan-out worker.
/// Bounds how long the API's <c>GET /api/v1/me/data/summary</c>
/// endpoint waits on each parallel partner ping before degrading to a
/// "lookup unavailable" outcome.
/// </summary>
/// <remarks>
/// Bound from the <c>Dsar:ExternalProcessors</c> configuration section.
/// Deliberately a plain options object (not a <c>ConfigurationBinder</c> POCO
/// hierarchy) so it survives the worker trim constraint — same pattern as
/// <see cref="FeatureFlagsOptions"/>.
/// </remarks>
public sealed class ExternalProcessorDsarOptions
{
    /// <summary>
    /// The colon makes this a nested section, "ExternalProcessors" under "Dsar".
    /// </summary>
    public const string SectionName = "Dsar:ExternalProcessors";

    /// <summary>
    /// Per-partner ping budget in <b>integer seconds</b>. Default 5. The
    /// worst-case fan-out latency is roughly <c>TimeoutSeconds + small
    /// overhead</c>; doubling it doubles the worst-case user wait on
    /// <c>Download my data</c>.
    /// </summary>
    public int TimeoutSeconds { get; set; } = 5;
}
