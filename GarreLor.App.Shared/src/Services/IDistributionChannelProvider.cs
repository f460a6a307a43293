/*
 * Exposes a single legal content policy group for callers to read.
 */
using GarreLor.Domain.Entities.Legal;

namespace GarreLor.App.Shared.Services;

public interface IDistributionChannelProvider
{
    LegalContentPolicyGroup Group { get; }
}
