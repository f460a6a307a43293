namespace GarreLor.Domain.BabyLoveGrowth;

/// <summary>One guardrail hit: its code, how it weighs, and what was found.</summary>
public sealed record GuardrailFinding(string Code, GuardrailSeverity Severity, string Detail);
