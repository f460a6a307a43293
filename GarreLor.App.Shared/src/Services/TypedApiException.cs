using System.Net.Http.Json;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// A refusal the API described with its own error code (the <c>{ "error": "..." }</c> body), so
/// the caller can show the server's message instead of a bare status.
/// </summary>
public sealed class TypedApiException(int statusCode, string errorCode, string? serverMessage)
    : Exception(serverMessage ?? errorCode)
{
    public int StatusCode { get; } = statusCode;

    public string ErrorCode { get; } = errorCode;
}

/// <summary>The JSON settings the client reads API bodies with (web defaults: camelCase, case-insensitive).</summary>
public static class JsonClient
{
    public static readonly System.Text.Json.JsonSerializerOptions DefaultOptions =
        new(System.Text.Json.JsonSerializerDefaults.Web);
}

public partial class GarreLorApiClient
{
    /// <summary>
    /// True for a success status. Otherwise throws <see cref="TypedApiException"/> when the body
    /// names an error code, and returns false when it doesn't.
    /// </summary>
    private async Task<bool> EnsureSuccessOrThrowTyped(HttpResponseMessage response, CancellationToken ct)
    {
        if (response.IsSuccessStatusCode) return true;
        await TryThrowTypedAsync(response, ct);
        return false;
    }

    /// <summary>Throws <see cref="TypedApiException"/> when the body names an error code; returns otherwise.</summary>
    private static async Task TryThrowTypedAsync(HttpResponseMessage response, CancellationToken ct)
    {
        var body = await response.Content.ReadAsStringAsync(ct);
        var errorCode = TryParseErrorCode(body);
        if (errorCode is not null)
        {
            throw new TypedApiException((int)response.StatusCode, errorCode, TryParseErrorReason(body));
        }
    }
}
