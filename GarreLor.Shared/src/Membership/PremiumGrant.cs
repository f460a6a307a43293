namespace GarreLor.Shared.Membership;

/// <summary>
/// One paid-tier benefit the manifest declares. <see cref="Id"/> is the
/// stable key the copy guard matches against component source: a grant is only
/// allowed to reach the UI through a component that already reads the signal
/// that enforces it, so the id must appear somewhere in the allowlisted copy
/// components (or in the service layer they drive).
/// </summary>
public sealed class PremiumGrant
{
    /// <summary>
    /// Arguments are stored without checks, so null or empty values pass through to the guard
    /// unchanged.
    /// </summary>
    public PremiumGrant(string id, string summary, string enforcementFile, string enforcementSymbol)
    {
        // Id must appear literally in the allowlisted copy sources, so renaming it means updating
        // those sources too.
        this.Id = id;
        this.Summary = summary;
        this.EnforcementFile = enforcementFile;
        this.EnforcementSymbol = enforcementSymbol;
    }

    /// <summary>Stable machine id, e.g. "NarrationCap". Must literally appear in the sanctioned copy sources.</summary>
    public string Id { get; }

    /// <summary>Player-facing description of the benefit. Never bank time, TTS minutes, or any wording implying an account balance or on-demand use.</summary>
    public string Summary { get; }

    /// <summary>Repo-relative path of the component that enforces this grant and therefore owns its copy.</summary>
    public string EnforcementFile { get; }

    /// <summary>Enforcement symbol inside <see cref="EnforcementFile"/>, e.g. the field or method the copy keys off.</summary>
    public string EnforcementSymbol { get; }
}
