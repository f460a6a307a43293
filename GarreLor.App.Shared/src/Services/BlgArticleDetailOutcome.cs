/*
 * Results of loading one BLG article's detail; Loaded is zero.
 */
namespace GarreLor.App.Shared.Services;

public enum BlgArticleDetailOutcome
{
    Loaded,
    NotStaged,
    LoadFailed,
}
