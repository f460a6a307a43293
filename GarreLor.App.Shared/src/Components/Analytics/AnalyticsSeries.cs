/*
 * Holds a named series of numeric data points as an immutable record.
 */
namespace GarreLor.App.Shared.Components.Analytics;

public sealed record AnalyticsSeries(string Name, IReadOnlyList<double> Data);
