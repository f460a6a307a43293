#nullable enable
// @patterns Null Object

namespace GarreLor.App.Shared.Services;

/// <summary>
/// Default implementation of <see cref="IGateModeProvider"/>: always returns
/// <see langword="null"/>, meaning "use the default".
/// </summary>
public sealed class NoOpGateModeProvider : IGateModeProvider
{
    /// <inheritdoc/>
    public GateMode? GetMode() => null;
}
