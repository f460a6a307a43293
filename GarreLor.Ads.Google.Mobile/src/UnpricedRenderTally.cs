namespace GarreLor.Ads.Google.Mobile;

/// <summary>What <see cref="UnpricedRenderDiagnostic.Record"/> learned about one more render.</summary>
/// <param name="Count">Unpriced renders recorded for the cohort, including the one just now.</param>
/// <param name="ShouldLog">True only on the counts accepted by
/// <see cref="UnpricedRenderDiagnostic.IsAnnounceable"/>.</param>
public readonly record struct UnpricedRenderTally(long Count, bool ShouldLog);
