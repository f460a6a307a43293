/*
 * Immutable request record pairing an author voice id with a consent version number.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace GarreLor.Shared.DTOs;

public sealed record CreateSharedVoiceRequest(
    int AuthorVoiceId,
    int SharingConsentVersion
);
