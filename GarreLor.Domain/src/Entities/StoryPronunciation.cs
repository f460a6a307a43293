/*
 * A per-story pronunciation entry in which a token maps to optional IPA text and optional
 * replacement text.
 */
namespace GarreLor.Domain.Entities;

public class StoryPronunciation : BaseEntity
{
    public int StoryId { get; set; }
    public Story Story { get; set; }

    public string Token { get; set; } = string.Empty;
    public string Ipa { get; set; }
    public string Replacement { get; set; }
}
