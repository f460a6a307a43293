using System;

namespace GarreLor.Shared.DTOs;

/// <summary>Jedna vygenerovaná kandidátní coverka. HasDesign = obal s textem.</summary>
public record CoverCandidateDto(int Id, string BlobUrl, int Round, DateTime CreatedAt, bool HasDesign = false);
