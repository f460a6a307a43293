/*
 * Result record holding one integer: how many entries a dismissal covered.
 */
namespace GarreLor.Shared.DTOs;

public record DismissReadResultDto(int DismissedCount);
