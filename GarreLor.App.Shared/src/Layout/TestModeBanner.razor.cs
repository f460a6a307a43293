using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs;
using GarreLor.Shared.DTOs.Ads;

namespace GarreLor.App.Shared.Layout;

/// <summary>
/// Strip under the top header telling that ads on this platform run in test mode
/// (<see cref="AdsRuntimeConfigDto"/> per-platform TestMode flags). The runtime flag
/// <see cref="RuntimeFlagsSnapshotDto.TestModeBannerEnabled"/> hides it; with no flag
/// snapshot the flag's default (on) applies.
/// </summary>
public class TestModeBanner : ComponentBase
{
    [Inject] private IAdsRuntimeConfigState AdsConfig { get; set; } = default!;
    [Inject] private IRuntimeFlagsSnapshotProvider Flags { get; set; } = default!;
    [Inject] private IPlatformInfoService Platform { get; set; } = default!;
    [Inject] private IFormFactor FormFactor { get; set; } = default!;
    [Inject] private IStringLocalizer<TestModeResource> L { get; set; } = default!;

    private bool _testMode;

    protected override async Task OnInitializedAsync()
    {
        var config = await AdsConfig.GetAsync();
        _testMode = IsTestMode(config, FormFactor.GetFormFactor() == "Web" ? "web" : Platform.CurrentPlatform);
    }

    /// <summary>The TestMode flag of the given platform key ("web" or a "maui-*" key).</summary>
    internal static bool IsTestMode(AdsRuntimeConfigDto config, string platform) => platform switch
    {
        "web" => config.WebTestMode,
        "maui-android" => config.AndroidTestMode,
        "maui-ios" or "maui-ipados" => config.IosTestMode,
        "maui-macos" => config.MacTestMode,
        "maui-windows" => config.WindowsTestMode,
        _ => false,
    };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!_testMode || !(Flags.Current?.TestModeBannerEnabled ?? true))
        {
            return;
        }

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "test-mode-banner");
        builder.AddAttribute(2, "role", "status");
        builder.AddAttribute(3, "data-testid", "test-mode-banner");
        builder.AddContent(4, L["TestMode_Banner"]);
        builder.CloseElement();
    }
}
