// window.garreLorCulture: the browser side of CultureService and LocaleCapture. The chosen culture
// lives in localStorage (a reload then re-initialises every component with it); without a stored
// choice the browser's language is reported. The "locale synced" flag stops LocaleCapture from
// uploading time zone and language more than once.
(function () {
    const cultureKey = "garrelor.culture";
    const syncedKey = "garrelor.localeSynced";

    function read(key) {
        try { return window.localStorage.getItem(key); } catch { return null; }
    }

    function write(key, value) {
        try { window.localStorage.setItem(key, value); } catch { /* storage unavailable */ }
    }

    window.garreLorCulture = {
        getCulture: () => read(cultureKey) || navigator.language || "en-US",
        setCulture: (culture) => write(cultureKey, culture),
        reload: () => window.location.reload(),
        getTimeZone: () => Intl.DateTimeFormat().resolvedOptions().timeZone || "",
        isLocaleSynced: () => read(syncedKey) === "1",
        markLocaleSynced: () => write(syncedKey, "1"),
    };
})();
