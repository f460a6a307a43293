/*
 * Response record holding only the destination URL for a short link.
 */
using System.Text.Json.Serialization;

namespace GarreLor.Shared.DTOs;

public sealed record ShortLinkResolveResponseDto(
    string DestinationUrl
);
