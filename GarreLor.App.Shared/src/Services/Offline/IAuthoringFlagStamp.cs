/*
 * Holds a nullable last-known authoring flag and a setter for it.
 */
namespace GarreLor.App.Shared.Services.Offline;

public interface IAuthoringFlagStamp
{
    bool? LastKnownEnabled { get; }
    void Set(bool enabled);
}
