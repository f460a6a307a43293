// Home hero carousel: attach(track, intervalMs) shows one .hero-carousel__slide at a time by
// scrolling the track, keeps the dots' is-active class in step, and advances on its own every
// intervalMs while the pointer is not over it and the page is visible. Returns { goTo, dispose }.
export function attach(track, intervalMs) {
    const root = track.closest(".hero-carousel") || track.parentElement;
    const slides = () => Array.from(track.querySelectorAll(".hero-carousel__slide"));
    const reduced = window.matchMedia && window.matchMedia("(prefers-reduced-motion: reduce)").matches;
    let index = 0;
    let hovering = false;

    function markDots() {
        const dots = root ? root.querySelectorAll(".hero-carousel__dot") : [];
        dots.forEach(d => {
            const active = Number(d.getAttribute("data-index")) === index;
            d.classList.toggle("is-active", active);
            d.setAttribute("aria-selected", active ? "true" : "false");
        });
    }

    function goTo(i) {
        const list = slides();
        if (list.length === 0) return;
        index = ((i % list.length) + list.length) % list.length;
        track.scrollTo({ left: list[index].offsetLeft - track.offsetLeft, behavior: reduced ? "auto" : "smooth" });
        markDots();
    }

    // A swipe or scroll by the user moves the active dot to the slide now in view.
    let scrollTimer = 0;
    function onScroll() {
        clearTimeout(scrollTimer);
        scrollTimer = setTimeout(() => {
            const list = slides();
            if (list.length === 0) return;
            const left = track.scrollLeft;
            let best = 0;
            list.forEach((s, i) => {
                if (Math.abs(s.offsetLeft - track.offsetLeft - left) < Math.abs(list[best].offsetLeft - track.offsetLeft - left)) best = i;
            });
            if (best !== index) { index = best; markDots(); }
        }, 120);
    }
    const onEnter = () => { hovering = true; };
    const onLeave = () => { hovering = false; };
    track.addEventListener("scroll", onScroll, { passive: true });
    track.addEventListener("pointerenter", onEnter);
    track.addEventListener("pointerleave", onLeave);

    const timer = intervalMs > 0 && !reduced
        ? setInterval(() => {
            if (!hovering && document.visibilityState === "visible" && slides().length > 1) goTo(index + 1);
        }, intervalMs)
        : 0;
    markDots();

    return {
        goTo,
        dispose() {
            clearInterval(timer);
            clearTimeout(scrollTimer);
            track.removeEventListener("scroll", onScroll);
            track.removeEventListener("pointerenter", onEnter);
            track.removeEventListener("pointerleave", onLeave);
        },
    };
}
