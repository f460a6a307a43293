using System;

namespace GarreLor.Domain.Stories
{
    /// <summary>
    /// Whether a chapter is readable by an anonymous visitor. A serialized chapter that has not
    /// been released simply does not exist for them. A serialized story's chapter 1 must be
    /// released like every other chapter; otherwise a visitor could read months of backlog in
    /// one sitting.
    /// </summary>
    public static class ChapterVisibility
    {
        /// <summary>
        /// A chapter of a non-serialized story is always released, whatever its publish date. A
        /// serialized chapter counts as released once its publish date is set and has been
        /// reached.
        /// </summary>
        public static bool IsReleased(bool storyIsSerialized, DateTime? chapterPublishedAt)
            => !storyIsSerialized || (chapterPublishedAt is not null && chapterPublishedAt.Value <= DateTime.UtcNow);
    }
}
