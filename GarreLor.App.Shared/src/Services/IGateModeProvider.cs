/*
 * Declares one call returning the current gate mode, which may be null.
 */
namespace GarreLor.App.Shared.Services;

public interface IGateModeProvider
{
    GateMode? GetMode();
}
