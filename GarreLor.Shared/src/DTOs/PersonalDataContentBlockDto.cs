/*
 * Groups stories, two kinds of comments and two kinds of ratings into one immutable record of
 * read-only lists.
 */
namespace GarreLor.Shared.DTOs;

public sealed record PersonalDataContentBlockDto(IReadOnlyList<PersonalDataStoryDto> Stories,
    IReadOnlyList<PersonalDataCommentDto> StoryComments,
    IReadOnlyList<PersonalDataPageCommentDto> ParagraphComments,
    IReadOnlyList<PersonalDataChapterRatingDto> ChapterRatings,
    IReadOnlyList<PersonalDataStoryRatingDto> StoryRatings);
