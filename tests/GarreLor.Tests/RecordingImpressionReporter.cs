using GarreLor.Ads.Abstractions;

namespace GarreLor.Tests;

/// <summary>Revenue-share reporter that records what the ad networks hand on; with fail set, it throws as a down server would.</summary>
public sealed class RecordingImpressionReporter(bool fail = false) : IRevenueShareImpressionReporter
{
    public List<ImpressionPayload> Payloads { get; } = [];

    public Task ReportAsync(ImpressionPayload payload, CancellationToken cancellationToken = default)
    {
        if (fail) throw new HttpRequestException("down");
        Payloads.Add(payload);
        return Task.CompletedTask;
    }
}
