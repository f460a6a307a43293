/*
 * Record summarising a pending shared voice: owner name, language, display name and demo flag.
 */
using System.Text.Json.Serialization;

namespace GarreLor.Shared.DTOs;

public sealed record PendingSharedVoiceDto(
    int Id,
    string OwnerDisplayName,
    string Language,
    string DisplayName,
    bool HasDemo
);
