/*
 * Try-claim of a dedupe key, returning whether the claim succeeded.
 */
using GarreLor.Domain.Age;

namespace GarreLor.App.Shared.Services.MobileAnalytics;

public interface IMobileAnalyticsDedupeStore
{
    bool TryClaim(string key);
}
