/*
 * Planned kind of draft sync: create, push, rebaseline or conflict.
 */
namespace GarreLor.App.Shared.Services.Offline;

public enum DraftSyncKind
{
    CreateOnServer,
    PushUpdate,
    Rebaseline,
    Conflict,
}
