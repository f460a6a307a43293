/*
 * Wraps one FlagState value from the shared configuration namespace as a payload.
 */
namespace GarreLor.Shared.DTOs;

using GarreLor.Shared.Configuration;

public sealed record SetRuntimeFlagRequest(FlagState State);
