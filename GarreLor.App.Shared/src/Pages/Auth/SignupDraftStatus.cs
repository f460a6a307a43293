namespace GarreLor.App.Shared.Pages.Auth;

/// <summary>
/// How reading a saved sign-up draft went (see <see cref="SignupDraft.Read"/>).
/// </summary>
internal enum SignupDraftStatus
{
    None,
    Restored,
    Unreadable,
    SchemaMismatch,
    ForeignIdentity,
    Expired,
}
