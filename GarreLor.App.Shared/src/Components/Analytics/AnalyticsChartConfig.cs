/*
 * Turns a chart description (a type, x categories, named numeric series and a few layout flags)
 * into the JSON options object ApexCharts reads. The record only holds data. ToApexOptionsJson
 * builds a shared chart and grid base, then branches by type: heatmaps get one list of {x, y}
 * points per row and return early, donuts flatten the first series into parallel series and labels
 * arrays, and line, area and bar charts share a series and xaxis block before adding their own
 * plotOptions or stroke settings. The Heatmap factory reshapes a row-by-column grid into this same
 * record, indexing values by row position, so values needs at least as many rows as there are row
 * names.
 */
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GarreLor.App.Shared.Components.Analytics;

/// <summary>
/// Self-contained ApexCharts configuration for an analytics chart.
///
/// Built in C#, mirroring the accessible reports' chart options. <see cref="ToApexOptionsJson"/>
/// serialises the whole Apex <c>options</c> object as plain JSON.
/// </summary>
public sealed record AnalyticsChartConfig(
    AnalyticsChartType Type,
    IReadOnlyList<string> Categories,
    IReadOnlyList<AnalyticsSeries> Series,
    int Height = 300,
    bool Stacked = false,
    bool Horizontal = false,
    bool WideXLabels = false)
{
    /// <summary>
    /// Maps the enum to the chart.type string; any value not listed falls back to "line", so a new
    /// enum member renders as a line chart until it is added here.
    /// </summary>
    static string TypeWire(AnalyticsChartType t) => t switch
    {
        AnalyticsChartType.Line => "line",
        AnalyticsChartType.Area => "area",
        AnalyticsChartType.Bar => "bar",
        AnalyticsChartType.Donut => "donut",
        AnalyticsChartType.Heatmap => "heatmap",
        _ => "line",
    };

    /// <summary>
    /// Heatmap configuration — the traffic-by-locality-and-day grid (Developer &amp; System
    /// Analytics, “Where is traffic highest?”). <paramref name="rowNames"/> (localities) become
    /// the one series each; <paramref name="columnLabels"/> (days of the week) are the x
    /// categories; <paramref name="values"/> is <c>[locality][day]</c> relative intensity 0‑1.
    /// </summary>
    public static AnalyticsChartConfig Heatmap(
        IReadOnlyList<string> rowNames,
        IReadOnlyList<string> columnLabels,
        IReadOnlyList<IReadOnlyList<double>> values,
        int height = 320)
        => new(
            AnalyticsChartType.Heatmap,
            columnLabels,
            rowNames.Select((name, r) => new AnalyticsSeries(name, values[r])).ToList(),
            Height: height);

    public string ToApexOptionsJson()
    {
        // Each branch below adds keys to this base object. Height, Stacked and the hidden toolbar
        // are written for every chart type, while Horizontal and WideXLabels are read only further
        // down, in the line/area/bar path.
        var options = new JsonObject
        {
            ["chart"] = new JsonObject
            {
                ["type"] = TypeWire(Type),
                ["height"] = Height,
                ["stacked"] = Stacked,
                ["toolbar"] = new JsonObject { ["show"] = false },
                ["fontFamily"] = "inherit",
                ["parentHeightOffset"] = 0,
                ["animations"] = new JsonObject { ["enabled"] = true, ["speed"] = 400 },
            },
            ["grid"] = new JsonObject
            {
                ["strokeDashArray"] = 4,
                ["xaxis"] = new JsonObject { ["lines"] = new JsonObject { ["show"] = false } },
                ["padding"] = new JsonObject { ["top"] = 0, ["right"] = 8, ["bottom"] = 0, ["left"] = 8 },
            },
        };

        // This branch serialises and returns on its own, so none of the donut or line/area/bar
        // settings below reach a heatmap, and Horizontal and WideXLabels have no effect on it.
        if (Type == AnalyticsChartType.Heatmap)
        {
            // ApexCharts' native heatmap wants one series per row with {x, y} points — exactly
            // how the accessible reports' per-locality day rows were drawn.
            JsonArray heat = new();
            foreach (AnalyticsSeries s in Series)
            {
                JsonArray cells = new();
                // The cell count follows each row's own Data length rather than Categories, so
                // rows of different lengths produce rows with different numbers of cells.
                for (int i = 0; i < s.Data.Count; i++)
                {
                    cells.Add(new JsonObject
                    {
                        ["x"] = i < Categories.Count ? Categories[i] : i.ToString(),
                        ["y"] = JsonValue.Create(s.Data[i]),
                    });
                }
                heat.Add(new JsonObject { ["name"] = s.Name, ["data"] = cells });
            }
            options["series"] = heat;
            options["dataLabels"] = new JsonObject { ["enabled"] = false };
            options["plotOptions"] = new JsonObject
            {
                ["heatmap"] = new JsonObject
                {
                    ["enableShades"] = true,
                    ["shadeIntensity"] = 0.6,
                    ["radius"] = 2,
                    ["useFillColorAsStroke"] = false,
                },
            };
            options["stroke"] = new JsonObject { ["width"] = 2 };
            options["legend"] = new JsonObject { ["show"] = false };
            return options.ToJsonString(new JsonSerializerOptions { WriteIndented = false });
        }

        // Only the first series is used, and any further series are ignored. An empty Series list
        // yields an empty series array instead of an error. Values pair with Categories by
        // position, so both lists are expected to have the same length.
        if (Type == AnalyticsChartType.Donut)
        {
            // Donut: a single series's values with the category list as labels (the accessible
            // reports' createPie() / createDonut() with 70% cutout + a centred total).
            IReadOnlyList<double> csv = Series.Count > 0 ? Series[0].Data : Array.Empty<double>();
            options["series"] = new JsonArray(csv.Select(d => (JsonNode)JsonValue.Create(d)).ToArray());
            options["labels"] = new JsonArray(Categories.Select(c => (JsonNode)JsonValue.Create(c)).ToArray());
            options["plotOptions"] = new JsonObject
            {
                ["pie"] = new JsonObject
                {
                    ["donut"] = new JsonObject
                    {
                        ["size"] = "70%",
                        ["labels"] = new JsonObject
                        {
                            ["show"] = true,
                            ["total"] = new JsonObject { ["show"] = true, ["label"] = "Total" },
                        },
                    },
                },
            };
            options["stroke"] = new JsonObject { ["width"] = 2, ["lineCap"] = "round" };
            options["dataLabels"] = new JsonObject
            {
                ["enabled"] = true,
                ["dropShadow"] = new JsonObject { ["enabled"] = false },
            };
            options["legend"] = new JsonObject
            {
                ["show"] = true,
                ["position"] = "bottom",
                ["horizontalAlign"] = "center",
                ["markers"] = new JsonObject { ["radius"] = 12 },
                ["itemMargin"] = new JsonObject { ["horizontal"] = 8, ["vertical"] = 4 },
            };
        }
        else
        {
            // The line, area and bar path: each series keeps its name and its values in order, and
            // every series is aligned by position with the shared Categories on the x axis.
            JsonArray series = new();
            foreach (AnalyticsSeries s in Series)
            {
                series.Add(new JsonObject
                {
                    ["name"] = s.Name,
                    ["data"] = new JsonArray(s.Data.Select(d => (JsonNode)JsonValue.Create(d)).ToArray()),
                });
            }
            options["series"] = series;
            options["xaxis"] = new JsonObject
            {
                ["categories"] = new JsonArray(Categories.Select(c => (JsonNode)JsonValue.Create(c)).ToArray()),
                ["axisBorder"] = new JsonObject { ["show"] = false },
                ["axisTicks"] = new JsonObject { ["show"] = false },
            };
            // Long category names (sources, countries) are tilted so they do not overlap.
            if (WideXLabels)
                options["xaxis"]!["labels"] = new JsonObject { ["rotate"] = -45, ["rotateAlways"] = true, ["trim"] = true };
            options["dataLabels"] = new JsonObject { ["enabled"] = false };
            // With one series the legend is hidden, so a chart with a single series shows no
            // legend.
            options["legend"] = new JsonObject { ["show"] = Series.Count > 1 };

            // Horizontal is only read here. Both columnWidth and barHeight are set, so the bars
            // have a size whichever orientation Horizontal selects.
            if (Type == AnalyticsChartType.Bar)
            {
                options["plotOptions"] = new JsonObject
                {
                    ["bar"] = new JsonObject
                    {
                        ["horizontal"] = Horizontal,
                        ["borderRadius"] = 4,
                        ["borderRadiusApplication"] = "end",
                        ["columnWidth"] = "55%",
                        ["barHeight"] = "62%",
                    },
                };
            }
            else
            {
                // Line charts draw a width-3 stroke and area charts a width-2 stroke, both
                // smoothed with round caps.
                options["stroke"] = new JsonObject
                {
                    ["curve"] = "smooth",
                    ["width"] = Type == AnalyticsChartType.Area ? 2 : 3,
                    ["lineCap"] = "round",
                };

                // The gradient fades the fill from 0.35 opacity at the line to 0.03 by the 90%
                // stop, and holds that value to the bottom.
                if (Type == AnalyticsChartType.Area)
                {
                    // Soft gradient under the area line.
                    options["fill"] = new JsonObject
                    {
                        ["type"] = "gradient",
                        ["gradient"] = new JsonObject
                        {
                            ["shadeIntensity"] = 1,
                            ["opacityFrom"] = 0.35,
                            ["opacityTo"] = 0.03,
                            ["stops"] = new JsonArray { 0, 90, 100 },
                        },
                    };
                }

                // The accessible reports' createChart() turns markers OFF for line/area — the
                // trend curve is the read, not each (often coincident) point.
                options["markers"] = new JsonObject
                {
                    ["size"] = 0,
                    ["hover"] = new JsonObject { ["size"] = 5 },
                };
            }
        }

        // Only donut and line/area/bar charts reach this point, because heatmaps return earlier
        // with identical serializer settings. A change to the output format has to be made in both
        // places.
        return options.ToJsonString(new JsonSerializerOptions { WriteIndented = false });
    }
}
