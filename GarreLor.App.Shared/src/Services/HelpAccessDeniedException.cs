namespace GarreLor.App.Shared.Services;

/// <summary>
/// Signals that the backend denied access (403) to a help article, so callers can show an
/// access-denied state instead of retrying.
/// </summary>
public sealed class HelpAccessDeniedException : Exception
{
    /// <summary>
    /// The default message lets callers throw without composing text; the other constructors follow
    /// the standard exception pattern.
    /// </summary>
    public HelpAccessDeniedException()
        : base("Help article requires a role this account does not have.")
    {
    }

    public HelpAccessDeniedException(string message)
        : base(message)
    {
    }

    public HelpAccessDeniedException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
