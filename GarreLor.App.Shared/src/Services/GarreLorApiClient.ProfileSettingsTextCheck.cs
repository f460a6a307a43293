using System.Diagnostics;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// Merges this browser's locally-kept reading progress into the user's
/// server-side <c>UserStoryProgress</c> rows — the cross-device
/// merge. Additive-only on the server; see
/// <see cref="MergeReadingProgressRequestDto"/>. A single bounded POST,
/// safe to retry (the server clamps re-merged progress, it never
/// decreases anything).
///
/// The merge step is best-effort by design: a non-success status or a
/// transport failure is logged as a <c>Warning</c> and the method
/// returns <see langword="null"/> rather than throwing — a failed
/// merge must NOT block the real post-sign-in redirect. The next
/// successful merge attempt or the next push from any of the other
/// browser paths picks up the slack.
/// </summary>
public partial class GarreLorApiClient
{
    /// <summary>
    /// Merges the given reading-progress entries into the caller's
    /// server-side <c>UserStoryProgress</c>. Returns the number of
    /// local entries merged on success (mirrors
    /// <see cref="MergeReadingProgressResponse.Merged"/>), or
    /// <see langword="null"/> when the call failed for any non-success
    /// reason (missing auth, non-2xx, transport error) — the caller
    /// should not block on the result.
    ///
    /// An empty <paramref name="entries"/> collection is fast-pathed to 0
    /// without an HTTP round-trip — defensive for the caller in case the
    /// empty-list check was skipped upstream.
    /// </summary>
    public async Task<int?> MergeReadingProgressAsync(
        IReadOnlyList<MergeReadingProgressEntryDto> entries,
        CancellationToken ct = default)
    {
        // Empty or null input returns 0 with no request, so the caller can tell it apart from a
        // failure, which is always null. A real merge that touched nothing can also return 0.
        if (entries is null || entries.Count == 0)
        {
            return 0;
        }

        try
        {
            // Every failure path below returns null instead of throwing, so that sign-in can
            // continue. Each outcome is logged exactly once.
            var response = await httpClient.PostAsJsonAsync(
                "api/users/me/reading-progress/merge",
                new MergeReadingProgressRequestDto(entries), ct);

            if (response.IsSuccessStatusCode)
            {
                MergeReadingProgressResponse? parsed;
                // The body is parsed inside its own try so that a 2xx response with a body that
                // cannot be read is logged as an error with the status attached. It is not treated
                // as a transport failure.
                try
                {
                    parsed = await response.Content.ReadFromJsonAsync<MergeReadingProgressResponse>(ct);
                }
                catch (Exception parseEx)
                {
                    logger.LogError(parseEx,
                        "MergeReadingProgressAsync: 2xx but body did not deserialise as MergeReadingProgressResponse. status={Status} entryCount={EntryCount}",
                        (int)response.StatusCode, entries.Count);
                    return null;
                }

                // A 2xx response whose body deserialises to null is reported as 0 merged, not as a
                // failure.
                var merged = parsed?.Merged ?? 0;
                logger.LogInformation(
                    "MergeReadingProgressAsync ok entryCount={EntryCount} merged={Merged}",
                    entries.Count, merged);
                return merged;
            }

            // Snippet the body so a 401/403/400 lands with the reason
            // the API emitted in Sentry rather than just an HTTP code.
            var status = (int)response.StatusCode;
            // The body is read before the reason is chosen so that the log line carries both the
            // server's text and the mapped reason.
            var bodyExcerpt = await ReadBodyExcerptAsync(response, ct);
            // Name the most common non-success reasons explicitly so the
            // 401s observed on /profile land with a clear cause —
            // the bearer-token handler reads AuthState/HttpContext and
            // forwards `Bearer <jwt>`; a 401 here means that lookup
            // failed and the API treated us as anonymous.
#pragma warning disable S2219 // Runtime type checking: class-pattern switch on `int` is clearer than a chain of magic-literal `==` comparisons.
            var reason = status switch
            {
                401 => "API rejected the request as unauthenticated. The bearer token never reached the API: WebBearerTokenHandler couldn't pull a token from HttpContext (prerender) or from the AsyncLocal circuit cache (interactive). Verify the page handler reads AuthState before calling MergeReadingProgressAsync so BlazorCircuitUserContext.Sub is republished. This is the most likely cause of 'Sync couldn't reach the server' on /profile.",
                403 => "API rejected the request as forbidden. GetUserId returned null — the JWT lacks a sub claim.",
                400 => "API rejected the merge payload as bad — likely a malformed entry (negative percent, invalid story id).",
                >= 500 and < 600 => "API returned a server error.",
                _ => "API returned a non-success status.",
            };
#pragma warning restore S2219
            // A non-success status is logged as a warning, not an error, because a failed merge is
            // expected to be recovered by a later attempt.
            logger.LogWarning(
                "MergeReadingProgressAsync failed entryCount={EntryCount} status={Status} reason={Reason} bodyExcerpt={Body}",
                entries.Count, status, reason, bodyExcerpt);
            return null;
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            // Exceptions the transient filter accepts are logged as warnings. Anything else falls
            // through to the error catch below, so both end up returning null.
            logger.LogWarning(ex,
                "MergeReadingProgressAsync transient network failure entryCount={EntryCount}",
                entries.Count);
            return null;
        }
        catch (Exception ex)
        {
            logger.LogError(ex,
                "MergeReadingProgressAsync unexpected exception entryCount={EntryCount}",
                entries.Count);
            return null;
        }
    }

