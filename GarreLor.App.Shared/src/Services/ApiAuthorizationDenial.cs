using System.Net;
using System.Net.Http;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// Single source of truth for "was this failure an HTTP authentication or authorization rejection?"
/// </summary>
public static class ApiAuthorizationDenial
{
    /// <summary>Strict HTTP signal: only true for a <see cref="HttpRequestException"/> that carried 401 or 403.</summary>
    public static bool IsDenial(Exception exception)
    {
        // Any other exception, including an HttpRequestException with no status code, is not a
        // denial.
        return exception is HttpRequestException { StatusCode: HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden };
    }
}
