/*
 * Immutable records holding blocks of a personal-data access request, namely one voice's status at
 * the ElevenLabs processor and a Blob storage block that pairs a status and note with its listed
 * blobs.
 */
using System.Collections.Generic;
using GarreLor.Domain.Entities;

namespace GarreLor.Shared.DTOs;

/// <summary>Načtení hlasu ElevenLabs pro Gdpr → DSAR blok.</summary>
public sealed record PersonalDataElevenLabsVoiceStatusDto(
    int LocalVoiceId,
    string? LocalVoiceName,
    bool ExistsAtProcessor,
    string Category,
    string FineTuningState);

/// <summary>Blok externího uložiště Blob — výpis + stav.</summary>
public sealed record PersonalDataBlobStorageBlockDto(
    ExternalProcessorDsarStatus Status,
    string Note,
    IReadOnlyList<PersonalDataBlobManifestEntryDto> Blobs);

/// <summary>
/// One blob listed in the storage block, found by container and blob name; SizeBytes is nullable,
/// unlike Exists.
/// </summary>
public sealed record PersonalDataBlobManifestEntryDto(
    string Description,
    string Container,
    string BlobName,
    bool Exists,
    long? SizeBytes);
