/*
 * Request record carrying a single free-text reason string.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace GarreLor.Shared.DTOs;

public sealed record SharedVoiceModerationRequest(
    string Reason
);
