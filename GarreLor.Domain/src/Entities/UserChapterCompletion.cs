/*
 * Records the first time a user completed a chapter for a given completion kind. It declares its
 * own Id instead of deriving from BaseEntity.
 */
using System;

namespace GarreLor.Domain.Entities;

public class UserChapterCompletion
{
    public int Id { get; set; }

    public string UserId { get; set; }
    public int ChapterId { get; set; }
    public Chapter Chapter { get; set; }

    public ChapterCompletionKind Kind { get; set; }

    public DateTime FirstCompletedAt { get; set; }
}