    /// <summary>
    /// Reads the half-state flag the page uses to pre-fill (sign-up) or
    /// block-on-defense (login). Only called internally by
    /// <c>CompleteProfilePage</c>'s OnInitializedAsync;
    /// not re-exposed on the HTTP client interface. A 401 means the user
    /// has already cleared the gate this session and the page self-redirects
    /// to <c>/</c>; a non-success status returns null and the page still renders
    /// (the user can submit and the server applies the same status logic).
    /// </summary>
    public async Task<ProfileCompletionStatusDto?> GetProfileCompletionStatusAsync(CancellationToken ct = default)
    {
        // Plain HttpClient.GetAsync (not GetFromJsonAsync) so we see the
        // status code + body when the call fails. Failed loads on the
        // profile page were falling through to the em-dash fallbacks and
        // looking like "no data set" because the silent failure swallowed
        // every diagnostic. The 401 inside is expected when there's no
        // session yet (signed-out visitor) — the page still renders.
        var response = await httpClient.GetAsync("api/profile/completion-status", ct);
        // This method has no try/catch, so transport and deserialisation exceptions reach the
        // caller. Only a non-success status is turned into null.
        if (!response.IsSuccessStatusCode)
        {
            // The body excerpt is capped at 512 characters by the helper, so a large error page
            // cannot flood the log.
            var bodyExcerpt = await SafeReadProfileBodyExcerptAsync(response, ct);
            logger.LogWarning(
                "GetProfileCompletionStatusAsync non-success status={Status} bodyExcerpt={Body}. Page renders without pre-fill — user can still submit.",
                (int)response.StatusCode, bodyExcerpt);
            return null;
        }
        return await response.Content.ReadFromJsonAsync<ProfileCompletionStatusDto>(ct);
    }

