/*
 * Single-value payload holding whether personal narrations are allowed or not.
 */
namespace GarreLor.Shared.DTOs;

public record SetAllowPersonalNarrationsRequest(bool Allow);
