/*
 * Same shape as IExternalLinkOpener: one asynchronous open call for a URL string.
 */
namespace GarreLor.App.Shared.Services;

public interface IExternalUrlOpener
{
    Task OpenAsync(string url);
}
