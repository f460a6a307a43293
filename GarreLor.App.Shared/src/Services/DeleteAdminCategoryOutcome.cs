namespace GarreLor.App.Shared.Services;

public enum DeleteAdminCategoryOutcome
{
    Deleted,
    NotFound,
    BlockedHasStories,
    BlockedHasSubCategories,
    Failed,
}
