/*
 * Hosts the Blazor UI, places a native anchored ad banner into its slot when the ad bridge can
 * build one, and attaches WinUI input handling once the web view initialises.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using GarreLor.App.Services;
using GarreLor.App.Shared;
using Sentry;

namespace GarreLor.App;

public partial class MainPage : ContentPage
{
    public MainPage()
    {
        InitializeComponent();
        // The anchored banner is attached at the page level, below the
        // BlazorWebView, so it renders as a native view.
        MountAnchoredAdBanner();
        blazorWebView.BlazorWebViewInitialized += OnBlazorWebViewInitialized;
    }

    private void MountAnchoredAdBanner()
    {
        try
        {
            // A missing bridge or null banner leaves the slot untouched, and any exception is sent
            // to Sentry and swallowed so the page still loads.
            var bridge = IPlatformApplication.Current?.Services?.GetService<MauiAdMobBridge>();
            if (bridge?.CreateAnchoredBannerView() is { } banner)
                anchoredAdSlot.Content = banner;
        }
        catch (Exception ex)
        {
            SentrySdk.CaptureException(ex);
        }
    }

    private static void OnBlazorWebViewInitialized(object? sender, Microsoft.AspNetCore.Components.WebView.BlazorWebViewInitializedEventArgs e)
    {
        WinUI.WindowsWebViewInput.Attach(e.WebView);
    }
}
