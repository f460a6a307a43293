// window.garreLorTheme: the browser side of ThemeService / MauiThemeService. Blazor does not own
// <html>, so the theme id and mode are written here as data-theme / data-theme-mode (and the
// resolved light/dark as data-theme-resolved and color-scheme). The choice lives in localStorage;
// without one, the seasonal default (if set) or "default" applies. Every call answers the snapshot
// { theme, mode, resolvedMode } that the C# side mirrors.
(function () {
    const themeKey = "os-theme";
    const modeKey = "os-theme-mode";
    const modes = ["light", "dark", "system"];
    const media = window.matchMedia ? window.matchMedia("(prefers-color-scheme: dark)") : null;
    let seasonalDefault = null;

    function read(key) {
        try { return window.localStorage.getItem(key); } catch { return null; }
    }

    function write(key, value) {
        try { window.localStorage.setItem(key, value); } catch { /* storage unavailable */ }
    }

    function storedTheme() {
        return read(themeKey) || seasonalDefault || "default";
    }

    function storedMode() {
        const mode = (read(modeKey) || "system").toLowerCase();
        return modes.includes(mode) ? mode : "system";
    }

    function resolve(mode) {
        if (mode === "light" || mode === "dark") return mode;
        return media && media.matches ? "dark" : "light";
    }

    function apply(theme, mode) {
        const root = document.documentElement;
        const resolvedMode = resolve(mode);
        root.setAttribute("data-theme", theme);
        root.setAttribute("data-theme-mode", mode);
        root.setAttribute("data-theme-resolved", resolvedMode);
        root.style.colorScheme = resolvedMode;
        return { theme, mode, resolvedMode };
    }

    function current() {
        return apply(storedTheme(), storedMode());
    }

    // A system-mode user follows the OS switch between light and dark.
    if (media) {
        const onChange = () => { if (storedMode() === "system") current(); };
        if (media.addEventListener) media.addEventListener("change", onChange);
        else if (media.addListener) media.addListener(onChange);
    }

    window.garreLorTheme = {
        initTheme: () => current(),
        getCurrent: () => current(),
        setTheme: (theme, mode) => {
            const m = modes.includes((mode || "").toLowerCase()) ? mode.toLowerCase() : "system";
            write(themeKey, theme || "default");
            write(modeKey, m);
            return apply(theme || "default", m);
        },
        setSeasonalDefault: (themeId) => {
            seasonalDefault = themeId || null;
            return current();
        },
    };

    // Boot snapshot: the theme applied before Blazor starts, for ThemeService's fallback.
    const boot = current();
    window.__osThemeBootSnapshot = () => boot;
})();
