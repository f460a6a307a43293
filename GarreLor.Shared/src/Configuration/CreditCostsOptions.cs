namespace GarreLor.Shared.Configuration;

/// <summary>
/// Basis-point example: a 50-credit shared-voice use at 3000 bps is 50 × 3000 / 10000 = 15 credits
/// to the platform and 35 to the author, before any rounding.
/// </summary>
public sealed class CreditCostsOptions
{
    public const string SectionName = "Credits";

    public int FreeVoiceClones { get; set; } = 1;
    public int MaxVoicesPerUser { get; set; } = 5;
    /// <summary>
    /// Defaults to a filled object, so a missing "Credits:Costs" section still yields the default
    /// prices.
    /// </summary>
    public CreditCostsCosts Costs { get; set; } = new();

    /// <summary>
    /// The platform's cut of a sale of the author's own cloned voice, in basis
    /// points. 3000 = 30%. <c>Basis points</c>, not a percentage and not a
    /// decimal: the ledger has no fractional credits, and a float in money
    /// arithmetic is how a split stops summing to the price — see
    /// <see cref="GarreLor.Domain.Services.RevenueShareCalculator"/>.
    /// </summary>
    public int SharedVoicePlatformCutBps { get; set; } = 3000;

    /// <summary>
    /// The sizes the admin balance form offers, in credits. Read by no code path
    /// on the API — it is here for the same reason the costs are: so that the
    /// /stats SPA reads them from <c>/config.json</c> instead of carrying its
    /// own copy.
    /// </summary>
    public long[] AdminGrantAmounts { get; set; } = [100, 500, 1000, 2500, 5000];
}

public sealed class CreditCostsCosts
{
    /// <summary>
    /// Prices are in credits. Most are int, but ExtraAudioVersion is long.
    /// </summary>
    public int ExtraVoiceClone { get; set; } = 500;
    public int SharedVoiceUse { get; set; } = 50;

    /// <summary>One professional voice per user, ever: the model is tuned once and reused.</summary>
    public int ProfessionalVoiceClone { get; set; } = 5000;

    /// <summary>
    /// What regenerating a story with a different voice from one the reader has
    /// already paid for costs.
    /// </summary>
    public long ExtraAudioVersion { get; set; } = 50;

    /// <summary>
    /// The author's own, uncloned voice. Charged when authorship begins, not per
    /// version: the service is using their voice, not a model of it.
    /// </summary>
    public int OwnVoiceNarration { get; set; } = 200;
}
