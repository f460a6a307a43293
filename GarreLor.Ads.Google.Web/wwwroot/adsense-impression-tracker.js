// AdSense impression tracker (AdSenseImpressionInterop). AdSense marks a served slot with
// data-ad-status="filled" on its <ins class="adsbygoogle">; the slots GoogleAdSenseAdService
// renders carry data-os-network="Google" and data-os-placement. Each filled slot is reported once
// as ReportImpressionAsync(storyId, placement, slotId); the story comes from the nearest
// [data-story-id] ancestor (0 when the slot is outside a story).
let state = null;

function selector() {
    return 'ins.adsbygoogle[data-os-network="Google"]';
}

function check(ins) {
    if (!state || state.reported.has(ins) || ins.getAttribute("data-ad-status") !== "filled") return;
    state.reported.add(ins);
    const storyHost = ins.closest("[data-story-id]");
    const storyId = storyHost ? parseInt(storyHost.getAttribute("data-story-id"), 10) || 0 : 0;
    const placement = ins.getAttribute("data-os-placement") || "";
    const slotId = ins.getAttribute("data-ad-slot");
    state.ref.invokeMethodAsync("ReportImpressionAsync", storyId, placement, slotId || null).catch(() => { /* circuit gone */ });
}

export function init(dotnetRef) {
    dispose();
    state = { ref: dotnetRef, reported: new WeakSet(), observer: null };
    state.observer = new MutationObserver(mutations => {
        for (const m of mutations) {
            if (m.type === "attributes" && m.target.matches && m.target.matches(selector())) check(m.target);
            for (const node of m.addedNodes || []) {
                if (node.nodeType !== 1) continue;
                if (node.matches(selector())) check(node);
                node.querySelectorAll && node.querySelectorAll(selector()).forEach(check);
            }
        }
    });
    state.observer.observe(document.body, { subtree: true, childList: true, attributes: true, attributeFilter: ["data-ad-status"] });
    document.querySelectorAll(selector()).forEach(check);
}

export function dispose() {
    if (!state) return;
    state.observer.disconnect();
    state = null;
}
