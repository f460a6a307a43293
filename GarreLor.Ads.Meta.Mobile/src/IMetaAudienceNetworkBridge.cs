using System;
using System.Threading;
using System.Threading.Tasks;
using GarreLor.Ads.Abstractions;

namespace GarreLor.Ads.Meta.Mobile;

public interface IMetaAudienceNetworkBridge : IMobileDisplayBridge
{
    // Explicit init: needs the app id, which lives in the provider's options.
    Task<bool> InitializeAsync(string appId, bool testMode, CancellationToken ct = default);

    /// <summary>
    /// Raised once per ad view the SDK reports; the provider forwards it to the revenue-share
    /// reporter.
    /// </summary>
    event EventHandler<MobileImpressionEventArgs> ImpressionReported;
}
