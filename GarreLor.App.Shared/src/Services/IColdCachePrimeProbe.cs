namespace GarreLor.App.Shared.Services;

public interface IColdCachePrimeProbe
{
    /// <summary>
    /// The token is required here and has no default value.
    /// </summary>
    Task<string> DescribeAsync(CancellationToken ct);
}
