/*
 * Opens an IOfflineStore backed by the database file at the given path.
 */
namespace GarreLor.Offline.Abstractions;

public interface IOfflineStoreFactory
{
    IOfflineStore Open(string databasePath);
}
