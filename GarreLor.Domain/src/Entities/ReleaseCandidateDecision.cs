namespace GarreLor.Domain.Entities;

/// <summary>Operator decision on a release candidate.</summary>
public enum ReleaseCandidateDecision
{
}
