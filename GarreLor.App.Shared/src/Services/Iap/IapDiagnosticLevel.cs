/*
 * Severity of an in-app purchase diagnostic: info, warning or error.
 */
namespace GarreLor.App.Shared.Services.Iap;

public enum IapDiagnosticLevel
{
    Info,
    Warning,
    Error,
}
