/*
 * Maps a sub to its offline root folder and its database path.
 */
namespace GarreLor.App.Shared.Services.Offline;

public interface IOfflineStorePaths
{
    string RootFor(string auth0Sub);
    string DatabasePathFor(string auth0Sub);
}
