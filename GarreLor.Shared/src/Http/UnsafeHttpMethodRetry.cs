using Microsoft.Extensions.Http.Resilience;
using Microsoft.Extensions.Logging;
using Polly;
using Polly.Retry;

namespace GarreLor.Shared.Http;

/// <summary>
/// The opt-in gate for retrying a request that is not known to be safe to repeat.
///
/// KNOWLEDGE: A client's retry policy retries <c>502 ‖ 503 ‖ 504</c>, a
/// timeout, and a network error with no status. Nothing in it asks *which
/// method* it is retrying. A retried <c>POST</c> that has no dedup record to
/// land on, after a 504 that ran to _completion_ server-side (the typical
/// gateway-in-front-of-a-healthy-backend shape), produces an identical second
/// request whose outcome the caller only ever sees as the first one's.
///
/// Because the byte-shape of a retry is the same whether it is an
/// <em>intended</em> retry or that <em>unintended</em> duplicate, the
/// distinction has to be made where the intent is known: at the call site,
/// per request, never per verb.
/// </summary>
public static class UnsafeHttpMethodRetry
{
    /// <summary>
    /// The opt-in token. Set it on a request via <see cref="Allow"/> to state
    /// that repeating this exact request is _acceptable_, because something
    /// else guarantees the repeat is one logical request: the dedup store, a
    /// database fence, an
    /// <c>INSERT … WHERE NOT EXISTS</c>, or a <c>PUT</c> field that is
    /// deliberately derived so that the second write writes the same values.
    /// The token names <strong>why</strong>, so the log line that records the
    /// retry can say what guarantee the caller thought it had.
    /// </summary>
    public const string OptionKeyName = "GarreLor.Http.AllowUnsafeMethodRetry";

    /// <summary>
    /// The category every decision is logged under, so a dashboard can chart
    /// how often the guard fires without parsing application logs.
    /// </summary>
    public const string LogCategory = "GarreLor.Http.UnsafeMethodRetry";

    /// <summary>The request property key behind <see cref="OptionKeyName"/>.</summary>
    public static readonly HttpRequestOptionsKey<string> AllowKey =
        new(OptionKeyName);

    /// <summary>
    /// The registered client under which a request was sent, so that
    /// <see cref="Apply"/>'s log line can name the client rather than the
    /// pipeline. Read only with a fallback: a request that carries no value
    /// still emits the line, just with the pipeline name in its place.
    /// </summary>
    public static readonly HttpRequestOptionsKey<string> ClientNameKey =
        new("GarreLor.Http.ClientName");

    /// <summary>
    /// Tag a request as one whose <b>every copy</b> the site accepts, and say
    /// which guarantee covers the repeat. Builder-shaped so it reads at the
    /// point where the <see cref="HttpRequestMessage"/> is constructed:
    /// <code>
    /// using var request = UnsafeHttpMethodRetry.Allow(
    ///     new HttpRequestMessage(HttpMethod.Post, "api/authors/me/stories"),
    ///     reason: "the server deduplicates on Idempotency-Key");
    /// </code>
    /// </summary>
    /// <param name="request">The request to allow the retry on.</param>
    /// <param name="reason">
    /// Which guarantee makes the repeat acceptable — the title of the test
    /// that proves it, or the description of the mechanism. Non-empty by
    /// contract: an opt-in with no named guarantee is a gate that cannot be
    /// reviewed.
    /// </param>
    public static HttpRequestMessage Allow(HttpRequestMessage request, string reason)
    {
        ArgumentNullException.ThrowIfNull(request);
        // Rejecting a blank reason here means every opt-in names the guarantee that the retry log
        // will quote.
        ArgumentException.ThrowIfNullOrWhiteSpace(reason);
        // Set replaces any earlier value, so calling Allow twice keeps only the last reason.
        request.Options.Set(AllowKey, reason);
        return request;
    }

    /// <summary>Every verb whose repeat is not safe per se.</summary>
    public static bool IsUnsafe(HttpMethod method) =>
        method is not null && (
        method == HttpMethod.Post ||
        method == HttpMethod.Put ||
        method == HttpMethod.Patch ||
        method == HttpMethod.Delete ||
        method == HttpMethod.Connect);

