// Interstitial ad watchdog and focus handling. arm(dotnetRef, root, closeButton, backdrop,
// remainingSeconds, hardCeilingSeconds): keeps keyboard focus inside the modal, and calls
// NotifyClientForceClosedAsync when the skip countdown has run out but the close button is still
// disabled (the server-side countdown stalled) or when the modal has been up past the hard
// ceiling. disarm() undoes all of it.
let armed = null;

export function arm(dotnetRef, root, closeButton, backdrop, remainingSeconds, hardCeilingSeconds) {
    disarm();
    const notify = () => {
        disarm();
        dotnetRef.invokeMethodAsync("NotifyClientForceClosedAsync").catch(() => { /* circuit gone */ });
    };
    const previousFocus = document.activeElement;
    const stalled = setTimeout(() => {
        if (closeButton && closeButton.disabled) notify();
    }, (Math.max(0, remainingSeconds) + 2) * 1000);
    const ceiling = setTimeout(notify, Math.max(1, hardCeilingSeconds) * 1000);
    const onKey = (e) => {
        if (e.key !== "Tab" || !root) return;
        const focusable = Array.from(root.querySelectorAll('a[href], button:not([disabled]), [tabindex]:not([tabindex="-1"])'));
        if (focusable.length === 0) { e.preventDefault(); return; }
        const first = focusable[0], last = focusable[focusable.length - 1];
        if (e.shiftKey && document.activeElement === first) { e.preventDefault(); last.focus(); }
        else if (!e.shiftKey && document.activeElement === last) { e.preventDefault(); first.focus(); }
    };
    document.addEventListener("keydown", onKey, true);
    if (root) {
        if (!root.hasAttribute("tabindex")) root.setAttribute("tabindex", "-1");
        root.focus();
    }
    armed = { stalled, ceiling, onKey, previousFocus };
}

export function disarm() {
    if (!armed) return;
    clearTimeout(armed.stalled);
    clearTimeout(armed.ceiling);
    document.removeEventListener("keydown", armed.onKey, true);
    if (armed.previousFocus && armed.previousFocus.focus && armed.previousFocus.isConnected) armed.previousFocus.focus();
    armed = null;
}
