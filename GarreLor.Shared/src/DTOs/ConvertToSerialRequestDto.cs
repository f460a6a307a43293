namespace GarreLor.Shared.DTOs;

/// <summary>
/// Body for <c>POST /api/works/{slug}/segmentation:convert-to-serial</c>.
/// The handler re-slices an already-published single work into a serial
/// of chapters.
/// </summary>
/// <param name="NextInstallmentExpectedAt">
/// Optional cadence hint for the scheduling widget.
/// </param>
public sealed record ConvertToSerialRequestDto(
    DateTime? NextInstallmentExpectedAt = null);