    /// <summary>
    /// Classify one retrying attempt. Exposed for tests, which pin the whole
    /// matrix without going through a live <see cref="HttpMessageHandler"/>;
    /// <see cref="Apply"/> is how the gate is armed.
    /// </summary>
    public static UnsafeRetryDecision Decide(HttpRequestMessage? request, Exception? exception)
    {
        // A null request falls through as safe, because with no method to inspect the gate cannot
        // tell the verb apart and leaves the caller's strategy to decide.
        if (request is null || !IsUnsafe(request.Method))
        {
            return UnsafeRetryDecision.SafeMethod;
        }

        // A value that is empty or only whitespace does not count as an opt-in, even though Allow
        // normally refuses such values; this also covers a value set directly through
        // request.Options.
        if (request.Options.TryGetValue(AllowKey, out var justification)
            && !string.IsNullOrWhiteSpace(justification))
        {
            return UnsafeRetryDecision.OptedIn;
        }

        // Only "could not even ask" is safe to retry an unsafe verb on:
        // nothing executed on the server, so there is nothing for the repeat
        // to duplicate. Everything else — a 502/503/504, a timeout — is a
        // request that _may_ have run to completion, and retrying it is the
        // duplicate-commit bug itself.
        return NeverReachedTheServer(exception) ? UnsafeRetryDecision.NotDelivered : UnsafeRetryDecision.Suppressed;
    }

    /// <summary>
    /// Wire the gate in front of a client's existing retry strategy. The
    /// caller's <see cref="RetryStrategyOptions{TResult}.ShouldHandle"/> still
    /// decides _what_ counts as retryable; this decides only whether an
    /// unsafe verb is allowed to be among them.
    /// </summary>
    public static void Apply(
        HttpRetryStrategyOptions retry,
        string pipelineName,
        ILogger logger)
    {
        // pipelineName is not checked; it is used only as the fallback client name in the log.
        ArgumentNullException.ThrowIfNull(retry);
        ArgumentNullException.ThrowIfNull(logger);

        // The original predicate is captured before it is replaced, because the new lambda calls
        // it; reading retry.ShouldHandle inside the lambda would make it call itself.
        var inner = retry.ShouldHandle;
        retry.ShouldHandle = async args =>
        {
            // The caller's own predicate runs first and can only narrow the decision: an outcome
            // it refuses is never retried, for any verb, and the gate neither logs it nor
            // classifies it.
            if (!await inner(args).ConfigureAwait(args.Context.ContinueOnCapturedContext))
            {
                return false;
            }

            // Prefer the request carried by the resilience context, and fall
            // back to the outcome's own request for a context that carries
            // none (a manually executed pipeline in a test).
            var request = args.Context.GetRequestMessage()
                ?? args.Outcome.Result?.RequestMessage;
            var exception = args.Outcome.Exception;
            var decision = Decide(request, exception);
            // AttemptNumber is zero-based, so with MaxRetryAttempts 3 the attempts numbered 0, 1
            // and 2 still have a retry after them; at 3 the pipeline gives up whatever this
            // predicate returns, so no "Retrying" line is written then.
            var willAttempt = args.AttemptNumber < retry.MaxRetryAttempts;
            // The logical client that sent this request, so a dashboard can
            // filter by the
            // service that made the call. Falls back to the pipeline's name
            // whenever the request carries no client name.
            var clientName = request is not null &&
                request.Options.TryGetValue(ClientNameKey, out var registered) &&
                !string.IsNullOrEmpty(registered)
                    ? registered
                    : pipelineName;
            // The outcome field holds the exception type name when there is one, otherwise the
            // numeric status such as "504", or "none" when neither exists. Formatting with the
            // invariant culture keeps the value the same on every host.
            var outcome = exception is null
                ? args.Outcome.Result?.StatusCode is { } status
                    ? ((int)status).ToString(System.Globalization.CultureInfo.InvariantCulture)
                    : "none"
                : exception.GetType().Name;

            switch (decision)
            {
                case UnsafeRetryDecision.Suppressed:
                    // The attempt is logged one-based, so the first failure shows as attempt 1.
                    logger.LogInformation(
                        "Retry suppressed: {Method} on client {Client} is not safe to " +
                        "repeat (attempt {Attempt}, outcome {Outcome}, path {Path}). The " +
                        "first attempt's outcome is returned as-is.",
                        // SECURITY: `request.Method` is guaranteed unsafe (the gate above
                        // is `IsUnsafe` before this point), so this names POST / PUT /
                        // PATCH / DELETE / CONNECT — the verb that is _necessarily_ being
                        // suppressed in this branch, never a token a caller supplied.
                        request!.Method.Method,
                        clientName,
                        args.AttemptNumber + 1,
                        outcome,
                        PathOf(request));
                    // Returning false hands the first attempt's response or exception back to the
                    // caller unchanged, so a 504 on a POST reaches the caller as a 504 rather than
                    // being repeated.
                    return false;
                case UnsafeRetryDecision.OptedIn:
                    if (willAttempt)
                    {
                        // The reason is read again here instead of being returned from Decide;
                        // Decide has already confirmed it is present and not blank.
                        request!.Options.TryGetValue(AllowKey, out var reason);
                        logger.LogInformation(
                            "Retrying {Method} on client {Client} (attempt {Attempt}, outcome {Outcome}, path {Path}): opted in — {Reason}.",
                            // SECURITY: `request.Method` is guaranteed unsafe (the gate above is `IsUnsafe`
                            // before this point), so this names POST / PUT / PATCH / DELETE / CONNECT — the
                            // verb that is _necessarily_ being retried in this branch, never a token a caller
                            // supplied.
                            request!.Method.Method,
                            clientName,
                            args.AttemptNumber + 1,
                            outcome,
                            PathOf(request),
                            // The caller's own documented reason, set through `Allow`.
                            reason);
                    }
                    return true;
                case UnsafeRetryDecision.NotDelivered:
                    if (willAttempt)
                    {
                        logger.LogInformation(
                            "Retrying {Method} on client {Client} (attempt {Attempt}, outcome {Outcome}, path {Path}): the request never reached the server.",
                            // SECURITY: `request.Method` is guaranteed unsafe (the gate above is `IsUnsafe`
                            // before this point), so this names POST / PUT / PATCH / DELETE / CONNECT — the
                            // verb that is _necessarily_ being retried in this branch, never a token a caller
                            // supplied.
                            request!.Method.Method,
                            clientName,
                            args.AttemptNumber + 1,
                            outcome,
                            PathOf(request));
                    }
                    return true;
                default:
                    // SafeMethod covers a request that could not be found as well as a safe verb,
                    // so both are retried just as the inner predicate decided, and neither is
                    // logged.
                    return true;
            }
        };
    }

