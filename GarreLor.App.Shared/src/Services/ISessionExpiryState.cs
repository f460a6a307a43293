/*
 * Marks, checks and clears session expiry for each sub string, and raises an Expired event
 * carrying the sub.
 */
namespace GarreLor.App.Shared.Services;

public interface ISessionExpiryState
{
    void MarkExpired(string sub);
    bool IsExpired(string sub);
    void Clear(string sub);
    event Action<string>? Expired;
}
