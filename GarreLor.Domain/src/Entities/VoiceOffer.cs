/*
 * A voice job offered by an author to a speaker for one story. Story and author are referenced
 * only by id, while the speaker also has a navigation property. It carries a brief of the job, a
 * quote amount and currency, a commission value, a nullable timestamp for each step, contact
 * details and a message list.
 */
using System.Collections.Generic;

namespace GarreLor.Domain.Entities;

public class VoiceOffer : BaseEntity
{
    public int StoryId { get; set; }
    public int AuthorId { get; set; }
    public int SpeakerId { get; set; }
    public Speaker Speaker { get; set; }

    public VoiceOfferStatus Status { get; set; }

    public string BriefStoryTitle { get; set; } = "";
    public int BriefChapterCount { get; set; }
    public int BriefWordCount { get; set; }
    public string BriefTone { get; set; }
    public string BriefLanguage { get; set; } = "";
    public System.DateTime? TargetDeadlineUtc { get; set; }
    /// <summary>
    /// The quote is null until one is given; like the other amounts it is an integer named in
    /// cents.
    /// </summary>
    public long? QuoteAmountCents { get; set; }
    public string Currency { get; set; } = "EUR";
    /// <summary>
    /// Defaults to 800 and is kept as a whole number; Currency defaults to "EUR".
    /// </summary>
    public int CommissionBps { get; set; } = 800;
    public System.DateTime? QuotedAtUtc { get; set; }
    public System.DateTime? AcceptedAtUtc { get; set; }
    public System.DateTime? DeliveredAtUtc { get; set; }
    public System.DateTime? ApprovedAtUtc { get; set; }
    /// <summary>
    /// Each stage timestamp, from quoted through to the auto-release due time, is nullable and
    /// stays null until that stage is set.
    /// </summary>
    public System.DateTime? AutoReleaseDueUtc { get; set; }
    public bool IsSeeded { get; set; }
    public bool IsE2eTest { get; set; }
    public string AuthorContactName { get; set; } = "";
    public string AuthorContactEmail { get; set; } = "";
    public ICollection<VoiceOfferMessage> Messages { get; set; } = new List<VoiceOfferMessage>();
}
