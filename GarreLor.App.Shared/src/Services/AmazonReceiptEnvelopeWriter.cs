namespace GarreLor.App.Shared.Services;

using System.Text.Json;
using System.Text.Json.Serialization;

/// <summary>
/// Builds and reads the opaque <c>envelope</c> body for Amazon IAP transactions and confirm calls.
/// No MAUI, Amazon SDK, or network dependency.
/// </summary>
/// <remarks>
/// <para>The envelope carries the Amazon ReceiptId so the server can look the receipt up, and the
/// <c>userId</c> the receipt is bound to.</para>
/// <para><b>Wire shape:</b> <c>{"userId":"…","receiptId":"…"}</c>.</para>
/// </remarks>
public static class AmazonReceiptEnvelopeWriter
{
    /// <summary>
    /// Serializes <paramref name="userId"/> and the Amazon <paramref name="receiptId"/> for the
    /// server's receipt lookup. Both values must be non-empty.
    /// </summary>
    public static string Write(string userId, string receiptId)
    {
        // Whitespace-only ids are rejected as well as null or empty, so the reader's own
        // whitespace check can never fail on a body this writer produced.
        if (string.IsNullOrWhiteSpace(userId))
        {
            throw new ArgumentException(
                "An Amazon receipt envelope needs a userId; without it the server cannot verify the purchase.",
                nameof(userId));
        }

        if (string.IsNullOrWhiteSpace(receiptId))
        {
            throw new ArgumentException(
                "An Amazon receipt envelope needs a receiptId; without it the server cannot verify the purchase.",
                nameof(receiptId));
        }

        return JsonSerializer.Serialize(new AmazonReceiptEnvelopePayload(userId, receiptId));
    }

    /// <summary>
    /// Reads <c>receiptId</c> from an Amazon envelope JSON body, tolerating any shape that is not
    /// the current <c>{ "userId", "receiptId" }</c> form: missing or malformed JSON, or an
    /// empty/whitespace receipt, returns <see langword="false"/>.
    /// </summary>
    public static bool TryReadReceiptId(string envelope, out string receiptId)
    {
        // Set before any early return so the out parameter is assigned on every path; callers must
        // read it only when true is returned.
        receiptId = null;
        if (string.IsNullOrWhiteSpace(envelope))
        {
            return false;
        }

        try
        {
            using JsonDocument doc = JsonDocument.Parse(envelope);
            JsonElement root = doc.RootElement;
            // A JSON array, a number, or a receiptId that is not a string (for example 42) is
            // rejected here instead of being coerced.
            if (root.ValueKind != JsonValueKind.Object
                || !root.TryGetProperty("receiptId", out JsonElement idElement)
                || idElement.ValueKind != JsonValueKind.String)
            {
                return false;
            }

            string id = idElement.GetString();
            if (string.IsNullOrWhiteSpace(id))
            {
                return false;
            }

            receiptId = id;
            return true;
        }
        catch (JsonException)
        {
            // Only JsonException is caught; malformed text returns false, while any other
            // exception type propagates.
            return false;
        }
    }

    private sealed record AmazonReceiptEnvelopePayload
    {
        public AmazonReceiptEnvelopePayload(string UserId, string ReceiptId)
        {
            this.UserId = UserId;
            this.ReceiptId = ReceiptId;
        }

        /// <summary>
        /// Explicit camelCase names fix the wire keys regardless of serializer options, and
        /// TryReadReceiptId looks up "receiptId" by this exact name.
        /// </summary>
        [JsonPropertyName("userId")]
        public string UserId { get; init; }

        [JsonPropertyName("receiptId")]
        public string ReceiptId { get; init; }
    }
}
