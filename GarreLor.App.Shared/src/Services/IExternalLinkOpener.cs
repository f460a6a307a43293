/*
 * Declares one asynchronous call that opens a URL given as a string.
 */
namespace GarreLor.App.Shared.Services;

public interface IExternalLinkOpener
{
    Task OpenAsync(string url);
}