    /// <summary>
    /// Posts the email the user typed to <c>POST /api/profile/complete</c>,
    /// returning the server's verdict (<c>Completed</c> | <c>EmailAlreadyTaken</c>
    /// | <c>InvalidEmail</c>) or null on transport / non-success.
    /// </summary>
    public async Task<ProfileCompletionStatusDto?> CompleteProfileAsync(CompleteProfileRequestDto request, CancellationToken ct = default)
    {
        try
        {
            // Only a non-success status and transient network exceptions become null. Any other
            // exception, including a body that fails to parse on 2xx, reaches the caller.
            var response = await httpClient.PostAsJsonAsync("api/profile/complete", request, ct);
            if (!response.IsSuccessStatusCode)
            {
                // Read the body once for log forensics — ASP.NET handler/policy
                // exceptions during this call surface in Sentry as 500s
                // but the user-visible toast
                // still collapses to the inline "Something went wrong..." alert
                // because the contract forbids leaking server error_code vocab
                // to the page. The bodyExcerpt lands in Sentry breadcrumbs so
                // the next pass doesn't have to reproduce locally to learn what
                // actually broke. status + body logged as ints/strings (never
                // the response object itself) so log filtering stays grep-friendly.
                var bodyExcerpt = await SafeReadProfileBodyExcerptAsync(response, ct);
                // The typed email is left out of the warning; only the status and body excerpt
                // are recorded.
                logger.LogWarning(
                    "CompleteProfileAsync non-success status={Status} bodyExcerpt={Body}. Returning null; UI will show generic error.",
                    (int)response.StatusCode, bodyExcerpt);
                return null;
            }
            return await response.Content.ReadFromJsonAsync<ProfileCompletionStatusDto>(ct);
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex, "CompleteProfileAsync transport error. Returning null; UI will show generic error.");
            return null;
        }
    }

    /// <summary>
    /// Truncates a response body to 512 chars for log forensics. Returns
    /// <c>&lt;unreadable&gt;</c> when the body cannot be read.
    /// </summary>
    private static async Task<string> SafeReadProfileBodyExcerptAsync(HttpResponseMessage response, CancellationToken ct)
    {
        try
        {
            // The whole body is buffered before it is cut. A 2000-character body is logged as its
            // first 512 characters, and a 300-character body is logged whole.
            var raw = await response.Content.ReadAsStringAsync(ct);
            return raw.Length <= 512 ? raw : raw[..512];
        }
        catch
        {
            return "<unreadable>";
        }
    }

    /// <summary>
    /// Posts the optional extended-fields form (Phone / BirthDate / About)
    /// to <c>PUT /api/profile/extended</c>. Returns the refreshed status
    /// snapshot or null on transport / non-success.
    /// </summary>
    public async Task<ProfileCompletionStatusDto?> UpdateExtendedProfileAsync(UpdateExtendedProfileRequestDto request, CancellationToken ct = default)
    {
        try
        {
            // Unlike the profile-completion call, only transient network exceptions are caught
            // here. Other exceptions reach the caller.
            var response = await httpClient.PutAsJsonAsync("api/profile/extended", request, ct);
            if (!response.IsSuccessStatusCode)
            {
                // Same forensics contract as CompleteProfileAsync — log only,
                // page-level error mapping unchanged. See CompleteProfileAsync
                // for why this matters.
                var bodyExcerpt = await SafeReadProfileBodyExcerptAsync(response, ct);
                logger.LogWarning(
                    "UpdateExtendedProfileAsync non-success status={Status} bodyExcerpt={Body}. Returning null; UI will show generic error.",
                    (int)response.StatusCode, bodyExcerpt);
                return null;
            }
            return await response.Content.ReadFromJsonAsync<ProfileCompletionStatusDto>(ct);
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex, "UpdateExtendedProfileAsync transport error. Returning null; UI will show generic error.");
            return null;
        }
    }

    /// <summary>
    /// Reads the caller's favourite category ids from
    /// <c>GET /api/profile/favorite-categories</c>. A non-success status or
    /// a transport failure returns an empty list so the editor renders
    /// with no favourites.
    /// </summary>
    public async Task<IReadOnlyList<int>> GetFavoriteCategoriesAsync(CancellationToken ct = default)
    {
        try
        {
            var response = await httpClient.GetAsync("api/profile/favorite-categories", ct);
            // A failed read returns an empty list instead of null, so the caller cannot tell "no
            // favourites" apart from "could not load".
            if (!response.IsSuccessStatusCode)
            {
                logger.LogInformation("GetFavoriteCategoriesAsync non-success status={Status} — editor renders with no favourites.",
                    (int)response.StatusCode);
                return Array.Empty<int>();
            }
            var favorites = await response.Content.ReadFromJsonAsync<FavoriteCategoriesDto>(ct);
            // A null body on 2xx also degrades to the empty list.
            return favorites?.CategoryIds ?? Array.Empty<int>();
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogInformation(ex, "GetFavoriteCategoriesAsync transport error — editor renders with no favourites.");
            return Array.Empty<int>();
        }
    }

    /// <summary>
    /// Replaces the caller's favourite category ids via
    /// <c>PUT /api/profile/favorite-categories</c>. Returns the stored list
    /// on success, or null on transport / non-success.
    /// </summary>
    public async Task<IReadOnlyList<int>?> UpdateFavoriteCategoriesAsync(IReadOnlyList<int> categoryIds, CancellationToken ct = default)
    {
        try
        {
            // This PUT replaces the whole set, so the list sent must be the complete selection,
            // not a change.
            var response = await httpClient.PutAsJsonAsync("api/profile/favorite-categories",
                new FavoriteCategoriesDto(categoryIds), ct);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning("UpdateFavoriteCategoriesAsync non-success status={Status}. Returning null; UI will show generic error.",
                    (int)response.StatusCode);
                return null;
            }
            // On success the stored list from the server is returned, which may differ from what
            // was sent. A null body gives an empty list, so null from this method always means
            // failure.
            var favorites = await response.Content.ReadFromJsonAsync<FavoriteCategoriesDto>(ct);
            return favorites?.CategoryIds ?? Array.Empty<int>();
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogWarning(ex, "UpdateFavoriteCategoriesAsync transport error. Returning null; UI will show generic error.");
            return null;
        }
    }

    /// <summary>
    /// Reads the caller's current theme + mode over the wire.
    /// Used on every WASM boot to detect a local↔server drift; the local
    /// boot script always wins for the first paint, so a null/throwing
    /// response simply leaves the page rendering locally. 401 (no session)
    /// and 404 (no DB row) both surface as null.
    /// </summary>
    public async Task<UpdateThemeRequestDto?> GetThemeAsync(CancellationToken ct = default)
    {
        try
        {
            // 401 and 404 both take the non-success branch and return null, the same result as a
            // transport failure. The caller therefore keeps its local theme in every failure case.
            var response = await httpClient.GetAsync("api/profile/theme", ct);
            if (!response.IsSuccessStatusCode)
            {
                // This is logged at Information because a signed-out visitor routinely gets a
                // non-success response here.
                logger.LogInformation("GetThemeAsync non-success status={Status} — sign-in sync will leave local theme untouched.",
                    (int)response.StatusCode);
                return null;
            }
            return await response.Content.ReadFromJsonAsync<UpdateThemeRequestDto>(ct);
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogInformation(ex, "GetThemeAsync transport error — sign-in sync will leave local theme untouched.");
            return null;
        }
        // GetThemeAsync isn't a fire-and-forget save call, it's a server-truth
        // merge step. An unexpected exception (e.g. JSON shape mismatch, missing
        // column on a stale API deploy) is logged at Warning so silent
        // regressions surface in Sentry. Catch still returns null so the page
        // keeps rendering the local-cookie paint — the outage scenario it defends.
        catch (Exception ex)
        {
            // The catch-all runs after the transient filter, so only exceptions that filter
            // rejects are raised to Warning.
            logger.LogWarning(ex, "GetThemeAsync unexpected exception.");
            return null;
        }
    }

    /// <summary>
    /// Mirrors the chosen theme + mode into the server-side
    /// <c>UserProfile.Theme</c> / <c>ThemeMode</c> columns.
    /// Symmetry partner of <see cref="UpdateExtendedProfileAsync"/> — same
    /// PutAsJsonAsync pattern, same transport-error swallow contract.
    /// Returns true on a 2xx response so the caller can stop retrying;
    /// false on non-success / transport failure (the next picker change
    /// will re-attempt with the latest local state).
    /// </summary>
    public async Task<bool> PutThemeAsync(UpdateThemeRequestDto request, CancellationToken ct = default)
    {
        try
        {
            // Only the status is checked. The response body is never read, so the server's stored
            // value is not confirmed back to the caller.
            var response = await httpClient.PutAsJsonAsync("api/profile/theme", request, ct);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning("PutThemeAsync non-success status={Status} theme={Theme} mode={Mode}.",
                    (int)response.StatusCode, request.Theme, request.ThemeMode);
                // False means the server copy may be stale. The local choice is kept, and the next
                // save sends the full current state again.
                return false;
            }
            return true;
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            // Transport errors are logged one level lower than non-success statuses, because the
            // request never reached a handler that judged it.
            logger.LogInformation(ex, "PutThemeAsync transport error — local change kept, server sync will retry on next picker submit.");
            return false;
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "PutThemeAsync unexpected exception.");
            return false;
        }
    }

    /// <summary>
    /// Reads the caller's stored AI-content display preference.
    /// Called once on Blazor WASM sign-in to reconcile the localStorage value
    /// against the server column (same pattern as <see cref="GetThemeAsync"/>).
    /// Returns null on any non-success or transport failure so the caller
    /// can safely ignore the merge step.
    /// </summary>
    public async Task<AiContentPreferenceDto?> GetAiContentPreferenceAsync(CancellationToken ct = default)
    {
        try
        {
            // This follows the same null-on-any-failure shape as GetThemeAsync, so the sign-in
            // reconcile can treat null as "keep the local value".
            var response = await httpClient.GetAsync("api/profile/ai-content-preference", ct);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogInformation(
                    "GetAiContentPreferenceAsync non-success status={Status} — sign-in sync will leave local preference untouched.",
                    (int)response.StatusCode);
                return null;
            }
            return await response.Content.ReadFromJsonAsync<AiContentPreferenceDto>(ct);
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogInformation(ex,
                "GetAiContentPreferenceAsync transport error — sign-in sync will leave local preference untouched.");
            return null;
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "GetAiContentPreferenceAsync unexpected exception.");
            return null;
        }
    }

    /// <summary>
    /// Writes the chosen AI-content display preference to the server column.
    /// Fire-and-forget on toggle — the next toggle re-attempts with the
    /// freshest local state. Returns true on 2xx so callers can stop retrying.
    /// </summary>
    public async Task<bool> PutAiContentPreferenceAsync(AiContentPreferenceDto request, CancellationToken ct = default)
    {
        try
        {
            // Only the status decides the result, and the body is ignored. The whole preference is
            // sent on every call, so repeating it is harmless.
            var response = await httpClient.PutAsJsonAsync("api/profile/ai-content-preference", request, ct);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning("PutAiContentPreferenceAsync non-success status={Status} hideAiContent={HideAiContent}.",
                    (int)response.StatusCode, request.HideAiContent);
                return false;
            }
            return true;
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogInformation(ex,
                "PutAiContentPreferenceAsync transport error — local change kept, server sync will retry on next toggle.");
            return false;
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "PutAiContentPreferenceAsync unexpected exception.");
            return false;
        }
    }

    /// <summary>
    /// Reads the curated time-zone list. A non-success response logs
    /// at Warning so Sentry sees a sustained outage; every failure returns
    /// an empty list so the picker degrades to "Auto (UTC)".
    /// </summary>
    public async Task<IReadOnlyList<TimeZoneOptionDto>> GetTimeZonesAsync(CancellationToken ct = default)
    {
        try
        {
            // Every failure path returns an empty list, never null, so the picker always has a
            // collection to bind to.
            var response = await httpClient.GetAsync("api/profile/timezones", ct);
            if (!response.IsSuccessStatusCode)
            {
                // A non-success status is a warning, not information, so that a lasting failure of
                // this list stands out from routine transport noise.
                logger.LogWarning("GetTimeZonesAsync non-success status={Status}.", (int)response.StatusCode);
                return [];
            }
            // A null body on 2xx is also turned into an empty list.
            var list = await response.Content.ReadFromJsonAsync<IReadOnlyList<TimeZoneOptionDto>>(ct);
            return list ?? [];
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogInformation(ex, "GetTimeZonesAsync transport error.");
            return [];
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "GetTimeZonesAsync unexpected exception.");
            return [];
        }
    }

    /// <summary>
    /// Stamps the user's resolved IANA time-zone id. Returns true on
    /// a 2xx response so the caller can stop retrying; false on non-success
    /// / transport failure.
    /// </summary>
    public async Task<bool> SetTimeZoneAsync(string timeZoneId, bool onlyIfUnset, CancellationToken ct = default)
    {
        try
        {
            // The onlyIfUnset flag is passed through to the server unchanged. Whether an existing
            // value is kept is decided there, not here.
            var response = await httpClient.PutAsJsonAsync("api/profile/timezone",
                new SetTimeZoneRequestDto(timeZoneId, onlyIfUnset), ct);
            if (!response.IsSuccessStatusCode)
            {
                // The id and the flag are both logged so that a rejected id can be told apart from
                // a rejected overwrite.
                logger.LogWarning("SetTimeZoneAsync non-success status={Status} tz={TimeZoneId} onlyIfUnset={OnlyIfUnset}.",
                    (int)response.StatusCode, timeZoneId, onlyIfUnset);
                return false;
            }
            return true;
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogInformation(ex, "SetTimeZoneAsync transport error.");
            return false;
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "SetTimeZoneAsync unexpected exception.");
            return false;
        }
    }

    /// <summary>
    /// Stamps the user's preferred language for outbound comms
    /// via <c>PUT /api/profile/locale</c>. Returns true on 2xx,
    /// false on non-success / transport failure.
    /// </summary>
    public async Task<bool> SetPreferredLanguageAsync(string language, CancellationToken ct = default)
    {
        try
        {
            // The language string is sent as given, and no validation happens on the client.
            var response = await httpClient.PutAsJsonAsync("api/profile/locale",
                new SetLanguageRequestDto(language), ct);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogWarning("SetPreferredLanguageAsync non-success status={Status} language={Language}.",
                    (int)response.StatusCode, language);
                return false;
            }
            return true;
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogInformation(ex, "SetPreferredLanguageAsync transport error.");
            return false;
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "SetPreferredLanguageAsync unexpected exception.");
            return false;
        }
    }

    /// <summary>
    /// Saves the user's name fields to the server-side
    /// <c>UserProfile.FirstName/MiddleName/LastName</c> columns
    /// behind PUT /api/profile/names. Returns true on a 2xx response.
    /// </summary>
    public async Task<bool> UpdateNamesAsync(string firstName, string middleName, string lastName, CancellationToken ct = default)
    {
        try
        {
            // The three name fields are sent together in one request, so a partial update is not
            // possible from this method.
            var response = await httpClient.PutAsJsonAsync("api/profile/names",
                new UpdateNamesRequestDto(firstName, middleName, lastName), ct);
            if (!response.IsSuccessStatusCode)
            {
                // The names are left out of the log line, and only the status is recorded.
                logger.LogWarning("UpdateNamesAsync non-success status={Status}.", (int)response.StatusCode);
                return false;
            }
            return true;
        }
        catch (Exception ex) when (IsTransientNetworkException(ex))
        {
            logger.LogInformation(ex, "UpdateNamesAsync transport error.");
            return false;
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "UpdateNamesAsync unexpected exception.");
            return false;
        }
    }

    /// <summary>
    /// Calls POST /api/profile/prefill-social-names to populate FirstName/LastName
    /// from the social provider's full name. Failures are logged and swallowed
    /// so the completion gate simply asks for the name.
    /// </summary>
    public async Task PrefillSocialNamesAsync(string fullName, CancellationToken ct = default)
    {
        try
        {
            // This method returns nothing, so the caller cannot see whether the prefill worked. In
            // every case the completion gate is left to ask for the name.
            var response = await httpClient.PostAsJsonAsync(
                "api/profile/prefill-social-names",
                new PrefillSocialNamesRequestDto(FullName: fullName),
                ct);
            if (!response.IsSuccessStatusCode)
            {
                logger.LogInformation(
                    "PrefillSocialNamesAsync non-success status={Status} — completion gate will ask for the name.",
                    (int)response.StatusCode);
            }
        }
        catch (Exception ex)
        {
            // This catches every exception, not just transient ones, and logs at Information,
            // because a failed prefill only means the user types the name.
            logger.LogInformation(ex,
                "PrefillSocialNamesAsync failed — completion gate will ask for the name.");
        }
    }

    /// <summary>
    /// Posts the text to the grammar-check API and returns the outcome.
    /// The whole text is sent; <see cref="TextCheckOutcome"/> carries a flag
    /// when it is longer than <see cref="ServerForwardCharLimit"/>.
    ///
    /// <para><b>Bounded wait.</b> The caller's <see cref="CancellationToken"/>
    /// is linked to a budget sized from the text length, so navigating away
    /// or running out of budget aborts the request.</para>
    ///
    /// <para><b>Degradation contract</b>: 200 + body parses → Success.
    /// 200 + body unparseable (JSON deserialisation only) → Failed(MalformedResponse).
    /// 200 + <c>Unavailable=true</c> → Failed(ServerDegraded).
    /// Non-success status → Failed(NonSuccessStatus) with the status code.
    /// Network / DNS / TLS / IO → Transport. Client budget or HttpClient
    /// timeout → ClientTimeout. Caller cancellation → Cancelled. Anything
    /// else → Unexpected.</para>
    /// </summary>
    public async Task<TextCheckOutcome> CheckTextAsync(TextCheckRequestDto? dto, CancellationToken ct = default)
    {
        // Length and language are captured before any await so that every log line and the outcome
        // agree, even when dto or Text is null. A null Text counts as length 0.
        var originalLength = dto?.Text?.Length ?? 0;
        var language = dto?.Language ?? "(null)";
        // The whole text is still sent. This flag only travels in the outcome so the caller can
        // say that part of the text was not checked.
        var exceedsForwardLimit = originalLength > ServerForwardCharLimit;
        // The budget, the minimum chunk count and the maximum chunk count all come from the
        // original length. They are logged together so a timeout can be judged against how much
        // text was involved.
        var budget = TextCheckClientBudgetFor(originalLength);
        var chunksMin = MinTextCheckChunksFor(originalLength);
        var chunksMax = MaxTextCheckChunksFor(originalLength);
        var stopwatch = Stopwatch.StartNew();

        // The linked source fires when either the caller's token or the budget expires. This is
        // why the caller's token is tested first when classifying the cause.
        var timeoutCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
        try
        {
            // CancelAfter runs inside the try so that the finally always disposes the source, even
            // if a later step throws.
            timeoutCts.CancelAfter(budget);
            var callCt = timeoutCts.Token;

            try
            {
                // A separate client is used for this call, so its handlers and timeout can differ
                // from the profile calls.
                var response = await TextCheckClient.PostAsJsonAsync("api/text-check", dto, callCt);
                if (!response.IsSuccessStatusCode)
                {
                    // 500 logs carry body excerpts for function-app stack trace forensics.
                    string? bodySnippet = null;
                    try
                    {
                        // Reading the body uses the budget token as well. If the budget runs out
                        // here, the read throws, the snippet stays null and the status is still
                        // reported.
                        var body = await response.Content.ReadAsStringAsync(callCt);
                        bodySnippet = body.Length > 512 ? body[..512] : body;
                    }
                    catch
                    {
                        // Body is diagnostics only; the status is still logged.
                    }
                    // Auth rejections get their own message because their usual cause is a missing
                    // token, not a failure of the check itself.
                    if (response.StatusCode is System.Net.HttpStatusCode.Unauthorized
                        or System.Net.HttpStatusCode.Forbidden)
                    {
                        logger.LogWarning(
                            "CheckTextAsync auth-rejected status={Status} language={Language} chars={Chars} body={Body}. Most likely upstream cause: Auth0:Audience missing in IConfiguration → no access_token in cookie → no Authorization header on this call (see Sentry GARRELOR-WEB-K family).",
                            (int)response.StatusCode, language, originalLength, bodySnippet);
                    }
                    else
                    {
                        logger.LogWarning(
                            "CheckTextAsync non-success status={Status} language={Language} chars={Chars} body={Body}",
                            (int)response.StatusCode, language, originalLength, bodySnippet);
                    }
                    // The real status code is kept on the outcome so the caller can tell, for
                    // example, 401 apart from 500.
                    return TextCheckOutcome.Failed(TextCheckFailure.NonSuccessStatus, (int)response.StatusCode, exceedsForwardLimit);
                }

                try
                {
                    // Only a JsonException is caught here. A cancellation or IO error while
                    // reading the body goes to the outer catches and is classified like a send
                    // failure.
                    var result = await response.Content.ReadFromJsonAsync<TextCheckResultDto>(callCt);
                    // The typed degraded answer: the API answered 200 but the grammar
                    // check itself couldn't run. Treated like a 'no result' transient — the
                    // API-side tracker owns the alert.
                    if (result is { Unavailable: true })
                    {
                        logger.LogInformation(
                            "CheckTextAsync: the API answered but reported LanguageTool unavailable (degraded) language={Language} chars={Chars} exceedsForwardLimit={Truncated} — the API-side tracker owns the alert.",
                            language, originalLength, exceedsForwardLimit);
                        // The response was a 200, but the check did not run. It is reported as a
                        // failure, not an empty success, so the caller does not show "no issues".
                        return TextCheckOutcome.Failed(TextCheckFailure.ServerDegraded, (int)response.StatusCode, exceedsForwardLimit);
                    }
                    // A null result on 200 passes through to Success unchanged.
                    return TextCheckOutcome.Success(result, exceedsForwardLimit);
                }
                catch (JsonException ex)
                {
                    logger.LogWarning(ex,
                        "CheckTextAsync response JSON parse failed status={Status} language={Language} chars={Chars}",
                        (int)response.StatusCode, language, originalLength);
                    return TextCheckOutcome.Failed(TextCheckFailure.MalformedResponse, (int)response.StatusCode, exceedsForwardLimit);
                }
            }
            catch (Exception ex) when (IsTransientNetworkException(ex))
            {
                // Elapsed time is read before classification so that it reflects when the failure
                // surfaced.
                var elapsedMs = stopwatch.ElapsedMilliseconds;
                var gaveUpAt = ClassifyTextCheckGiveUp(ex, ct, timeoutCts.Token);
                // The three give-up sources map to three failures. Polly's attempt timeout and
                // plain transport both fall to Transport, because only the client's own limits
                // count as ClientTimeout.
                var failure = gaveUpAt switch
                {
                    "caller" => TextCheckFailure.Cancelled,
                    "client-budget" or "http-client-timeout" => TextCheckFailure.ClientTimeout,
                    _ => TextCheckFailure.Transport,
                };
                logger.LogInformation(ex,
                    "CheckTextAsync transient failure (degrading to no-result) failure={Failure} gaveUpAt={GaveUpAt} elapsedMs={ElapsedMs} budgetSeconds={Budget} chunksMin={ChunksMin} chunksMax={ChunksMax} language={Language} chars={Chars} exceedsForwardLimit={Truncated} type={ExceptionType}",
                    failure, gaveUpAt, elapsedMs, budget.TotalSeconds, chunksMin, chunksMax, language, originalLength,
                    exceedsForwardLimit, ex.GetType().Name);
                // Status 0 marks that no response arrived. The timing and chunk fields are added
                // only on this path, because they are only useful for diagnosing a give-up.
                return TextCheckOutcome.Failed(failure, 0, exceedsForwardLimit) with
                {
                    ElapsedMs = elapsedMs,
                    Budget = budget,
                    ChunksMin = chunksMin,
                    ChunksMax = chunksMax,
                    GaveUpAt = gaveUpAt,
                };
            }
            catch (Exception ex)
            {
                // Unknown failure — not in the transient close set. Logged at Error so it surfaces in Sentry.
                logger.LogError(ex,
                    "CheckTextAsync unexpected exception language={Language} chars={Chars} type={ExceptionType}",
                    language, originalLength, ex.GetType().Name);
                // Status is 0 here too, since the exception may come before or after a response.
                return TextCheckOutcome.Failed(TextCheckFailure.Unexpected, 0, exceedsForwardLimit);
            }
        }
        finally
        {
            // Disposing the linked source tears down the token registrations
            // CancelAfter attached.
            timeoutCts.Dispose();
        }
    }

    /// <summary>
    /// Telemetry-only: identifies which CancellationToken pulled the plug on
    /// a text-check request. Naming the responsible token lets a log search
    /// separate a caller-initiated cancel from the budget ceiling, rather than
    /// guessing from a zero duration.
    /// </summary>
    internal static string ClassifyTextCheckGiveUp(
        Exception ex, CancellationToken callerToken, CancellationToken budgetToken)
    {
        // Checking the tokens directly is deterministic — an elapsed duration
        // proves nothing, since OperationCanceledException can surface after a
        // real attempt. The caller's token is checked first.
        if (ex is OperationCanceledException && callerToken.IsCancellationRequested)
        {
            // The caller's token comes first, because cancelling the caller also cancels the
            // linked budget token. Checking the budget first would mislabel a user navigating away
            // as a timeout.
            return "caller";
        }

        if (ex is OperationCanceledException && budgetToken.IsCancellationRequested)
        {
            // This is reached only when the caller's token is still live, so the cancellation came
            // from CancelAfter on the budget.
            return "client-budget";
        }

        // The HttpClient's own timeout surfaces as a TaskCanceledException whose
        // InnerException is a TimeoutException, so neither token check above matches it.
        if (ex is TaskCanceledException tce && tce.InnerException is TimeoutException)
        {
            // Neither token is cancelled in this case. The inner TimeoutException is the only sign
            // that the client's own Timeout fired.
            return "http-client-timeout";
        }

        // Polly's attempt-timeout strategy, not the HttpClient.Timeout backstop.
        for (var inner = ex; inner is not null; inner = inner.InnerException)
        {
            // The match is on the full type name, so this needs no compile-time reference to
            // Polly. The loop walks every inner exception, because the timeout may be wrapped.
            if (string.Equals(
                    inner.GetType().FullName,
                    "Polly.Timeout.TimeoutRejectedException",
                    StringComparison.Ordinal))
            {
                return "resilience-attempt-timeout";
            }
        }

        // Anything not matched above is treated as a plain network failure, including an
        // OperationCanceledException whose tokens were both live.
        return "transport";
    }
}
