/*
 * A record holding a tag's numeric id, name and slug, compared by value.
 */
namespace GarreLor.Shared.DTOs;

public record TagDto(int Id, string Name, string Slug);
