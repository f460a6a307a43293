/*
 * Single-value record holding a total earned amount as an integer.
 */
using System.Text.Json.Serialization;

namespace GarreLor.Shared.DTOs;

public sealed record SharedVoiceEarningsDto(
    int TotalEarned
);
