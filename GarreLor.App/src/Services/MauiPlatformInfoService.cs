/*
 * Reports which platform the app runs on as a fixed "maui-..." string and gathers a one-shot
 * snapshot of device, display, app and runtime details. ResolveCurrentPlatform reads DeviceInfo on
 * every call, so CurrentPlatform and StoreUpdateKey keep no state of their own. StoreUpdateKey
 * matches the platform string except on Android, where it comes from MobileStoreUpdateKeys.
 */
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Services;

internal sealed class MauiPlatformInfoService : IPlatformInfoService
{
    public string CurrentPlatform => ResolveCurrentPlatform();

    /// <summary>
    /// On Android the key is the GooglePlay channel key; every other platform uses its platform
    /// string, so an iPad gives maui-ipados.
    /// </summary>
    public string StoreUpdateKey => ResolveCurrentPlatform() is "maui-android"
        ? MobileStoreUpdateKeys.ForAndroidChannel("GooglePlay")
        : ResolveCurrentPlatform();

    /// <summary>
    /// The user agent and the window size are always null here. The pixel sizes are truncated toward
    /// zero, so 1080.6 becomes 1080.
    /// </summary>
    public Task<PlatformDebugInfo> GetDebugInfoAsync()
    {
        // Read once so that width, height and density come from the same display info; Density is
        // truncated below too, so 2.75 becomes a PixelRatio of 2.
        var display = DeviceDisplay.MainDisplayInfo;

        // Every value is read synchronously, so the returned task is already complete.
        return Task.FromResult(new PlatformDebugInfo(
            UserAgent: null,
            Os: DeviceInfo.Platform.ToString(),
            OsVersion: DeviceInfo.VersionString,
            AppVersion: AppInfo.VersionString,
            AppBuild: AppInfo.BuildString,
            RuntimeVersion: Environment.Version.ToString(),
            Manufacturer: DeviceInfo.Manufacturer,
            Model: DeviceInfo.Model,
            DeviceType: DeviceInfo.DeviceType.ToString(),
            Idiom: DeviceInfo.Idiom.ToString(),
            ScreenWidth: (int)display.Width,
            ScreenHeight: (int)display.Height,
            WindowWidth: null,
            WindowHeight: null,
            PixelRatio: (int)display.Density,
            Locale: System.Globalization.CultureInfo.CurrentUICulture.Name));
    }

    private static string ResolveCurrentPlatform()
    {
        if (DeviceInfo.Platform == DevicePlatform.Android)
        {
            return "maui-android";
        }

        if (DeviceInfo.Platform == DevicePlatform.iOS)
        {
            // iOS is split by idiom: a tablet reports maui-ipados, and a phone or any other idiom
            // reports maui-ios.
            return DeviceInfo.Idiom == DeviceIdiom.Tablet
                ? "maui-ipados"
                : "maui-ios";
        }

        if (DeviceInfo.Platform == DevicePlatform.MacCatalyst)
        {
            return "maui-macos";
        }

        if (DeviceInfo.Platform == DevicePlatform.WinUI)
        {
            return "maui-windows";
        }

        // Any platform not matched above also reports maui-windows.
        return "maui-windows";
    }
}
