namespace GarreLor.Shared.DTOs;

// Author-facing serial-state transition. NextInstallmentExpectedAt is
// the optional signpost shown to readers and is only meaningful when
// IsSerialized is true.
public record SetSerializationRequestDto(
    bool IsSerialized,
    DateTime? NextInstallmentExpectedAt = null);
