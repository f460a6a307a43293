/*
 * Marker type for the assistant's localized strings.
 */
namespace GarreLor.App.Shared.Resources;

public class AssistantResource { }
