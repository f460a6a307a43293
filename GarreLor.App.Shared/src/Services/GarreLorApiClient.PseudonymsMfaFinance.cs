/*
 * Wraps the admin audit and credit, developer cover-upgrade, pseudonym, MFA and admin finance HTTP
 * endpoints, and turns each response or exception into a value the caller can branch on instead of
 * an exception. Most methods share one shape: send through httpClient, check the status,
 * deserialize JSON, and in the catch blocks log a warning when IsTransientNetworkException matches
 * or an error otherwise. They then return null, false, an empty collection or a failure result.
 * Pseudonym create and update send every non-success response through
 * ClassifyPseudonymRefusalAsync, and the avatar upload alone goes through UploadClient with a
 * multipart body.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Logging;
using GarreLor.Shared.DTOs;
using GarreLor.Shared.DTOs.Admin;
using GarreLor.Shared.DTOs.Audit;
using GarreLor.Shared.DTOs.Finance;

namespace GarreLor.App.Shared.Services;

public partial class GarreLorApiClient : IGarreLorApiClient
{
    /// <summary>
    /// Success carries the balance from the response body, and failure carries the HTTP status plus
    /// the server's error string. Status 0 means no response was obtained at all. Example: a 400
    /// with an error body gives (false, 400, 0, that error), and a thrown exception gives (false,
    /// 0, 0, null).
    /// </summary>
    public async Task<AdminCreditGrantClientResult> GrantCreditsAsync(
        AdminCreditGrantRequest req,
        CancellationToken ct = default)
    {
        try
        {
            var response = await httpClient.PostAsJsonAsync("api/admin/audit/credit-grant", req, ct);
            if (response.IsSuccessStatusCode)
            {
                var dto = await response.Content.ReadFromJsonAsync<AdminCreditGrantResultDto>(cancellationToken: ct);
                // A null body still reports success with balance 0, so callers must read the
                // success flag rather than the balance to tell the outcomes apart.
                return new AdminCreditGrantClientResult(true, (int)response.StatusCode, dto?.Balance ?? 0, null);
            }

            // The error body is parsed inside its own try, so an empty or non-JSON body cannot
            // reach the outer catch. That catch would replace the real status code with 0.
            AdminGrantErrorBody? errBody = null;
            try
            {
                errBody = await response.Content.ReadFromJsonAsync<AdminGrantErrorBody>(ct);
            }
            catch (Exception parseEx)
            {
                // Body was empty or not JSON — preserve the raw status code
                // so the operator still gets a clear toast.
                logger.LogDebug(parseEx,
                    "GrantCreditsAsync could not parse error body for status {StatusCode}.",
                    (int)response.StatusCode);
            }

            return new AdminCreditGrantClientResult(false, (int)response.StatusCode, 0, errBody?.Error);
        }
        catch (Exception ex)
        {
            // Every exception ends here, cancellation included, with no transient-versus-fatal
            // split as in the other methods.
            logger.LogWarning(ex, "GrantCreditsAsync threw — returning failure");
            return new AdminCreditGrantClientResult(false, 0, 0, null);
        }
    }

    /// <summary>
    /// The query string holds only the filters that are set, and take is always sent. Example:
    /// Category "a b" with Take 50 gives "api/admin/audit-log?category=a%20b&amp;take=50".
    /// </summary>
    public async Task<AuditLogPageDto?> GetAuditLogAsync(
        AuditLogQueryDto q,
        CancellationToken ct = default)
    {
        try
        {
            // Capacity 12 covers the eleven optional filters plus take, so the list never grows.
            var qs = new List<string>(12);
            // Null, empty and whitespace-only strings all count as absent, so such a filter is
            // left out of the query instead of being sent empty.
            if (!string.IsNullOrWhiteSpace(q.Category))     qs.Add($"category={Uri.EscapeDataString(q.Category)}");
            if (!string.IsNullOrWhiteSpace(q.EventType))    qs.Add($"eventType={Uri.EscapeDataString(q.EventType)}");
            if (!string.IsNullOrWhiteSpace(q.Actor))        qs.Add($"actor={Uri.EscapeDataString(q.Actor)}");
            if (!string.IsNullOrWhiteSpace(q.SubjectType))  qs.Add($"subjectType={Uri.EscapeDataString(q.SubjectType)}");
            if (!string.IsNullOrWhiteSpace(q.SubjectId))    qs.Add($"subjectId={Uri.EscapeDataString(q.SubjectId)}");
            // The value is appended without escaping, unlike the string filters.
            if (q.TargetAuthorId is not null) qs.Add($"targetAuthorId={q.TargetAuthorId.Value}");
            // The round-trip "o" format contains ':' and may contain '+', which EscapeDataString
            // encodes so the server does not read '+' as a space.
            if (q.FromUtc is not null) qs.Add($"fromUtc={Uri.EscapeDataString(q.FromUtc.Value.ToString("o"))}");
            if (q.ToUtc is not null)   qs.Add($"toUtc={Uri.EscapeDataString(q.ToUtc.Value.ToString("o"))}");
            if (!string.IsNullOrWhiteSpace(q.Role))         qs.Add($"role={Uri.EscapeDataString(q.Role)}");
            if (!string.IsNullOrWhiteSpace(q.E2e))          qs.Add($"e2e={Uri.EscapeDataString(q.E2e)}");
            if (q.BeforeId is not null) qs.Add($"beforeId={q.BeforeId.Value}");
            qs.Add($"take={q.Take}");
            var path = "api/admin/audit-log?" + string.Join('&', qs);

            // GetFromJsonAsync throws on a non-success status, so HTTP errors as well as network
            // faults land in the catch blocks below and yield null.
            return await httpClient.GetFromJsonAsync<AuditLogPageDto>(path, ct);
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex, "Transient failure fetching platform audit log.");
            return null;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to fetch platform audit log.");
            return null;
        }
    }

    /// <summary>
    /// Never returns null: a null body, a transient failure and any other failure all give two
    /// empty arrays, so callers can bind the result without null checks.
    /// </summary>
    public async Task<AuditLogFilterOptionsDto> GetAuditLogFilterOptionsAsync(
        CancellationToken ct = default)
    {
        try
        {
            return await httpClient.GetFromJsonAsync<AuditLogFilterOptionsDto>(
                "api/admin/audit-log/filter-options", ct)
                ?? new AuditLogFilterOptionsDto(Array.Empty<string>(), Array.Empty<string>());
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex, "Transient failure fetching audit log filter options.");
            return new AuditLogFilterOptionsDto(Array.Empty<string>(), Array.Empty<string>());
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to fetch audit log filter options.");
            return new AuditLogFilterOptionsDto(Array.Empty<string>(), Array.Empty<string>());
        }
    }

    /// <summary>
    /// skip and take are passed through unchecked, so range rules for paging are left to the
    /// server.
    /// </summary>
    public async Task<CoverUpgradeLogPageDto?> GetCoverUpgradeLogAsync(
        int skip = 0,
        int take = 50,
        CancellationToken ct = default)
    {
        try
        {
            var path = $"api/developer/cover-upgrades?skip={skip}&take={take}";
            return await httpClient.GetFromJsonAsync<CoverUpgradeLogPageDto>(path, ct);
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex, "Transient failure fetching catalogue cover upgrade log.");
            return null;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to fetch catalogue cover upgrade log.");
            return null;
        }
    }

    /// <summary>
    /// Sends an empty POST and returns the queued-run body. Any status other than 202 or 409,
    /// including a plain 200, is logged as an error and returns null.
    /// </summary>
    public async Task<CoverUpgradeRunQueuedDto?> QueueCoverUpgradeRunAsync(
        CancellationToken ct = default)
    {
        try
        {
            var response = await httpClient.PostAsync("api/developer/cover-upgrades/run", content: null, ct);
            // 409 Conflict is read the same way as 202 Accepted, so the caller gets a body in both
            // cases and can tell them apart only by its contents.
            if (response.StatusCode is HttpStatusCode.Accepted or HttpStatusCode.Conflict)
                return await response.Content.ReadFromJsonAsync<CoverUpgradeRunQueuedDto>(ct);

            logger.LogError(
                "Queueing a catalogue cover upgrade run failed with status {Status}.",
                (int)response.StatusCode);
            return null;
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex, "Transient failure queueing a catalogue cover upgrade run.");
            return null;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to queue a catalogue cover upgrade run.");
            return null;
        }
    }

    /// <summary>
    /// Same status contract as QueueCoverUpgradeRunAsync, but it targets one story; storyId is
    /// logged with every failure to tie it to that story.
    /// </summary>
    public async Task<CoverUpgradeRunQueuedDto?> QueueCoverUpgradeRegenerationAsync(
        int storyId,
        CancellationToken ct = default)
    {
        try
        {
            var response = await httpClient.PostAsync(
                $"api/developer/cover-upgrades/{storyId}/regenerate", content: null, ct);

            if (response.StatusCode is HttpStatusCode.Accepted or HttpStatusCode.Conflict)
                return await response.Content.ReadFromJsonAsync<CoverUpgradeRunQueuedDto>(ct);

            logger.LogError(
                "Queueing a cover regeneration for story {StoryId} failed with status {Status}.",
                storyId, (int)response.StatusCode);
            return null;
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex, "Transient failure queueing a cover regeneration for story {StoryId}.", storyId);
            return null;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to queue a cover regeneration for story {StoryId}.", storyId);
            return null;
        }
    }

    /// <summary>
    /// A JSON null body and every failure all give an empty array, so an empty result cannot tell
    /// "has no pseudonyms" apart from "request failed".
    /// </summary>
    public async Task<IReadOnlyList<PseudonymDto>> GetMyPseudonymsAsync(CancellationToken ct = default)
    {
        try
        {
            var pseudonyms = await httpClient.GetFromJsonAsync<IReadOnlyList<PseudonymDto>>("api/pseudonyms/mine", ct);
            return pseudonyms ?? Array.Empty<PseudonymDto>();
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex, "Transient failure fetching pseudonyms.");
            return Array.Empty<PseudonymDto>();
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to fetch pseudonyms.");
            return Array.Empty<PseudonymDto>();
        }
    }

    /// <summary>
    /// On success the created pseudonym comes from the body and may be null if the body is JSON
    /// null. Transient exceptions become TransportFailure and others become Unexpected, so callers
    /// can offer a retry only for the former.
    /// </summary>
    public async Task<PseudonymSaveResult> CreatePseudonymAsync(CreatePseudonymDto dto, CancellationToken ct = default)
    {
        try
        {
            var response = await httpClient.PostAsJsonAsync("api/pseudonyms", dto, ct);
            if (response.IsSuccessStatusCode)
            {
                var created = await response.Content.ReadFromJsonAsync<PseudonymDto>(ct);
                return PseudonymSaveResult.Success(created, (int)response.StatusCode);
            }

            return await ClassifyPseudonymRefusalAsync("CreatePseudonymAsync", response, ct);
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex, "Transient failure creating a pseudonym.");
            return PseudonymSaveResult.TransportFailure();
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to create pseudonym.");
            return PseudonymSaveResult.Unexpected();
        }
    }

    public async Task<PseudonymSaveResult> UpdatePseudonymAsync(int id, UpdatePseudonymDto dto, CancellationToken ct = default)
    {
        try
        {
            // The success body is not read, and Success gets null instead of an updated DTO, so
            // callers that need fresh data must fetch it again.
            var response = await httpClient.PutAsJsonAsync($"api/pseudonyms/{id}", dto, ct);
            if (response.IsSuccessStatusCode)
                return PseudonymSaveResult.Success(null, (int)response.StatusCode);

            return await ClassifyPseudonymRefusalAsync("UpdatePseudonymAsync", response, ct);
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex, "Transient failure updating pseudonym {Id}.", id);
            return PseudonymSaveResult.TransportFailure();
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to update pseudonym {Id}.", id);
            return PseudonymSaveResult.Unexpected();
        }
    }

    /// <summary>
    /// Split a non-success create/update response into a validation refusal
    /// (expected — carries the server's rule key) versus an operational
    /// warning. The logged body is capped at 256 characters.
    /// </summary>
    private async Task<PseudonymSaveResult> ClassifyPseudonymRefusalAsync(
        string method, HttpResponseMessage response, CancellationToken ct)
    {
        // The status is taken before the body is read, so the classification still works when
        // reading fails.
        var status = (int)response.StatusCode;
        string? body = null;
        try
        {
            // TryParseErrorCode sees only the truncated text, so the server's rule key must fall
            // within the first 256 characters to be found.
            var raw = await response.Content.ReadAsStringAsync(ct);
            body = raw.Length > 256 ? raw[..256] : raw;
        }
        catch
        {
            /* body unreadable — status still carries the classification */
        }

        // With an unreadable body, code stays null and Refused classifies from the status alone.
        var code = body is null ? null : TryParseErrorCode(body);
        var result = PseudonymSaveResult.Refused(status, code);

        // Whether a refusal is expected is decided inside PseudonymSaveResult. Expected refusals
        // are logged at Information so ordinary validation rejections do not surface as warnings.
        if (result.IsExpectedRefusal)
        {
            logger.LogInformation("{Method} rejected: {Error} (HTTP {StatusCode}).", method, code, status);
            return result;
        }

        // Unauthorized gets its own warning text with the body excerpt. Every other unexpected
        // status falls through to the generic warning.
        if (result.Failure == PseudonymSaveFailure.Unauthorized)
        {
            logger.LogWarning(
                "{Method} auth-rejected status={Status} body={Body}. " +
                "Most likely upstream cause: Auth0:Audience missing in IConfiguration → " +
                "no access_token in cookie → no Authorization header on this call " +
                "(see Sentry GARRELOR-WEB-K family).", method, status, body);
        }
        else
        {
            logger.LogWarning(
                "{Method} non-success status={Status} error={Error} body={Body}",
                method, status, code, body);
        }
        // Every path returns the same Refused result; the branches above differ only in how they
        // log.
        return result;
    }

    /// <summary>
    /// Only the success flag is returned. Any exception, cancellation included, is logged as an
    /// error and becomes false, with no transient split.
    /// </summary>
    public async Task<bool> DeletePseudonymAsync(int id, CancellationToken ct = default)
    {
        try
        {
            var response = await httpClient.DeleteAsync($"api/pseudonyms/{id}", ct);
            return response.IsSuccessStatusCode;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to request deletion for pseudonym {Id}.", id);
            return false;
        }
    }

    /// <summary>
    /// The POST has no body; the pseudonym id in the path is the only input.
    /// </summary>
    public async Task<bool> RestorePseudonymAsync(int id, CancellationToken ct = default)
    {
        try
        {
            var response = await httpClient.PostAsync($"api/pseudonyms/{id}/restore", content: null, ct);
            return response.IsSuccessStatusCode;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to restore pseudonym {Id}.", id);
            return false;
        }
    }

    /// <summary>
    /// Returns the new avatar URL, or null on any failure. AddFilePart builds the multipart body,
    /// which is sent through UploadClient rather than httpClient.
    /// </summary>
    public async Task<string?> UploadPseudonymAvatarAsync(int id, Stream fileStream, string fileName, string? contentType = null, CancellationToken ct = default)
    {
        try
        {
            // The using statement disposes the multipart content once the method leaves this
            // block, after the send has finished.
            using var content = new MultipartFormDataContent();
            AddFilePart(content, fileStream, fileName, contentType);

            var response = await UploadClient.PostAsync($"api/pseudonyms/{id}/avatar", content, ct);
            if (!response.IsSuccessStatusCode)
            {
                var body = await ReadBodyExcerptAsync(response, ct);
                var status = (int)response.StatusCode;
                // 401 and 403 are logged apart from other statuses, because they point to
                // ownership or session problems rather than a bad file.
                if (status is 401 or 403)
                {
                    logger.LogWarning(
                        "UploadPseudonymAvatarAsync auth-rejected status={Status} pseudonymId={Id} fileName={FileName} body={Body}. " +
                        "Caller may not own this pen name or the session expired.",
                        status, id, fileName, body);
                }
                else
                {
                    logger.LogWarning(
                        "UploadPseudonymAvatarAsync failed status={Status} pseudonymId={Id} fileName={FileName} body={Body}. " +
                        "Server error codes: no_file / file_too_large (>10MB) / invalid_format (undecodable) / " +
                        "avatar_blocked_by_content_safety / storage_error.",
                        status, id, fileName, body);
                }
                return null;
            }

            // A success with a null body or null AvatarUrl also returns null, so null does not
            // always mean the upload was refused.
            var result = await response.Content.ReadFromJsonAsync<UploadAvatarResponseDto>(ct);
            logger.LogInformation(
                "UploadPseudonymAvatarAsync succeeded pseudonymId={Id} fileName={FileName} url={Url}.",
                id, fileName, result?.AvatarUrl);
            return result?.AvatarUrl;
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            // Network blip / cancellation / DNS hiccup — logged as a warning
            // rather than an error.
            logger.LogWarning(ex,
                "UploadPseudonymAvatarAsync transient failure pseudonymId={Id} fileName={FileName} type={ExceptionType}.",
                id, fileName, ex.GetType().Name);
            return null;
        }
        catch (Exception ex)
        {
            logger.LogError(ex,
                "UploadPseudonymAvatarAsync unexpected exception pseudonymId={Id} fileName={FileName} type={ExceptionType}.",
                id, fileName, ex.GetType().Name);
            return null;
        }
    }

    /// <summary>
    /// GetAsync plus a manual status check turns a non-success response into a logged warning and
    /// null, rather than the exception GetFromJsonAsync would throw.
    /// </summary>
    public async Task<MfaStatusDto?> GetMfaStatusAsync(CancellationToken ct = default)
    {
        try
        {
            var response = await httpClient.GetAsync("api/mfa", ct);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning("GetMfaStatusAsync non-success status={Status}.", (int)response.StatusCode);
                return null;
            }
            return await response.Content.ReadFromJsonAsync<MfaStatusDto>(ct);
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex, "GetMfaStatusAsync transient failure.");
            return null;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "GetMfaStatusAsync unexpected exception.");
            return null;
        }
    }

    public async Task<bool> SetMfaEnabledAsync(bool enabled, CancellationToken ct = default)
    {
        // The path is chosen before the try, so one method covers both enabling and disabling, and
        // the flag appears in every log line.
        var path = enabled ? "api/mfa/enable" : "api/mfa/disable";
        try
        {
            using var response = await httpClient.PostAsync(path, content: null, ct);
            if (!response.IsSuccessStatusCode)
            {
                // Only a 403 on enable is logged at Information. A 403 on disable still logs a
                // warning, and both return false.
                if (enabled && response.StatusCode == HttpStatusCode.Forbidden)
                {
                    // Expected for exempt accounts — don't log as warning.
                    logger.LogInformation("SetMfaEnabledAsync(true) rejected — exempt account.");
                }
                else
                {
                    logger.LogWarning("SetMfaEnabledAsync({Enabled}) non-success status={Status}.", enabled, (int)response.StatusCode);
                }
                return false;
            }
            return true;
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex, "SetMfaEnabledAsync({Enabled}) transient failure.", enabled);
            return false;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "SetMfaEnabledAsync({Enabled}) unexpected exception.", enabled);
            return false;
        }
    }

    public async Task<bool> RemoveMfaFactorAsync(string enrollmentId, CancellationToken ct = default)
    {
        try
        {
            // The enrollment id is escaped so reserved characters stay inside one path segment.
            // Example: "a/b" becomes "a%2Fb".
            using var response = await httpClient.DeleteAsync($"api/mfa/factors/{Uri.EscapeDataString(enrollmentId)}", ct);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning("RemoveMfaFactorAsync({EnrollmentId}) non-success status={Status}.", enrollmentId, (int)response.StatusCode);
                return false;
            }
            return true;
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex, "RemoveMfaFactorAsync({EnrollmentId}) transient failure.", enrollmentId);
            return false;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "RemoveMfaFactorAsync({EnrollmentId}) unexpected exception.", enrollmentId);
            return false;
        }
    }

    /// <summary>
    /// Returns the new recovery code string. A failure status, an exception, a null body or a null
    /// Code all give null.
    /// </summary>
    public async Task<string?> RegenerateRecoveryCodeAsync(CancellationToken ct = default)
    {
        try
        {
            using var response = await httpClient.PostAsync("api/mfa/recovery-code", content: null, ct);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning("RegenerateRecoveryCodeAsync non-success status={Status}.", (int)response.StatusCode);
                return null;
            }
            var body = await response.Content.ReadFromJsonAsync<RecoveryCodeDto>(ct);
            return body?.Code;
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex, "RegenerateRecoveryCodeAsync transient failure.");
            return null;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "RegenerateRecoveryCodeAsync unexpected exception.");
            return null;
        }
    }

    // ---- Admin finance -------------

    public async Task<FinanceOverviewDto?> GetFinanceOverviewAsync(
        DateOnly fromMonth,
        DateOnly toMonth,
        CancellationToken ct = default)
    {
        try
        {
            // Both DateOnly values are formatted as yyyy-MM-dd, and the day part is sent as given,
            // not forced to any day of the month.
            var url = $"api/admin/finance/overview?fromMonth={fromMonth:yyyy-MM-dd}&toMonth={toMonth:yyyy-MM-dd}";
            var response = await httpClient.GetAsync(url, ct);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning("GetFinanceOverviewAsync got {Status} for {From}..{To}.",
                    (int)response.StatusCode, fromMonth, toMonth);
                return null;
            }
            return await response.Content.ReadFromJsonAsync<FinanceOverviewDto>(ct);
        }
        catch (Exception ex)
        {
            // A single catch logs every exception, transient or not, as a warning and returns
            // null.
            logger.LogWarning(ex, "GetFinanceOverviewAsync failed for {From}..{To}.", fromMonth, toMonth);
            return null;
        }
    }

    /// <summary>
    /// Null means the request failed, while an empty list means success with no subscriptions, so
    /// callers can tell the two apart.
    /// </summary>
    public async Task<IReadOnlyList<CostSubscriptionDto>?> GetCostSubscriptionsAsync(
        CancellationToken ct = default)
    {
        try
        {
            var response = await httpClient.GetAsync("api/admin/finance/subscriptions", ct);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning("GetCostSubscriptionsAsync got {Status}.", (int)response.StatusCode);
                return null;
            }
            // The body is deserialized as a List and returned through the read-only interface.
            return await response.Content.ReadFromJsonAsync<List<CostSubscriptionDto>>(ct);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "GetCostSubscriptionsAsync failed.");
            return null;
        }
    }
}
