/*
 * Creates a SQLite-backed offline store for the given database path and initializes it before
 * returning it.
 */
using GarreLor.Offline.Abstractions;

namespace GarreLor.Offline;

/// <summary>Default <see cref="IOfflineStoreFactory"/> backed by SQLite.</summary>
public sealed class SqliteOfflineStoreFactory : IOfflineStoreFactory
{
    public IOfflineStore Open(string databasePath)
    {
        SqliteOfflineStore store = new(databasePath);
        // Runs before the return, so callers of Open get an initialized store; if it throws, no
        // store is returned.
        store.Initialize();
        return store;
    }
}
