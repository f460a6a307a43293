/*
 * Queries a StoreAgeBracket asynchronously; the token cancels the query.
 */
namespace GarreLor.App.Shared.Services.AgeSignals;

public interface IStoreAgeSignalProvider
{
    Task<StoreAgeBracket> QueryAsync(CancellationToken ct);
}
