namespace GarreLor.App.Shared.Resources;

/// <summary>Marker class for IStringLocalizer&lt;FinanceResource&gt;.</summary>
public sealed class FinanceResource { }
