#nullable enable
using GarreLor.Shared.Http;
using GarreLor.Domain.Entities.Legal;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// App-wide reader for the resolved distribution channel's policy group.
/// </summary>
public sealed class DistributionChannelProvider : IDistributionChannelProvider
{
    /// <summary>
    /// This is resolved once in the constructor and never changes afterwards.
    /// </summary>
    public LegalContentPolicyGroup Group { get; }

    public DistributionChannelProvider(string channel)
    {
        // The channel string maps to its group here, once per instance.
        Group = DistributionChannelGroups.GroupFor(channel);
    }
}
