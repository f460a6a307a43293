namespace GarreLor.App.Shared.Services;

public enum CreditPurchaseOutcome
{
    Completed,
    Cancelled,
    Failed,
    Unavailable,
}
