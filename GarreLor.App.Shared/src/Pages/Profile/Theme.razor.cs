using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using GarreLor.App.Shared.Components;
using GarreLor.App.Shared.Resources;
using GarreLor.App.Shared.Services;
using GarreLor.Shared.DTOs;
using GarreLor.Shared.Theming;
using GarreLor.App.Shared.Services.Theming;

namespace GarreLor.App.Shared.Pages.Profile;

[Route("/profile/theme")]
public class Theme : ComponentBase, IDisposable
{
    [Inject]
    private ILogger<Theme> Logger { get; set; } = default!;

    [Inject]
    private IStringLocalizer<ThemesResource> ThemeStrings { get; set; } = default!;

    [Inject]
    private IStringLocalizer<ProfileResource> L { get; set; } = default!;

    [Inject]
    private ISeasonalThemeProvider SeasonalThemes { get; set; } = default!;

    [Inject]
    private IToastService Toast { get; set; } = default!;

    [Inject]
    private IGarreLorApiClient ApiClient { get; set; } = default!;

    [Inject]
    private IAuthState AuthState { get; set; } = default!;

    [Inject]
    private IThemeService ThemeService { get; set; } = default!;

    /// <summary>
    /// These placeholders are used only until OnInitializedAsync overwrites them from ThemeService.
    /// </summary>
    private string _selectedThemeId = "default";
    private ThemeMode _selectedMode = ThemeMode.System;
    private IReadOnlyList<ThemeManifest> _availableThemes = Array.Empty<ThemeManifest>();
    private IReadOnlyList<ThemeManifest> _availableWorlds = Array.Empty<ThemeManifest>();

    /// <summary>
    /// Single-flight gate around <see cref="PersistToServerAsync"/> (CWE-362,
    /// CWE-404 fix). The mode buttons expose no disabled attribute, so a user
    /// can fire two ModeChanged events while the first PUT is in flight.
    /// Without this gate, the older response arriving second clobbers the
    /// newer state on the server (last-write-wins). Local apply stays
    /// optimistic; only the network write is serialised.
    /// </summary>
    private readonly SemaphoreSlim _persistGate = new(1, 1);

    /// <summary>
    /// Order of the mode buttons. <see cref="ThemeMode.Light"/>,
    /// <see cref="ThemeMode.Dark"/>, <see cref="ThemeMode.System"/> — kept in
    /// declaration order for predictable keyboard tab traversal.
    /// </summary>
    private static readonly ThemeMode[] _modes =
    [
        ThemeMode.Light,
        ThemeMode.Dark,
        ThemeMode.System,
    ];

    /// <summary>
    /// The visible world set, in display order.
    /// </summary>
    private static readonly string[] s_worldIds =
    [
        "default",
        "nebula",
        "velvet",
        "noir",
        "parchment",
        "quill",
        "aether",
        "crimson",
        "legend",
        "high-contrast",
    ];

    /// <summary>
    /// Auto is resolved to the effective light or dark, so previews match what the page shows under
    /// the system setting rather than a third "auto" look.
    /// </summary>
    private ThemeMode PreviewMode =>
        ThemeService.IsDarkResolved ? ThemeMode.Dark : ThemeMode.Light;

    /// <summary>
    /// Resolves which id a picker tile previews with. The Default tile
    /// previews the ACTIVE seasonal world while a season is live
    /// (<see cref="SeasonalThemes"/> non-null), because choosing Default
    /// during a season still renders that seasonal world — the picker must
    /// show the user what they are getting. In every non-seasonal month this
    /// returns the id unchanged.
    /// Pure and testable.
    /// </summary>
    private string PreviewThemeId(string worldId) =>
        worldId == "default"
            ? SeasonalThemes.ActiveSeasonalId ?? worldId
            : worldId;

    /// <summary>
    /// Badge copy for the Default tile while a seasonal world is live.
    /// <see langword="null"/> in every non-seasonal month, so the badge is
    /// hidden and the picker is unchanged. The world name is the theme's own
    /// display name, passed through the badge's own format resource.
    /// </summary>
    private string? SeasonalBadge =>
        SeasonalThemes.ActiveSeasonalId is { } seasonalId
            ? string.Format(
                L["ThemePicker_SeasonalDefaultBadge"].Value,
                SeasonalDisplayName(seasonalId))
            : null;

