/*
 * Reports the device idiom and a "platform - OS version" string, both read from MAUI DeviceInfo on
 * each call.
 */
using Microsoft.Maui.Devices;
using GarreLor.App.Shared.Services;

namespace GarreLor.App.Services;

public class FormFactor : IFormFactor
{
    public string GetFormFactor() => DeviceInfo.Idiom.ToString();

    public string GetPlatform() => DeviceInfo.Platform.ToString() + " - " + DeviceInfo.VersionString;
}
