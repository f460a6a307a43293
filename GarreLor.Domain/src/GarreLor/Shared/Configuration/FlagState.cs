namespace GarreLor.Shared.Configuration;

/// <summary>Operational release state of a runtime flag.</summary>
public enum FlagState
{
    /// <summary>
    /// Zero is Off, so an unset state reads as Off.
    /// </summary>
    Off = 0,
    Preview = 1,
    On = 2,
}
