namespace GarreLor.Shared.DTOs;

/// <summary>
/// Kind of issue a text check reports.
/// </summary>
public enum TextCheckIssueType
{
    Spelling,
    Grammar,
}
