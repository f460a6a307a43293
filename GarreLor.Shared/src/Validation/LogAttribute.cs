namespace GarreLor.Shared.Validation;

/// <summary>
/// Marks a member with how sensitive its value is, so logging can treat it accordingly.
/// </summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter)]
public sealed class LogAttribute(LogSensitivity sensitivity) : Attribute
{
    public LogSensitivity Sensitivity { get; } = sensitivity;
}

/// <summary>
/// How sensitive a logged value is.
/// </summary>
public enum LogSensitivity
{
    /// <summary>The value of a claim or metadata bag about a user.</summary>
    ClaimValue,
}
