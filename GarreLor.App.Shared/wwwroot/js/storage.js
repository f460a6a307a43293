// Small browser-storage helpers the services and pages call by global name. Each keeps one
// value (or one value per id) in localStorage under a "garrelor." key:
//   garreLorAnonId            - the anonymous reader id (created on first ask)
//   garreLorAiFilter          - the "hide AI content" switch (also mirrored on <html>)
//   garreLorAnonProgress      - AnonymousReadingProgressStore's JSON blob
//   garreLorPendingProgress   - tells ReadingProgressService when the page is hidden or back online
//   garreLorReaderSettings    - ReaderSettingsService's JSON blob
//   garreLorDraftAutosave     - the story editor's local snapshot per draft
//   garreLorCoverDesignerDraft- the cover designer's local snapshot per story
//   garreLorAuthorsNameOrder  - the authors list's "first"/"last" name order
(function () {
    function read(key) {
        try { return window.localStorage.getItem(key); } catch { return null; }
    }

    function write(key, value) {
        try { window.localStorage.setItem(key, value); return true; } catch { return false; }
    }

    function remove(key) {
        try { window.localStorage.removeItem(key); } catch { /* storage unavailable */ }
    }

    function newId() {
        if (window.crypto && typeof window.crypto.randomUUID === "function") return window.crypto.randomUUID();
        const bytes = new Uint8Array(16);
        window.crypto.getRandomValues(bytes);
        bytes[6] = (bytes[6] & 0x0f) | 0x40;
        bytes[8] = (bytes[8] & 0x3f) | 0x80;
        const hex = Array.from(bytes, b => b.toString(16).padStart(2, "0")).join("");
        return `${hex.slice(0, 8)}-${hex.slice(8, 12)}-${hex.slice(12, 16)}-${hex.slice(16, 20)}-${hex.slice(20)}`;
    }

    const anonIdKey = "garrelor.anonId";
    window.garreLorAnonId = {
        getOrCreate: () => {
            let id = read(anonIdKey);
            if (!id) {
                id = newId();
                if (!write(anonIdKey, id)) return null;
            }
            return id;
        },
    };

    const aiKey = "garrelor.hideAiContent";
    function applyAiFilter(hide) {
        document.documentElement.setAttribute("data-hide-ai-content", hide ? "true" : "false");
        return { hideAiContent: hide };
    }
    window.garreLorAiFilter = {
        initState: () => applyAiFilter(read(aiKey) === "true"),
        setState: (hide) => {
            write(aiKey, hide ? "true" : "false");
            return applyAiFilter(!!hide);
        },
    };

    const anonProgressKey = "garrelor.anonProgress";
    window.garreLorAnonProgress = {
        load: () => read(anonProgressKey),
        save: (json) => {
            if (!write(anonProgressKey, json)) throw new Error("Anonymous reading progress could not be stored.");
        },
        clear: () => remove(anonProgressKey),
    };

    // The pending progress queue itself lives in localStorage ("garrelor.pendingProgress", written
    // by PendingProgressWriteQueue); this only tells .NET when to drain it: when the page is hidden
    // (the reader may be leaving) and when the browser comes back online.
    let progressRef = null;
    function notifyProgress() {
        if (!progressRef) return;
        progressRef.invokeMethodAsync("OnVisibilityChangedAsync").catch(() => { /* circuit gone */ });
    }
    function onVisibility() {
        if (document.visibilityState === "hidden") notifyProgress();
    }
    window.garreLorPendingProgress = {
        bindVisibility: (dotnetRef) => {
            window.garreLorPendingProgress.unbindVisibility();
            progressRef = dotnetRef;
            document.addEventListener("visibilitychange", onVisibility);
            window.addEventListener("pagehide", notifyProgress);
            window.addEventListener("online", notifyProgress);
        },
        unbindVisibility: () => {
            document.removeEventListener("visibilitychange", onVisibility);
            window.removeEventListener("pagehide", notifyProgress);
            window.removeEventListener("online", notifyProgress);
            progressRef = null;
        },
    };

    const readerSettingsKey = "garrelor.readerSettings";
    window.garreLorReaderSettings = {
        load: () => read(readerSettingsKey),
        save: (json) => { write(readerSettingsKey, json); },
    };

    const draftKey = (id) => "garrelor.draftAutosave." + id;
    window.garreLorDraftAutosave = {
        load: (draftId) => read(draftKey(draftId)),
        save: (draftId, snapshotJson) => {
            // A refused write (quota, storage policy) is reported to the caller as an error.
            if (!write(draftKey(draftId), snapshotJson)) throw new Error("Draft snapshot could not be stored.");
        },
        clear: (draftId) => remove(draftKey(draftId)),
    };

    const coverKey = (id) => "garrelor.coverDesignerDraft." + id;
    window.garreLorCoverDesignerDraft = {
        load: (storyId) => read(coverKey(storyId)),
        save: (storyId, documentJson) => write(coverKey(storyId), documentJson),
        clear: (storyId) => remove(coverKey(storyId)),
    };

    const nameOrderKey = "garrelor.authorsNameOrder";
    window.garreLorAuthorsNameOrder = {
        get: () => read(nameOrderKey),
        set: (order) => { write(nameOrderKey, order); },
    };
})();
