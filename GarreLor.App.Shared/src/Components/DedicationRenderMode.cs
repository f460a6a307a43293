namespace GarreLor.App.Shared.Components;

/// <summary>
/// Where a dedication is rendered.
/// </summary>
public enum DedicationRenderMode
{
    /// <summary>A footer line under the chapter.</summary>
    Footer,

    /// <summary>The dedication as the whole page (title + body).</summary>
    Page,
}
