/*
 * Reads, writes and deletes one JSON string of resume state, all synchronously.
 */
namespace GarreLor.App.Shared.Services;

public interface IResumeStateStorage
{
    string? Read();
    void Write(string json);
    void Delete();
}
