/*
 * Holds a nullable last starter-set refresh time and a setter for it.
 */
namespace GarreLor.App.Shared.Services.Offline;

public interface IStarterSetStamp
{
    DateTimeOffset? LastRefreshUtc { get; }
    void SetLastRefreshUtc(DateTimeOffset value);
}
