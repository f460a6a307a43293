namespace GarreLor.App.Shared.Services;

/// <summary>
/// How a comment delete ended: the server removed the row (204), kept it as a "deleted"
/// placeholder because it has replies (other 2xx), or refused / failed.
/// </summary>
public enum CommentDeleteResult
{
    Failed,
    SoftDeleted,
    HardDeleted,
}
