using System.Collections.Generic;

namespace GarreLor.App.Shared.Services;

/// <summary>
/// One open-source project acknowledged on the in-app Open Source page.
/// Plain data (not localised): the URLs + license names are proper nouns.
/// </summary>
/// <param name="Name">The open-source project / project family shown as
/// the card title.</param>
/// <param name="Url">The project's homepage / repository URL.</param>
/// <param name="License">The SPDX-style license identifier, shown as a badge.</param>
public sealed record OssCredit(string Name, string Url, string License);

/// <summary>
/// The single source of truth for the in-app Open Source credits page.
/// </summary>
public static class OpenSourceCredits
{
    /// <summary>
    /// Display order on the credits page follows this list.
    /// </summary>
    public static readonly IReadOnlyList<OssCredit> All =
    [
        new(".NET, ASP.NET Core, EF Core, Blazor & .NET MAUI", "https://github.com/dotnet", "MIT"),
        new("Polly", "https://github.com/App-vNext/Polly", "BSD-3-Clause"),
        new("Sentry SDK for .NET", "https://github.com/getsentry/sentry-dotnet", "MIT"),
        new("Azure SDK for .NET", "https://github.com/Azure/azure-sdk-for-net", "MIT"),
        new("YamlDotNet", "https://github.com/aaubry/YamlDotNet", "MIT"),
        new("NLayer", "https://github.com/naudio/NLayer", "MIT"),
        new("ApexCharts", "https://github.com/apexcharts/apexcharts.js", "MIT"),
        new("Auth0 SDKs for .NET", "https://github.com/auth0/auth0.net", "MIT"),
    ];
}
