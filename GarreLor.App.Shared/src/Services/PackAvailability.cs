/*
 * Store availability of a pack, including store lookup and probe failures.
 */
namespace GarreLor.App.Shared.Services;

public enum PackAvailability
{
    Available,
    Unavailable,
    NotAvailableInStore,
    ProductNotFoundInStore,
    ProbeFailed,
}
