/*
 * How a wait ended: answered, deferred or timed out.
 */
namespace GarreLor.App.Shared.Services.Iap;

public enum IapWaitOutcome
{
    Answered,
    Deferred,
    TimedOut,
}
