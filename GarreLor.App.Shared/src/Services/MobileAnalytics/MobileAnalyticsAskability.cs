/*
 * MayAsk, or one of four reasons named by the other values.
 */
namespace GarreLor.App.Shared.Services.MobileAnalytics;

public enum MobileAnalyticsAskability
{
    MayAsk,
    NotOnThisPlatform,
    NotSignedIn,
    AgeUnknown,
    UnderArt8Threshold,
}
