using System.Collections.Generic;

namespace GarreLor.Shared.DTOs;

public sealed record TextCheckIssueDto(
    int Offset,
    int Length,
    TextCheckIssueType Type,
    string Message,
    string RuleId,
    IReadOnlyList<string> Suggestions);