    private static bool NeverReachedTheServer(Exception? exception) =>
        // `HttpRequestException.HttpRequestError` is the runtime's own
        // classification of WHERE the attempt failed. Name resolution,
        // connection and TLS failures happen before any request is written,
        // so the server cannot have executed anything.
        exception is HttpRequestException
        {
            // Only these three classifications are accepted. Any other error, an exception that is
            // not an HttpRequestException, or no exception at all means the attempt may have
            // reached the server.
            HttpRequestError:
                HttpRequestError.NameResolutionError or
                HttpRequestError.ConnectionError or
                HttpRequestError.SecureConnectionError,
        };

    /// <summary>
    /// The absolute path of a request, for the structured log field.
    /// </summary>
    /// <remarks>
    /// <b>Path only, deliberately — never the full URL.</b> The query string
    /// may carry confidential values (cursors, preview tokens) that a log
    /// pipeline must not accumulate. A relative request carries its path
    /// verbatim in <see cref="Uri.OriginalString"/>; an absolute one exposes
    /// it through <see cref="Uri.AbsolutePath"/>.
    /// </remarks>
    private static string PathOf(HttpRequestMessage request)
    {
        var uri = request.RequestUri;
        // A request with no URI logs an empty path, so the line is still written instead of
        // throwing.
        return uri is null
            ? string.Empty
            : uri.IsAbsoluteUri
                ? uri.AbsolutePath
                : uri.OriginalString.Split('?', 2)[0];
    }
}
