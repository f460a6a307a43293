/*
 * Host platforms the app tells apart; Other is the zero default.
 */
namespace GarreLor.App.Shared.Services;

public enum AppHostPlatform
{
    Other,
    Windows,
    Mac,
    Ios,
    Android,
}
