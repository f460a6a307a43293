namespace GarreLor.Domain.BabyLoveGrowth;

/// <summary>How a guardrail finding weighs: a Blocking finding stops publishing, a Warning only informs.</summary>
public enum GuardrailSeverity
{
    Blocking,
    Warning,
}
