/*
 * Immutable pair of text values: a note and a retention notice.
 */
namespace GarreLor.Shared.DTOs
{
    public sealed record PersonalDataServerLogBlockDto(
        string Note,
        string RetentionNotice);
}
