using GarreLor.Domain.Enums;

namespace GarreLor.Shared.Configuration;

/// <summary>
/// Maps a flag's column pair (enabled, preview-only) to and from its <see cref="FlagState"/>
/// and resolves whether a state is effectively on.
/// </summary>
public static class RuntimeFlagResolution
{
    /// <summary>
    /// Preview counts as on only when isPreview is true; On is on for everyone, and Off or any
    /// other value is off.
    /// </summary>
    public static bool IsEffectivelyOn(FlagState state, bool isPreview) =>
        state == FlagState.On || (state == FlagState.Preview && isPreview);

    /// <summary>
    /// previewOnly is ignored when isEnabled is false, so (false, true) also maps to Off.
    /// </summary>
    public static FlagState FromColumns(bool isEnabled, bool previewOnly) =>
        isEnabled ? (previewOnly ? FlagState.Preview : FlagState.On) : FlagState.Off;

    /// <summary>
    /// Inverse of FromColumns; any state other than Preview or On, including undefined values,
    /// becomes (false, false).
    /// </summary>
    public static (bool IsEnabled, bool PreviewOnly) ToColumns(FlagState state) => state switch
    {
        FlagState.Preview => (true, true),
        FlagState.On => (true, false),
        _ => (false, false),
    };
}
