/*
 * Names the five chart kinds: line, area, bar, donut and heatmap.
 */
using Microsoft.AspNetCore.Components;

namespace GarreLor.App.Shared.Components.Analytics;

public enum AnalyticsChartType
{
    Line,
    Area,
    Bar,
    Donut,
    Heatmap,
}
