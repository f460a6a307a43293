namespace GarreLor.Shared.DTOs;

/// <summary>Outcome of a partners-form submission.</summary>
public record PartnerInquiryResultDto(bool Accepted);
