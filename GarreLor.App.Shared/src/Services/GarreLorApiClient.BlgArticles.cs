/*
 * Wraps the admin HTTP endpoints under api/admin/blg-articles. It covers loading one staged
 * article, recording a review decision, overriding a guardrail finding, and publishing,
 * reattaching a translation or republishing an article, plus reading and writing the auto-publish,
 * override and social auto-post flags and a social draft intro. Each method catches any exception,
 * cancellation included, and returns a value instead: a result or outcome, false, or null, after
 * logging. The decide, publish, reattach and republish calls read the error body on failure and
 * pick an outcome by matching the HTTP status together with the parsed error code. Pairs that are
 * not listed become Unknown.
 */
using System.Globalization;
using System.Net;
using System.Net.Http.Json;
using Microsoft.Extensions.Logging;
using GarreLor.Shared.DTOs.BabyLoveGrowth;

namespace GarreLor.App.Shared.Services;

public partial class GarreLorApiClient : IGarreLorApiClient
{
    /// <summary>
    /// Returns one of three shapes. NotStaged comes from a 404 alone. LoadFailed covers any other
    /// non-success status, a thrown exception and a JSON null body. Loaded carries the DTO. For
    /// example, a 500 gives LoadFailed, not NotStaged.
    /// </summary>
    public async Task<BlgArticleDetailResult> GetBlgArticleAsync(long externalId, CancellationToken ct = default)
    {
        try
        {
            // Formatting with InvariantCulture keeps the id as plain digits in the path whatever
            // the current culture, so 42 becomes "api/admin/blg-articles/42".
            var response = await httpClient.GetAsync(
                "api/admin/blg-articles/" + externalId.ToString(CultureInfo.InvariantCulture), ct);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning(
                    "GetBlgArticleAsync failed externalId={ExternalId} status={Status}",
                    externalId, (int)response.StatusCode);
                return response.StatusCode == HttpStatusCode.NotFound
                    ? BlgArticleDetailResult.NotStaged
                    : BlgArticleDetailResult.LoadFailed;
            }

            // ReadFromJsonAsync returns null for a literal JSON null body, and that case is folded
            // into LoadFailed. Malformed JSON throws instead and is handled by the catch below.
            var detail = await response.Content.ReadFromJsonAsync<BlgArticleDetailDto>(ct);
            return detail is null ? BlgArticleDetailResult.LoadFailed : BlgArticleDetailResult.Loaded(detail);
        }
        catch (Exception ex)
        {
            // This path also catches OperationCanceledException from ct, so a cancelled load is
            // reported as LoadFailed, the same as a network error.
            logger.LogWarning(ex, "GetBlgArticleAsync threw externalId={ExternalId}", externalId);
            return BlgArticleDetailResult.LoadFailed;
        }
    }

    /// <summary>
    /// Sends the approve or reject choice together with the content hash the reviewer saw, so the
    /// server can refuse a decision made on outdated content. Any 2xx maps to Success. Other
    /// statuses map to an outcome through the status and error-code table below.
    /// </summary>
    public async Task<BlgArticleDecisionOutcome> DecideBlgArticleAsync(
        long externalId, bool approved, string reviewedContentHash, CancellationToken ct = default)
    {
        try
        {
            var response = await httpClient.PostAsJsonAsync(
                "api/admin/blg-articles/" + externalId.ToString(CultureInfo.InvariantCulture) + "/decision",
                new BlgReviewDecisionDto { Approved = approved, ReviewedContentHash = reviewedContentHash },
                ct);
            if (response.IsSuccessStatusCode)
            {
                return BlgArticleDecisionOutcome.Success;
            }

            var status = (int)response.StatusCode;
            // The body is read only on failure. The code parsed from it feeds both the log entry
            // and the outcome switch.
            var errorCode = TryParseErrorCode(await response.Content.ReadAsStringAsync(ct));
            // Only a 409 with already_published is logged at Debug level. Every other failed
            // decision is logged at Warning with the same fields.
            if (status == 409 && errorCode == "already_published")
            {
                logger.LogDebug(
                    "DecideBlgArticleAsync failed externalId={ExternalId} approved={Approved} status={Status} error={Error}",
                    externalId, approved, status, errorCode);
            }
            else
            {
                logger.LogWarning(
                    "DecideBlgArticleAsync failed externalId={ExternalId} approved={Approved} status={Status} error={Error}",
                    externalId, approved, status, errorCode);
            }

            // Both parts of the tuple must match, except for 404, which maps to NotFound whatever
            // the code. For example, (409, "reviewed_content_stale") gives ReviewedContentStale,
            // while a 400 with an unlisted code, or a 500 with any code, gives Unknown.
            return (status, errorCode) switch
            {
                (400, "reviewed_content_hash_required") => BlgArticleDecisionOutcome.ReviewedContentHashRequired,
                (400, "blocking_finding_unresolved") => BlgArticleDecisionOutcome.BlockingFindingUnresolved,
                (404, _) => BlgArticleDecisionOutcome.NotFound,
                (409, "already_published") => BlgArticleDecisionOutcome.AlreadyPublished,
                (409, "publish_in_progress") => BlgArticleDecisionOutcome.PublishInProgress,
                (409, "reviewed_content_stale") => BlgArticleDecisionOutcome.ReviewedContentStale,
                _ => BlgArticleDecisionOutcome.Unknown,
            };
        }
        catch (Exception ex)
        {
            // An exception yields Unknown, the same value as an unrecognised error response.
            // Callers therefore cannot tell a transport failure from an unmapped server error.
            logger.LogWarning(ex, "DecideBlgArticleAsync threw externalId={ExternalId} — returning Unknown", externalId);
            return BlgArticleDecisionOutcome.Unknown;
        }
    }

    /// <summary>
    /// Posts an override for the finding identified by code, with the given reason. Only acceptance
    /// or rejection comes back as a bool. The status is logged but not returned, so a 404 and a 400
    /// look the same to the caller.
    /// </summary>
    public async Task<bool> OverrideBlgFindingAsync(long externalId, string code, string reason, CancellationToken ct = default)
    {
        try
        {
            var response = await httpClient.PostAsJsonAsync(
                "api/admin/blg-articles/" + externalId.ToString(CultureInfo.InvariantCulture) + "/overrides",
                new BlgGuardrailOverrideRequestDto { Code = code, Reason = reason },
                ct);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning(
                    "OverrideBlgFindingAsync failed externalId={ExternalId} code={Code} status={Status}",
                    externalId, code, (int)response.StatusCode);
                return false;
            }

            return true;
        }
        catch (Exception ex)
        {
            logger.LogWarning(
                ex, "OverrideBlgFindingAsync threw externalId={ExternalId} code={Code} — returning false",
                externalId, code);
            return false;
        }
    }

    public async Task<BlgArticlePublishResult> PublishBlgArticleAsync(long externalId, CancellationToken ct = default)
    {
        try
        {
            // Uses the named client from httpClientFactory when a factory is set and falls back to
            // httpClient when it is null. The reattach and republish methods repeat this choice;
            // all the other methods use httpClient directly.
            var client = httpClientFactory?.CreateClient(PersonalDataExportClientName) ?? httpClient;
            // The POST has null content, so the article id in the path is the only input the
            // server receives.
            var response = await client.PostAsync(
                "api/admin/blg-articles/" + externalId.ToString(CultureInfo.InvariantCulture) + "/publish",
                null, ct);
            if (response.IsSuccessStatusCode)
            {
                // If the success body is JSON null, the result is still Published but carries a
                // null payload.
                var result = await response.Content.ReadFromJsonAsync<BlgPublishResultDto>(ct);
                return new BlgArticlePublishResult(BlgArticlePublishOutcome.Published, result, null);
            }

            var status = (int)response.StatusCode;
            // The error body is read once as a string and handed to both parsers, so the code and
            // the reason come from the same text.
            var body = await response.Content.ReadAsStringAsync(ct);
            var errorCode = TryParseErrorCode(body);
            // The parsed reason is kept only on the failure path. A success result carries a null
            // reason, and an exception result carries null for both the payload and the reason.
            var reason = TryParseErrorReason(body);
            logger.LogWarning(
                "PublishBlgArticleAsync failed externalId={ExternalId} status={Status} error={Error} reason={Reason}",
                externalId, status, errorCode, reason);

            // A 404 means NotFound with any code, and the three 502 codes are kept apart. Unlisted
            // pairs fall to Unknown. For example, (502, "translation_attach_failed") gives Unknown
            // here even though the reattach method maps it.
            var outcome = (status, errorCode) switch
            {
                (400, "not_approved") => BlgArticlePublishOutcome.NotApproved,
                (404, _) => BlgArticlePublishOutcome.NotFound,
                (409, "publish_in_progress") => BlgArticlePublishOutcome.PublishInProgress,
                (409, "content_changed_since_review") => BlgArticlePublishOutcome.ContentChangedSinceReview,
                (409, "already_published") => BlgArticlePublishOutcome.AlreadyPublished,
                (422, "translation_guardrail_blocked") => BlgArticlePublishOutcome.TranslationGuardrailBlocked,
                (502, "image_ingest_failed") => BlgArticlePublishOutcome.ImageIngestFailed,
                (502, "publish_failed") => BlgArticlePublishOutcome.PublishFailed,
                (502, "translation_failed") => BlgArticlePublishOutcome.TranslationFailed,
                (503, "publisher_not_configured") => BlgArticlePublishOutcome.PublisherNotConfigured,
                _ => BlgArticlePublishOutcome.Unknown,
            };
            // A failure result has no payload, only the mapped outcome and the server's reason
            // text.
            return new BlgArticlePublishResult(outcome, null, reason);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "PublishBlgArticleAsync threw externalId={ExternalId} — returning Unknown", externalId);
            return new BlgArticlePublishResult(BlgArticlePublishOutcome.Unknown, null, null);
        }
    }

    /// <summary>
    /// Follows the same three-way shape as publishing. Success gives Reattached with the
    /// deserialized DTO, an error gives a mapped outcome with the parsed reason, and an exception
    /// gives Unknown with nulls.
    /// </summary>
    public async Task<BlgArticleTranslationReattachResult> ReattachBlgTranslationAsync(long externalId, CancellationToken ct = default)
    {
        try
        {
            var client = httpClientFactory?.CreateClient(PersonalDataExportClientName) ?? httpClient;
            var response = await client.PostAsync(
                "api/admin/blg-articles/" + externalId.ToString(CultureInfo.InvariantCulture) + "/translation",
                null, ct);
            if (response.IsSuccessStatusCode)
            {
                var result = await response.Content.ReadFromJsonAsync<BlgTranslationReattachResultDto>(ct);
                return new BlgArticleTranslationReattachResult(BlgArticleTranslationReattachOutcome.Reattached, result, null);
            }

            var status = (int)response.StatusCode;
            var body = await response.Content.ReadAsStringAsync(ct);
            var errorCode = TryParseErrorCode(body);
            var reason = TryParseErrorReason(body);
            logger.LogWarning(
                "ReattachBlgTranslationAsync failed externalId={ExternalId} status={Status} error={Error} reason={Reason}",
                externalId, status, errorCode, reason);

            // This table differs from the publish one. It expects not_published rather than
            // not_approved, adds translation_already_attached and translation_attach_failed, and
            // has no already_published or image_ingest_failed entry, so (409, "already_published")
            // gives Unknown here.
            var outcome = (status, errorCode) switch
            {
                (400, "not_published") => BlgArticleTranslationReattachOutcome.NotPublished,
                (404, _) => BlgArticleTranslationReattachOutcome.NotFound,
                (409, "no_postnomic_post") => BlgArticleTranslationReattachOutcome.NoPostnomicPost,
                (409, "translation_already_attached") => BlgArticleTranslationReattachOutcome.TranslationAlreadyAttached,
                (409, "content_changed_since_review") => BlgArticleTranslationReattachOutcome.ContentChangedSinceReview,
                (422, "translation_guardrail_blocked") => BlgArticleTranslationReattachOutcome.TranslationGuardrailBlocked,
                (502, "translation_failed") => BlgArticleTranslationReattachOutcome.TranslationFailed,
                (502, "translation_attach_failed") => BlgArticleTranslationReattachOutcome.TranslationAttachFailed,
                (503, "publisher_not_configured") => BlgArticleTranslationReattachOutcome.PublisherNotConfigured,
                _ => BlgArticleTranslationReattachOutcome.Unknown,
            };
            return new BlgArticleTranslationReattachResult(outcome, null, reason);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "ReattachBlgTranslationAsync threw externalId={ExternalId} — returning Unknown", externalId);
            return new BlgArticleTranslationReattachResult(BlgArticleTranslationReattachOutcome.Unknown, null, null);
        }
    }

    /// <summary>
    /// Posts a republish request with an empty body and returns Republished with the DTO on
    /// success, a mapped outcome with the reason on an error response, or Unknown on an exception.
    /// </summary>
    public async Task<BlgArticleRepublishResult> RepublishBlgArticleAsync(long externalId, CancellationToken ct = default)
    {
        try
        {
            var client = httpClientFactory?.CreateClient(PersonalDataExportClientName) ?? httpClient;
            var response = await client.PostAsync(
                "api/admin/blg-articles/" + externalId.ToString(CultureInfo.InvariantCulture) + "/republish",
                null, ct);
            if (response.IsSuccessStatusCode)
            {
                var result = await response.Content.ReadFromJsonAsync<BlgRepublishResultDto>(ct);
                return new BlgArticleRepublishResult(BlgArticleRepublishOutcome.Republished, result, null);
            }

            var status = (int)response.StatusCode;
            var body = await response.Content.ReadAsStringAsync(ct);
            var errorCode = TryParseErrorCode(body);
            var reason = TryParseErrorReason(body);
            logger.LogWarning(
                "RepublishBlgArticleAsync failed externalId={ExternalId} status={Status} error={Error} reason={Reason}",
                externalId, status, errorCode, reason);

            // Here a 502 is recognised only with image_ingest_failed, translation_failed or
            // republish_failed. So (502, "publish_failed") gives Unknown, unlike in the publish
            // table.
            var outcome = (status, errorCode) switch
            {
                (400, "not_published") => BlgArticleRepublishOutcome.NotPublished,
                (404, _) => BlgArticleRepublishOutcome.NotFound,
                (409, "no_postnomic_post") => BlgArticleRepublishOutcome.NoPostnomicPost,
                (409, "content_changed_since_review") => BlgArticleRepublishOutcome.ContentChangedSinceReview,
                (422, "translation_guardrail_blocked") => BlgArticleRepublishOutcome.TranslationGuardrailBlocked,
                (502, "image_ingest_failed") => BlgArticleRepublishOutcome.ImageIngestFailed,
                (502, "translation_failed") => BlgArticleRepublishOutcome.TranslationFailed,
                (502, "republish_failed") => BlgArticleRepublishOutcome.RepublishFailed,
                (503, "publisher_not_configured") => BlgArticleRepublishOutcome.PublisherNotConfigured,
                _ => BlgArticleRepublishOutcome.Unknown,
            };
            return new BlgArticleRepublishResult(outcome, null, reason);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "RepublishBlgArticleAsync threw externalId={ExternalId} — returning Unknown", externalId);
            return new BlgArticleRepublishResult(BlgArticleRepublishOutcome.Unknown, null, null);
        }
    }

    /// <summary>
    /// Returns null both for a non-success status and for any exception. A null result therefore
    /// means the flag's state is unknown, not that it is disabled.
    /// </summary>
    public async Task<BlgAutoPublishFlagDto> GetBlgAutoPublishFlagAsync(CancellationToken ct = default)
    {
        try
        {
            var response = await httpClient.GetAsync("api/admin/blg-articles/auto-publish-flag", ct);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning("GetBlgAutoPublishFlagAsync failed status={Status}", (int)response.StatusCode);
                return null;
            }

            // A JSON null body also produces null, and invalid JSON throws and is caught below.
            return await response.Content.ReadFromJsonAsync<BlgAutoPublishFlagDto>(ct);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "GetBlgAutoPublishFlagAsync threw — returning null");
            return null;
        }
    }

    /// <summary>
    /// PUTs the desired value and returns the flag as deserialized from the server's response. A
    /// null return means the change was not confirmed, because of a failed status, an exception or
    /// a null body.
    /// </summary>
    public async Task<BlgAutoPublishFlagDto> SetBlgAutoPublishFlagAsync(bool enabled, CancellationToken ct = default)
    {
        try
        {
            var response = await httpClient.PutAsJsonAsync(
                "api/admin/blg-articles/auto-publish-flag",
                new BlgAutoPublishFlagDto { Enabled = enabled },
                ct);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning(
                    "SetBlgAutoPublishFlagAsync failed enabled={Enabled} status={Status}",
                    enabled, (int)response.StatusCode);
                return null;
            }

            return await response.Content.ReadFromJsonAsync<BlgAutoPublishFlagDto>(ct);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "SetBlgAutoPublishFlagAsync threw enabled={Enabled} — returning null", enabled);
            return null;
        }
    }

    /// <summary>
    /// Loads all override flags in one GET. Like the other flag readers, it returns null for any
    /// failure.
    /// </summary>
    public async Task<BlgOverrideFlagsDto> GetBlgOverrideFlagsAsync(CancellationToken ct = default)
    {
        try
        {
            var response = await httpClient.GetAsync("api/admin/blg-articles/override-flags", ct);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning("GetBlgOverrideFlagsAsync failed status={Status}", (int)response.StatusCode);
                return null;
            }

            return await response.Content.ReadFromJsonAsync<BlgOverrideFlagsDto>(ct);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "GetBlgOverrideFlagsAsync threw — returning null");
            return null;
        }
    }

    /// <summary>
    /// Uri.EscapeDataString keeps the code inside a single path segment, so "a/b" is sent as
    /// "a%2Fb" and a space as "%20". It throws on a null code, and the catch turns that into a null
    /// return.
    /// </summary>
    public async Task<BlgOverrideFlagDto> SetBlgOverrideFlagAsync(string code, bool enabled, CancellationToken ct = default)
    {
        try
        {
            var response = await httpClient.PutAsJsonAsync(
                "api/admin/blg-articles/override-flags/" + Uri.EscapeDataString(code),
                new BlgOverrideFlagUpdateDto { Enabled = enabled },
                ct);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning(
                    "SetBlgOverrideFlagAsync failed code={Code} enabled={Enabled} status={Status}",
                    code, enabled, (int)response.StatusCode);
                return null;
            }

            return await response.Content.ReadFromJsonAsync<BlgOverrideFlagDto>(ct);
        }
        catch (Exception ex)
        {
            logger.LogWarning(
                ex, "SetBlgOverrideFlagAsync threw code={Code} enabled={Enabled} — returning null",
                code, enabled);
            return null;
        }
    }

    /// <summary>
    /// Reads the social auto-post flag with the same contract as the auto-publish reader: the DTO
    /// on success, null for a failed status, a null body or an exception.
    /// </summary>
    public async Task<BlgSocialAutoPostFlagDto> GetSocialAutoPostFlagAsync(CancellationToken ct = default)
    {
        try
        {
            var response = await httpClient.GetAsync("api/admin/blg-articles/social-auto-post-flag", ct);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning("GetSocialAutoPostFlagAsync failed status={Status}", (int)response.StatusCode);
                return null;
            }

            return await response.Content.ReadFromJsonAsync<BlgSocialAutoPostFlagDto>(ct);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "GetSocialAutoPostFlagAsync threw — returning null");
            return null;
        }
    }

    /// <summary>
    /// PUTs the desired social auto-post state and returns the server's deserialized flag, or null
    /// when the update fails or throws.
    /// </summary>
    public async Task<BlgSocialAutoPostFlagDto> SetSocialAutoPostFlagAsync(bool enabled, CancellationToken ct = default)
    {
        try
        {
            var response = await httpClient.PutAsJsonAsync(
                "api/admin/blg-articles/social-auto-post-flag",
                new BlgSocialAutoPostFlagDto { Enabled = enabled },
                ct);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning(
                    "SetSocialAutoPostFlagAsync failed enabled={Enabled} status={Status}",
                    enabled, (int)response.StatusCode);
                return null;
            }

            return await response.Content.ReadFromJsonAsync<BlgSocialAutoPostFlagDto>(ct);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "SetSocialAutoPostFlagAsync threw enabled={Enabled} — returning null", enabled);
            return null;
        }
    }

    /// <summary>
    /// Takes an int draft id, unlike the long article ids elsewhere, and PUTs the new intro text
    /// for that social share draft. It returns only success or failure, with the status logged but
    /// not returned.
    /// </summary>
    public async Task<bool> UpdateBlgSocialShareDraftIntroAsync(int draftId, string introText, CancellationToken ct = default)
    {
        try
        {
            // The id is formatted with InvariantCulture for the same reason as the article paths:
            // the route segment stays plain digits, so 7 gives ".../social-drafts/7/intro".
            var response = await httpClient.PutAsJsonAsync(
                "api/admin/blg-articles/social-drafts/" + draftId.ToString(CultureInfo.InvariantCulture) + "/intro",
                new BlgSocialShareDraftIntroUpdateDto { IntroText = introText },
                ct);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning(
                    "UpdateBlgSocialShareDraftIntroAsync failed draftId={DraftId} status={Status}",
                    draftId, (int)response.StatusCode);
                return false;
            }

            return true;
        }
        catch (Exception ex)
        {
            // As in every method here, the catch absorbs cancellation and transport errors alike,
            // so false can mean a rejected update or a request that never completed.
            logger.LogWarning(
                ex, "UpdateBlgSocialShareDraftIntroAsync threw draftId={DraftId} — returning false",
                draftId);
            return false;
        }
    }
}