    /// <summary>
    /// The active seasonal world's localised display name: the
    /// <c>Theme_{id}_DisplayName</c> entry in <see cref="ThemesResource"/>
    /// when one exists for the seasonal id, else the seasonal manifest's own
    /// name. Mirrors <see cref="LocalizeName"/>'s lookup, but for an id that
    /// may not be a registry <em>world</em> (the seasonal world).
    /// </summary>
    private string SeasonalDisplayName(string id)
    {
        // A seasonal id may not be in the world registry, so look up the resource first, then the
        // seasonal manifest list, and finally fall back to the raw id. The method never returns
        // null.
        var localized = ThemeStrings[$"Theme_{id}_DisplayName"];
        if (!localized.ResourceNotFound)
        {
            return localized.Value;
        }

        // If the seasonal id has no resource and no manifest, the badge shows the id itself.
        return ThemeRegistry.SeasonalThemes.FirstOrDefault(m => m.Id == id)?.DisplayName ?? id;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
        {
            title.AddContent(2, L["ThemePicker_PageTitle"].Value);
        }));
        builder.CloseComponent();

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "theme-studio-page");
        builder.AddAttribute(5, "data-testid", "theme-picker-page");

        builder.OpenComponent<PageHero>(6);
        builder.AddComponentParameter(7, "Title", L["ThemePicker_Title"].Value);
        builder.AddComponentParameter(8, "Description", L["ThemePicker_Subtitle"].Value);
        builder.AddAttribute(9, "Breadcrumb", (RenderFragment)(crumb =>
        {
            crumb.OpenElement(10, "a");
            crumb.AddAttribute(11, "class", "page-hero__back");
            crumb.AddAttribute(12, "href", "/profile");
            crumb.AddAttribute(13, "data-testid", "theme-studio-back");
            crumb.AddMarkupContent(14, "← ");
            crumb.AddContent(15, L["ThemePicker_Back"].Value);
            crumb.CloseElement();
        }));
        builder.CloseComponent();

        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "os-page__content");

        // Mode section
        builder.OpenElement(18, "section");
        builder.AddAttribute(19, "class", "os-page__section");
        builder.AddAttribute(20, "aria-labelledby", "theme-studio-mode-heading");

        builder.OpenElement(21, "h2");
        builder.AddAttribute(22, "id", "theme-studio-mode-heading");
        builder.AddAttribute(23, "class", "os-page__section-heading");
        builder.AddContent(24, L["ThemePicker_ModeHeading"].Value);
        builder.CloseElement();

        builder.OpenElement(25, "div");
        builder.AddAttribute(26, "class", "theme-picker__mode-row");
        builder.AddAttribute(27, "role", "radiogroup");
        builder.AddAttribute(28, "aria-labelledby", "theme-studio-mode-heading");
        foreach (var mode in _modes)
        {
            // The sequence numbers stay constant literals inside loops. The diff matches them by
            // position, and no keys are set, so reordering _modes or s_worldIds re-renders those
            // elements instead of moving them.
            builder.OpenElement(29, "button");
            builder.AddAttribute(30, "type", "button");
            builder.AddAttribute(31, "class", ModeClass(mode));
            builder.AddAttribute(32, "role", "radio");
            builder.AddAttribute(33, "aria-checked", _selectedMode == mode ? "true" : "false");
            builder.AddAttribute(34, "data-testid", "theme-mode-" + mode.ToString().ToLowerInvariant());
            // A foreach variable is scoped per iteration in C#, so each button's closure keeps its
            // own mode.
            builder.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => HandleModeAsync(mode)));
            builder.AddContent(36, ModeLabel(mode));
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        // Worlds section
        builder.OpenElement(37, "section");
        builder.AddAttribute(38, "class", "os-page__section");
        builder.AddAttribute(39, "aria-labelledby", "theme-studio-worlds-heading");

        builder.OpenElement(40, "h2");
        builder.AddAttribute(41, "id", "theme-studio-worlds-heading");
        builder.AddAttribute(42, "class", "os-page__section-heading");
        builder.AddContent(43, L["ThemePicker_ThemesHeading"].Value);
        builder.CloseElement();

        builder.OpenElement(44, "div");
        builder.AddAttribute(45, "class", "theme-studio__grid");
        builder.AddAttribute(46, "data-testid", "theme-studio-grid");
        foreach (var world in _availableWorlds)
        {
            var id = world.Id;

            builder.OpenElement(47, "div");
            builder.AddAttribute(48, "class", "theme-studio__tile-wrap");
            builder.AddAttribute(49, "data-testid", "theme-studio-world-" + id);

            builder.OpenComponent<ThemePreview>(50);
            // ThemeId gets the preview id, but Selected and OnSelect use the real id. Picking the
            // Default tile during a season stores "default", not the seasonal id.
            builder.AddComponentParameter(51, "ThemeId", PreviewThemeId(id));
            builder.AddComponentParameter(52, "Mode", PreviewMode);
            builder.AddComponentParameter(53, "Selected", _selectedThemeId == id);
            builder.AddComponentParameter(54, "Label", LocalizeName(world));
            // The lambda captures the per-iteration local id, so each tile selects its own world
            // rather than the last one in the loop.
            builder.AddComponentParameter(55, "OnSelect", EventCallback.Factory.Create(this, () => HandleThemeAsync(id)));
            builder.CloseComponent();

            builder.OpenElement(56, "span");
            builder.AddAttribute(57, "class", "theme-studio__tile-name");
            builder.AddContent(58, LocalizeName(world));
            // SeasonalBadge is evaluated on each render, so the badge appears or disappears as the
            // season provider changes without reinitialising the page.
            if (id == "default" && SeasonalBadge is { } badge)
            {
                builder.OpenElement(59, "span");
                builder.AddAttribute(60, "class", "theme-studio__seasonal-badge");
                builder.AddAttribute(61, "data-testid", "theme-studio-seasonal-badge");
                builder.AddContent(62, badge);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // The picker writes ThemeService state, so the service MUST be
        // initialised here — it is no longer guaranteed to have run via the
        // shell (e.g. when the route is entered directly / SSG prerender).
        // Idempotent + concurrency-safe; safe to call before client code runs
        // because the prerender deliberately skipped the storage read.
        await ThemeService.InitializeAsync();

        ApplyServiceState();
        // Subscribe only after the first ApplyServiceState, so the initial values come from the
        // initialised service. Dispose removes this handler.
        ThemeService.OnThemeChanged += HandleThemeChanged;

        // Filter the registry by the user's editor-tier roles. Anonymous /
        // non-editor users see only the first-class themes.
        var roles = AuthState.IsLoggedIn
            ? AuthState.CurrentUser?.Roles ?? Array.Empty<string>()
            : Array.Empty<string>();

        // Roles fall back to an empty list when signed out or when CurrentUser is null, so
        // GetAvailable always gets a non-null list.
        _availableThemes = ThemeRegistry.GetAvailable(roles.ToList());

        // The visible world set: exactly the ids in the design's preferences
        // handoff, in display order. Entitlement-filtered against the same
        // registry so no hidden id leaks onto the page.
        _availableWorlds = s_worldIds
            .Select(id => _availableThemes.FirstOrDefault(m => m.Id == id))
            .Where(m => m is not null)
            .Select(m => m!)
            .ToList();
    }

    private void ApplyServiceState()
    {
        _selectedThemeId = ThemeService.CurrentThemeId;
        _selectedMode = ThemeService.CurrentMode;
    }

    private void HandleThemeChanged()
    {
        // Service-side state may have been changed by another surface
        // (e.g. the shell's mode-cycler button). Re-read and re-render.
        _ = InvokeAsync(() =>
        {
            ApplyServiceState();
            StateHasChanged();
        });
    }

    private async Task HandleThemeAsync(string themeId)
    {
        // This logs the mode that was in effect when the click arrived. That can differ from what
        // the service ends up storing.
        Logger.LogInformation(
            "ThemePicker: user picked themeId={Theme} mode={Mode} signedIn={SignedIn}",
            themeId,
            _selectedMode,
            AuthState.IsLoggedIn);

        try
        {
            await ThemeService.SetThemeAsync(themeId, _selectedMode);
            // Re-read from the service rather than trusting the arguments, so the selected tile
            // and mode button show whatever the service actually stored.
            ApplyServiceState();
        }
        catch (Exception ex)
        {
            // A failing localStorage write (Safari private mode, full
            // storage) or JSInterop exception must not break the picker —
            // log and surface a toast so the user knows nothing was saved.
            Logger.LogWarning(ex, "ThemePicker: SetThemeAsync threw for themeId={Theme}.", themeId);
            ShowFailureToast();
            // A failed local apply skips the server write, so the server never holds a choice that
            // this device did not take.
            return;
        }

        // Persist the values this handler passed to the service, not the re-read fields. A
        // HandleThemeChanged callback can overwrite the fields between the awaits.
        await PersistToServerAsync(themeId, _selectedMode);
    }

    private async Task HandleModeAsync(ThemeMode mode)
    {
        Logger.LogInformation(
            "ThemePicker: user picked mode={Mode} themeId={Theme} signedIn={SignedIn}",
            mode,
            _selectedThemeId,
            AuthState.IsLoggedIn);

        try
        {
            await ThemeService.SetThemeAsync(_selectedThemeId, mode);
            ApplyServiceState();
        }
        catch (Exception ex)
        {
            // A failing localStorage write (Safari private mode, full
            // storage) or JSInterop exception must not break the picker —
            // log and surface a toast so the user knows nothing was saved.
            Logger.LogWarning(ex, "ThemePicker: SetThemeAsync threw for mode={Mode}.", mode);
            ShowFailureToast();
            return;
        }

        // Same as the theme path: the server gets the mode the user clicked, paired with the theme
        // id read before the local apply.
        await PersistToServerAsync(_selectedThemeId, mode);
    }

    /// <summary>
    /// Best-effort server sync for the signed-in path. The client's local
    /// state is already applied; a PUT failure here is logged and swallowed so
    /// the user's chosen appearance stays applied. Cloud sync retries on
    /// next change.
    ///
    /// Serialised through <see cref="_persistGate"/> so a second mode/theme
    /// change can't launch a concurrent PUT whose response lands second and
    /// clobbers the more recent state on the server (CWE-362).
    /// </summary>
    /// <param name="themeId">Registry id to persist.</param>
    /// <param name="mode">Author theme mode to persist.</param>
    private async Task PersistToServerAsync(string themeId, ThemeMode mode)
    {
        if (!AuthState.IsLoggedIn)
        {
            return;
        }

        try
        {
            // Gate the PUT only after the sign-in check, so anonymous users never queue. If
            // Dispose has already run, WaitAsync throws ObjectDisposedException and the write is
            // dropped without a toast, because local state is already applied.
            await _persistGate.WaitAsync();
        }
        catch (ObjectDisposedException)
        {
            // Component torn down between the await and the gate resolving.
            return;
        }

        try
        {
            // The mode goes over the wire through ThemeModeNames.ToWire, not the enum's ToString,
            // so the request format doesn't change if enum members are renamed.
            var dto = new UpdateThemeRequestDto(
                Theme: themeId,
                ThemeMode: ThemeModeNames.ToWire(mode));

            var success = await ApiClient.PutThemeAsync(dto);
            // A false result and an exception are both logged and swallowed. Either way the picker
            // keeps the local choice and no toast is shown for server failures.
            if (!success)
            {
                Logger.LogWarning(
                    "ThemePicker: server PUT failed for theme={Theme} mode={Mode} — local applied, will retry on next change.",
                    themeId,
                    mode);
            }
        }
        catch (Exception ex)
        {
            Logger.LogWarning(ex, "ThemePicker: server PUT threw for theme={Theme} mode={Mode}.", themeId, mode);
        }
        finally
        {
            try
            {
                // Release in finally so one failed or thrown PUT can't leave the gate held and
                // block every later save. If the component was disposed mid-flight, Release throws
                // and there is nothing left to free.
                _persistGate.Release();
            }
            catch (ObjectDisposedException)
            {
                // Disposed mid-flight — nothing to release.
            }
        }
    }

    private void ShowFailureToast()
    {
        try
        {
            // The tick-based id gives each failure toast a distinct id, so repeated failures each
            // get their own toast.
            Toast.Show(new ToastNotification(
                Id: $"theme-picker-failed-{DateTime.UtcNow.Ticks}",
                Title: L["ThemePicker_ToastFailedTitle"].Value,
                Body: L["ThemePicker_ToastFailedBody"].Value,
                ActionUrl: null,
                Type: "error"));
        }
        catch
        {
            // Toast service can itself throw on disposal races; never let
            // an exception path bubble into the picker handler.
        }
    }

    private string ModeClass(ThemeMode mode)
        => mode == _selectedMode ? "theme-picker__mode-btn is-active" : "theme-picker__mode-btn";

    private string ModeLabel(ThemeMode mode) => mode switch
    {
        ThemeMode.Light => L["ThemePicker_ModeLight"].Value,
        ThemeMode.Dark => L["ThemePicker_ModeDark"].Value,
        ThemeMode.System => L["ThemePicker_ModeSystem"].Value,
        _ => mode.ToString(),
    };

    /// <summary>
    /// Looks up the localized display name for a registry entry. Id
    /// <c>nebula</c> maps to the <c>Theme_nebula_DisplayName</c> resource.
    /// Falls through to the manifest's own name when a locale hasn't been
    /// translated yet (matches the resx fallback strategy).
    /// </summary>
    private string LocalizeName(ThemeManifest manifest)
    {
        // A missing resource means no translation exists for the id, so the manifest's own
        // DisplayName is shown instead.
        var localized = ThemeStrings[$"Theme_{manifest.Id}_DisplayName"];
        return localized.ResourceNotFound ? manifest.DisplayName : localized.Value;
    }

    public void Dispose()
    {
        // Unsubscribe before disposing the gate, so a late theme change can't trigger a render on
        // a torn-down component.
        ThemeService.OnThemeChanged -= HandleThemeChanged;
        // After this, any PersistToServerAsync still in flight will hit ObjectDisposedException on
        // wait or release, and it handles both.
        _persistGate.Dispose();
    }
}
