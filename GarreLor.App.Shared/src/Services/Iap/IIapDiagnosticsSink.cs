/*
 * Collects in-app purchase diagnostics: breadcrumbs with a category, level and data, captured
 * records, and a flush bounded by a timeout.
 */
namespace GarreLor.App.Shared.Services.Iap;

public interface IIapDiagnosticsSink
{
    void AddBreadcrumb(string message, string category, IapDiagnosticLevel level, IReadOnlyDictionary<string, string> data);
    void Capture(IapDiagnosticRecord record);
    Task FlushAsync(TimeSpan timeout);
}
