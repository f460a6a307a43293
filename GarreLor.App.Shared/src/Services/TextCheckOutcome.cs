using System;
using GarreLor.Shared.DTOs;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// Classified outcome of one verification run against <c>/api/text-check</c>.
/// A null <see cref="Result"/> always comes with a non-<see cref="TextCheckFailure.None"/>
/// <see cref="Failure"/>.
/// </summary>
/// <param name="ExceededServerForwardLimit">
/// True when the server's forward limit was exceeded.
/// </param>
public sealed record TextCheckOutcome(
    TextCheckResultDto? Result,
    TextCheckFailure Failure,
    int StatusCode,
    bool ExceededServerForwardLimit)
{
    /// <summary>
    /// Status is fixed at 200 so that every successful outcome reads the same whatever code the
    /// server actually sent.
    /// </summary>
    public static TextCheckOutcome Success(TextCheckResultDto result, bool exceededForwardLimit)
        => new(result, TextCheckFailure.None, 200, exceededForwardLimit);

    /// <summary>
    /// Result is always null here, which is what keeps the rule in the summary that a null Result
    /// goes with a named failure.
    /// </summary>
    public static TextCheckOutcome Failed(TextCheckFailure failure, int statusCode, bool exceededForwardLimit)
        => new(null, failure, statusCode, exceededForwardLimit);

    /// <summary>
    /// Timing and chunk-range properties are init-only and default to zero, so callers set them
    /// through an object initializer after Success or Failed when they have the values.
    /// </summary>
    public long ElapsedMs { get; init; }
    public TimeSpan Budget { get; init; }
    public int ChunksMin { get; init; }
    public int ChunksMax { get; init; }

    /// <summary>
    /// How far the extraction got when it gave up; null when no stage was named.
    /// </summary>
    public string? GaveUpAt { get; init; }
}
