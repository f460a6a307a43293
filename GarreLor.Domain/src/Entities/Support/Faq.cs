/*
 * A support FAQ entry that belongs to one FaqCategory. It holds English question and answer
 * markdown with optional German versions, a display order, a published flag that defaults to true,
 * a gating flag and hidden channel groups.
 */
namespace GarreLor.Domain.Entities.Support;

public class Faq : BaseEntity
{
    public int FaqCategoryId { get; set; }
    public FaqCategory FaqCategory { get; set; }
    public string Question { get; set; } = string.Empty;
    /// <summary>
    /// The German fields have no default and may stay null, while the English ones default to empty
    /// strings.
    /// </summary>
    public string QuestionDe { get; set; }
    public string AnswerMarkdown { get; set; } = string.Empty;
    public string AnswerMarkdownDe { get; set; }
    public int DisplayOrder { get; set; }
    public bool IsPublished { get; set; } = true;
    public bool IsE2eTest { get; set; }
    public string GatingFlag { get; set; }
    public HiddenChannelGroups HiddenChannelGroups { get; set; }
}
