namespace GarreLor.Domain.BabyLoveGrowth;

/// <summary>A recorded operator override of one guardrail code: who, when and why.</summary>
public sealed record GuardrailOverride(string Code, string Actor, DateTime AtUtc, string Reason);
