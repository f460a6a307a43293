/*
 * Acknowledgement state enum with one declared value, Acknowledged.
 */
namespace GarreLor.App.Shared.Services.Iap;

public enum SamsungAcknowledgedState
{
    Acknowledged,
}
