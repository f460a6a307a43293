/*
 * Reports the device form factor and the platform, each as a string.
 */
namespace GarreLor.App.Shared.Services;

public interface IFormFactor
{
    string GetFormFactor();
    string GetPlatform();
}
