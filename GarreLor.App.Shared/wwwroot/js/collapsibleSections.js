// Collapsible sections (<details data-os-collapsible="id">): remembers each section's open state
// for the session and restores it, so a section the reader closed stays closed on return.
const prefix = "garrelor.collapsible.";
const wired = new WeakSet();

export function apply() {
    document.querySelectorAll("details[data-os-collapsible]").forEach(details => {
        if (wired.has(details)) return;
        wired.add(details);
        const key = prefix + location.pathname + "#" + details.getAttribute("data-os-collapsible");
        let stored = null;
        try { stored = sessionStorage.getItem(key); } catch { /* storage unavailable */ }
        if (stored === "open") details.open = true;
        else if (stored === "closed") details.open = false;
        details.addEventListener("toggle", () => {
            try { sessionStorage.setItem(key, details.open ? "open" : "closed"); } catch { /* storage unavailable */ }
        });
    });
}
