// Onboarding tour: finds anchors by data-testid, measures them for the coach mark and reports
// layout changes (scroll, resize, DOM changes) as OnAnchorMoved, at most once per frame.
let watcher = null;

function anchor(testId) {
    return document.querySelector('[data-testid="' + CSS.escape(testId) + '"]');
}

export function measure(testId) {
    const el = anchor(testId);
    if (!el) return null;
    const r = el.getBoundingClientRect();
    if (r.width === 0 && r.height === 0) return null;
    return { x: r.left, y: r.top, width: r.width, height: r.height, viewportWidth: window.innerWidth, viewportHeight: window.innerHeight };
}

export function scrollIntoView(testId) {
    const el = anchor(testId);
    if (!el) return;
    const r = el.getBoundingClientRect();
    if (r.top < 0 || r.bottom > window.innerHeight) el.scrollIntoView({ block: "center", behavior: "auto" });
}

export function observe(dotnetRef) {
    dispose();
    let queued = false;
    const notify = () => {
        if (queued) return;
        queued = true;
        requestAnimationFrame(() => {
            queued = false;
            dotnetRef.invokeMethodAsync("OnAnchorMoved").catch(() => { /* circuit gone */ });
        });
    };
    const mo = new MutationObserver(notify);
    mo.observe(document.body, { childList: true, subtree: true, attributes: true, attributeFilter: ["class", "style", "hidden"] });
    window.addEventListener("resize", notify);
    window.addEventListener("scroll", notify, { passive: true, capture: true });
    watcher = { notify, mo };
}

export function dispose() {
    if (!watcher) return;
    watcher.mo.disconnect();
    window.removeEventListener("resize", watcher.notify);
    window.removeEventListener("scroll", watcher.notify, { capture: true });
    watcher = null;
}
