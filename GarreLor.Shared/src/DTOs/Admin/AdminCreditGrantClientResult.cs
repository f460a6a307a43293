namespace GarreLor.Shared.DTOs.Admin;

/// <summary>
/// Wire envelope for a single admin credit-grant round trip (comp-credit
/// feature). Lives in Shared — not Client — so CreditGrantCircuitGate,
/// which is platform-neutral state-machine logic (the same kind of code
/// AdminStoryBatchView.cs's wrappers and ClientReportService.cs sit next
/// to), can return one of these without taking a dependency on the Blazor/
/// MAUI client project. Kept deliberately small: no TraceId, no confirmation
/// code — the admin result banner only needs to render success/failure and
/// the new balance.
/// </summary>
/// <param name="StatusCode">
/// The raw HTTP status code, or 0 when the failure was a transport/timeout/
/// serialization problem with no HTTP response at all — see ApiResult's
/// matching doc for the same convention.
/// </param>
/// <param name="Balance">
/// The user's new balance after the grant, straight from the server's
/// idempotent envelope — meaningful only when Success is true.
/// </param>
public record AdminCreditGrantClientResult(
    bool Success,
    int StatusCode,
    long Balance,
    string? Error);
