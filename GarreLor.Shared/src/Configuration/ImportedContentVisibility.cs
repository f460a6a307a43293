/*
 * Includes imported stories if RohtextStoriesVisible is on, or if RohtextStoriesSignedInOnly is on
 * and the viewer is signed in.
 */
namespace GarreLor.Shared.Configuration;

public static class ImportedContentVisibility
{
    public static bool ResolveIncludeImported(this IFeatureFlags flags, bool viewerIsSignedIn) =>
        flags.RohtextStoriesVisible
        || (flags.RohtextStoriesSignedInOnly && viewerIsSignedIn);
}
