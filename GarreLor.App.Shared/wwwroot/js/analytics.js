// window.garrelorAnalytics: the client analytics queue. Components record events by kind with a
// small payload; events are turned into the AnalyticsEventDto wire shape, batched with the session
// fields the bootstrapper wrote into <meta name="os-analytics-*"> tags, and handed to the .NET
// sink (NativeAnalyticsBeaconSink.SubmitAnalyticsBatch) once attachNativeSink gave one. Until then
// they wait in the queue.
// window.garreLorEngagedView: reports once per armed story that the reader really engaged.
(function () {
    const maxBatch = 50;      // NativeAnalyticsBeaconSink.MaxEventsPerBatch
    const maxQueue = 500;
    const flushDelayMs = 5000;
    const queue = [];
    let sink = null;
    let flushTimer = 0;
    let flushing = false;

    function meta(name) {
        const m = document.querySelector('meta[name="' + name + '"]');
        return m ? m.getAttribute("content") : null;
    }

    function num(v) {
        const n = typeof v === "string" ? Number(v) : v;
        return typeof n === "number" && isFinite(n) ? Math.round(n) : null;
    }

    // Maps the payload shapes the components send ({ storyId | story_id | id, chapterId, page,
    // dwellMs | durationMs, wordCount, metaJson | propertiesJson, ... }) onto AnalyticsEventDto.
    function toEvent(kind, payload) {
        const p = payload && typeof payload === "object" ? payload : {};
        const known = ["storyId", "story_id", "id", "storyVersionId", "chapterId", "categoryId", "page", "pageNumber",
            "durationMs", "dwellMs", "scrollDepthPct", "wordCount", "metaJson", "propertiesJson"];
        let metadata = p.metaJson ?? p.propertiesJson ?? null;
        if (metadata === null) {
            const rest = {};
            for (const k of Object.keys(p)) if (!known.includes(k)) rest[k] = p[k];
            if (Object.keys(rest).length > 0) metadata = JSON.stringify(rest);
        }
        return {
            eventKind: String(kind || ""),
            storyId: num(p.storyId ?? p.story_id ?? p.id),
            storyVersionId: num(p.storyVersionId),
            chapterId: num(p.chapterId),
            categoryId: num(p.categoryId),
            pageNumber: num(p.pageNumber ?? p.page),
            durationMs: num(p.durationMs ?? p.dwellMs),
            scrollDepthPct: num(p.scrollDepthPct),
            wordCount: num(p.wordCount),
            metadata: metadata,
        };
    }

    function enqueue(event) {
        queue.push(event);
        if (queue.length > maxQueue) queue.splice(0, queue.length - maxQueue);
        scheduleFlush(queue.length >= maxBatch ? 0 : flushDelayMs);
    }

    function scheduleFlush(delay) {
        if (!sink) return;
        if (flushTimer) {
            if (delay > 0) return;
            clearTimeout(flushTimer);
        }
        flushTimer = setTimeout(flush, delay);
    }

    async function flush() {
        flushTimer = 0;
        const sessionToken = meta("os-analytics-session");
        if (!sink || flushing || queue.length === 0 || !sessionToken) return;
        flushing = true;
        try {
            while (sink && queue.length > 0) {
                const events = queue.splice(0, maxBatch);
                const batch = {
                    sessionToken: sessionToken,
                    events: events,
                    userAgent: navigator.userAgent,
                    locale: navigator.language || null,
                    deviceClass: meta("os-analytics-device-class"),
                    channel: meta("os-analytics-channel"),
                    fingerprintHash: meta("os-analytics-fingerprint"),
                    trafficSource: document.referrer ? "referral" : "direct",
                    isClientOriginated: true,
                };
                let ok = false;
                try { ok = await sink.invokeMethodAsync("SubmitAnalyticsBatch", JSON.stringify(batch)); }
                catch { ok = false; }
                if (!ok) break; // the sink dropped or refused the batch: it is not resent
            }
        } finally {
            flushing = false;
        }
    }

    document.addEventListener("visibilitychange", () => {
        if (document.visibilityState === "hidden") flush();
    });

    window.garrelorAnalytics = {
        recordEvent: (kind, payload) => enqueue(toEvent(kind, payload)),
        recordEvents: (kind, items) => {
            for (const item of items || []) enqueue(toEvent(kind, item));
        },
        attachNativeSink: (dotnetRef) => {
            sink = dotnetRef;
            scheduleFlush(0);
        },
        flush: flush,
        // Records a heartbeat every 15 s while the page is visible; the returned handle's stop()
        // ends it.
        startDwellHeartbeat: (payload) => {
            const intervalMs = 15000;
            const timer = setInterval(() => {
                if (document.visibilityState !== "visible") return;
                enqueue(toEvent("dwell_heartbeat", Object.assign({}, payload, { durationMs: intervalMs })));
            }, intervalMs);
            return { stop: () => clearInterval(timer) };
        },
    };

    // Engaged view: ten seconds of visible time on the page, or a scroll / key / pointer action
    // after the first two seconds, counts once per armed story.
    let engaged = null;
    function disarmEngaged() {
        if (!engaged) return;
        clearInterval(engaged.timer);
        for (const t of ["scroll", "keydown", "pointerdown", "wheel", "touchstart"]) {
            window.removeEventListener(t, engaged.onAction, true);
        }
        engaged = null;
    }
    window.garreLorEngagedView = {
        arm: (dotnetRef, storyId) => {
            disarmEngaged();
            const armedAt = Date.now();
            let visibleMs = 0;
            const state = {};
            const report = () => {
                disarmEngaged();
                dotnetRef.invokeMethodAsync("OnEngagedViewFromJs", storyId).catch(() => { /* circuit gone */ });
            };
            state.onAction = () => { if (Date.now() - armedAt >= 2000) report(); };
            state.timer = setInterval(() => {
                if (document.visibilityState === "visible") visibleMs += 500;
                if (visibleMs >= 10000) report();
            }, 500);
            for (const t of ["scroll", "keydown", "pointerdown", "wheel", "touchstart"]) {
                window.addEventListener(t, state.onAction, { capture: true, passive: true });
            }
            engaged = state;
        },
        disarm: disarmEngaged,
    };
})();
