/*
 * Immutable toast payload, with constants for the system and error Type values.
 */
namespace GarreLor.App.Shared.Services;

public sealed record ToastNotification(string Id, string Title, string Body, string ActionUrl, string Type)
{
    public const string SystemType = "system";
    public const string ErrorType = "error";
}
