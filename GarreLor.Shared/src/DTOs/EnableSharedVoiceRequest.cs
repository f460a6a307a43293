/*
 * Request record carrying a listing id and an idempotency key string.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace GarreLor.Shared.DTOs;

public sealed record EnableSharedVoiceRequest(
    int ListingId,
    string IdempotencyKey
);
