/*
 * Chapter change to sync: create, update or delete.
 */
namespace GarreLor.App.Shared.Services.Offline;

public enum ChapterSyncAction
{
    Create,
    Update,
    Delete,
}
