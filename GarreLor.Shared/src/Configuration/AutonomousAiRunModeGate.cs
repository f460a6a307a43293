using Microsoft.Extensions.Configuration;

namespace GarreLor.Shared.Configuration;

/// <summary>
/// The non-prod guard for operations that fan out into AI-model spend. Shared so the API
/// and the worker cannot drift on one OADR — and it reads neither environment name: it
/// takes the caller's explicit <c>isDevelopment</c> flag, per the environment-names OADR.
/// </summary>
public static class AutonomousAiRunModeGate
{
    /// <summary>
    /// The gate. Unset defaults to <c>true</c> in Development and <c>false</c> everywhere
    /// else; an explicit value always wins. The env-var
    /// spelling is <c>AiGeneration__SkipInRunMode=false</c> (wins over appsettings per the
    /// standard ASP.NET config chain).
    /// </summary>
    public const string SkipInRunModeKey = "AiGeneration:SkipInRunMode";

    /// <summary>
    /// Double underscore is the environment-variable spelling of the ":" separator in configuration
    /// keys.
    /// </summary>
    public const string SkipInRunModeEnvironmentVariable = "AiGeneration__SkipInRunMode";

    public static bool ShouldSkip(IConfiguration configuration, bool isDevelopment)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        // bool.TryParse ignores case ("False" parses), but values such as "0", "no" or an empty
        // string do not parse and fall back to the environment default.
        return bool.TryParse(configuration[SkipInRunModeKey], out var parsed)
            ? parsed
            : isDevelopment;
    }

    /// <summary>The complement — what the scheduled job and the dev admin endpoint branch on.</summary>
    public static bool ShouldRun(IConfiguration configuration, bool isDevelopment) =>
        !ShouldSkip(configuration, isDevelopment);

    /// <summary>
    /// The OADR's skipped-outcome message. The caller supplies the operation wording
    /// (that differs between the API and the worker); the env-var name and the
    /// default-ON-in-Dev policy here do not.
    /// </summary>
    public static string SkipReason(string operation) =>
        $"{operation} skipped — {SkipInRunModeKey} is on, so this workstation spends no " +
        $"AI-model money on an unattended run. Unset defaults to ON in Development and OFF " +
        $"everywhere else; set {SkipInRunModeEnvironmentVariable}=false in your environment " +
        $"(or {SkipInRunModeKey}=false in configuration) to exercise it locally.";
}
