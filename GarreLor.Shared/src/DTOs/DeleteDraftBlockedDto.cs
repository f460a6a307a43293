namespace GarreLor.Shared.DTOs;

/// <summary>
/// The conflict shape returned by POST /api/user/stories/{id}/delete when authors other than the
/// requesting user have a draft cloned from this story. The deleting author must resolve the
/// blocker (in practice by deleting the other author's draft) and retry.
/// </summary>
public sealed record DeleteDraftBlockedDto(string Reason, string Message);
