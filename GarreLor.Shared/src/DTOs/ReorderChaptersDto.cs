/*
 * Carries a read-only list of chapter ids as one record payload.
 */
using System.Collections.Generic;

namespace GarreLor.Shared.DTOs;

public record ReorderChaptersDto(IReadOnlyList<int> ChapterIds);
