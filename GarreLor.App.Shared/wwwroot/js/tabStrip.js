// Analytics tab strips: scrolls the active tab of a horizontally scrolling strip into view.
export function scrollActiveIntoView(strip, activeSelector) {
    if (!strip) return;
    const active = strip.querySelector(activeSelector);
    if (!active) return;
    const s = strip.getBoundingClientRect();
    const a = active.getBoundingClientRect();
    if (a.left < s.left || a.right > s.right) {
        strip.scrollTo({ left: strip.scrollLeft + (a.left - s.left) - (s.width - a.width) / 2, behavior: "smooth" });
    }
}
