namespace GarreLor.App.Shared.Services;

public enum DeleteAdminCollectionOutcome
{
    Deleted,
    NotFound,
    Failed,
}
