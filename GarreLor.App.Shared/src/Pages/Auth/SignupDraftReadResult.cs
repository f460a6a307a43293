/*
 * Immutable value pairing a signup draft with its status and age, compared field by field.
 */
namespace GarreLor.App.Shared.Pages.Auth;

internal readonly record struct SignupDraftReadResult(
    SignupDraftStatus Status,
    SignupDraft Draft,
    TimeSpan Age);
