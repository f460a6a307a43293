namespace GarreLor.Shared.DTOs;

/// <summary>
/// Request body for the public-start Imported &#x2192; Published transition endpoint
/// (<c>POST /api/stories/{id}/publish-from-imported</c>).
/// Carries the SEO-friendly slug the author wants in the post-publish URL plus the
/// two flags that affect tier eligibility at publish time:
/// <list type="bullet">
///   <item><description><see cref="Slug"/>: required, max 200 chars, lowercase URL-safe
///   pattern enforced by the server. Becomes <c>Story.StorySeoSlug</c>; combined with
///   <c>Id</c> as the segment-2 value of the new <c>/stories/{id}/{slug}</c> route.</description></item>
///   <item><description><see cref="Audio"/>: optional leading installment audio block.
///   When supplied with
///   <c>SubmissionAccepted = true</c>, the receiving end-point strips <c>&lt;audio&gt;</c>
///   side-streams from the leading <c>Installment.ContentHtml</c> and writes the
///   <c>Story.LeadingInstallment*Url</c> fields in the same transaction. When
///   <c>SubmissionAccepted = false</c>, the block is saved but stripping is deferred
///   until the moderator's accept action.</description></item>
///   <item><description><see cref="PseudonymId"/>: optional author-display pseudonym.
///   When set, <c>Story.PseudonymId</c> is populated synchronously in the same
///   transaction as the status flip and slug write. When null
///   (UI control disabled), the link is left null until a subsequent backfill.</description></item>
/// </list>
/// Multi-Part and Multi-Installment Stories do not populate <c>LeadingInstallment*Url</c>
/// — the leading-installment block is stored in <c>Installment[0].ContentHtml</c>
/// verbatim.
/// </summary>
public record PublishRequestDto(
    string?                  Slug                     = null,
    EnableAudioRequestDto?   Audio                    = null,
    int?                     PseudonymId              = null,
    bool?                    IsSerialized             = null,
    DateTime?                NextInstallmentExpectedAt = null);
