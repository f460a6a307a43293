// Scrolling and feed helpers called by global name:
//   garreLorLazyRails     - fills home rails when their skeleton nears the viewport
//   garreLorInfiniteScroll- loads the next page when a list's sentinel comes into view
//   garreLorPullToRefresh - the touch pull-down gesture on native form factors
//   garreLorCarousel      - arrows and first-interaction report for Carousel rails
//   garreLorAnimatedBg    - the decorative background canvas of the layout
(function () {
    function call(ref, method, ...args) {
        return ref.invokeMethodAsync(method, ...args).catch(() => { /* circuit gone or component disposed */ });
    }

    // attach(dotnetRef, rootMargin, fallbackMs): observes every [data-rail-token] skeleton that is
    // not filled yet and reports each token once (OnRailVisibleAsync). After fallbackMs any rail
    // that is on screen but was never reported is reported too. Returns a handle with dispose().
    window.garreLorLazyRails = {
        attach: (dotnetRef, rootMargin, fallbackMs) => {
            const reported = new Set();
            const report = (el) => {
                const token = el.getAttribute("data-rail-token");
                if (!token || reported.has(token) || el.getAttribute("data-rail-filled") === "1") return;
                reported.add(token);
                call(dotnetRef, "OnRailVisibleAsync", token);
            };
            const pending = () => Array.from(document.querySelectorAll('[data-rail-token]:not([data-rail-filled="1"])'));
            let observer = null;
            if ("IntersectionObserver" in window) {
                observer = new IntersectionObserver((entries) => {
                    for (const e of entries) {
                        if (e.isIntersecting) { report(e.target); observer.unobserve(e.target); }
                    }
                }, { rootMargin: rootMargin || "0px" });
                for (const el of pending()) observer.observe(el);
            }
            const fallback = setTimeout(() => {
                for (const el of pending()) {
                    const r = el.getBoundingClientRect();
                    if (!observer || (r.top < window.innerHeight + 300 && r.bottom > -300)) report(el);
                }
            }, fallbackMs > 0 ? fallbackMs : 6000);
            return {
                dispose: () => {
                    clearTimeout(fallback);
                    if (observer) observer.disconnect();
                },
            };
        },
    };

    const scrollObservers = new Map();
    window.garreLorInfiniteScroll = {
        attach: (token, sentinel, dotnetRef, rootMargin) => {
            window.garreLorInfiniteScroll.detach(token);
            if (!sentinel || !("IntersectionObserver" in window)) return;
            const observer = new IntersectionObserver((entries) => {
                if (entries.some(e => e.isIntersecting)) call(dotnetRef, "OnSentinelIntersectAsync");
            }, { rootMargin: rootMargin || "0px" });
            observer.observe(sentinel);
            scrollObservers.set(token, observer);
        },
        detach: (token) => {
            const observer = scrollObservers.get(token);
            if (observer) observer.disconnect();
            scrollObservers.delete(token);
        },
        teardown: (token) => window.garreLorInfiniteScroll.detach(token),
        // Rewrites the address bar to the page just loaded without a navigation.
        replacePath: (relativeUrl) => {
            const url = new URL(relativeUrl, document.baseURI);
            window.history.replaceState(window.history.state, "", url.href);
        },
    };

    const pulls = new Map();
    window.garreLorPullToRefresh = {
        attach: (token, host, dotnetRef) => {
            window.garreLorPullToRefresh.teardown(token);
            const threshold = 70;
            const state = { startY: null, distance: 0, busy: false, host };
            state.onStart = (e) => {
                if (state.busy || window.scrollY > 0 || e.touches.length !== 1) return;
                state.startY = e.touches[0].clientY;
                state.distance = 0;
            };
            state.onMove = (e) => {
                if (state.startY === null) return;
                state.distance = Math.max(0, e.touches[0].clientY - state.startY);
                host.style.setProperty("--ptr-pull", Math.min(state.distance, threshold * 1.5) + "px");
                host.classList.toggle("ptr--armed", state.distance >= threshold);
            };
            state.onEnd = () => {
                if (state.startY === null) return;
                const fire = state.distance >= threshold;
                state.startY = null;
                host.classList.remove("ptr--armed");
                host.style.removeProperty("--ptr-pull");
                if (fire) {
                    state.busy = true;
                    host.classList.add("ptr--refreshing");
                    call(dotnetRef, "OnPullToRefreshAsync");
                }
            };
            document.addEventListener("touchstart", state.onStart, { passive: true });
            document.addEventListener("touchmove", state.onMove, { passive: true });
            document.addEventListener("touchend", state.onEnd);
            document.addEventListener("touchcancel", state.onEnd);
            pulls.set(token, state);
        },
        complete: (token) => {
            const state = pulls.get(token);
            if (!state) return;
            state.busy = false;
            state.host.classList.remove("ptr--refreshing");
        },
        teardown: (token) => {
            const state = pulls.get(token);
            if (!state) return;
            document.removeEventListener("touchstart", state.onStart);
            document.removeEventListener("touchmove", state.onMove);
            document.removeEventListener("touchend", state.onEnd);
            document.removeEventListener("touchcancel", state.onEnd);
            pulls.delete(token);
        },
    };

    // attach(track, dotnetRef): the prev/next arrows beside the track scroll it by most of its
    // width (wrapping at the ends); the first user action reports OnFirstInteraction once.
    window.garreLorCarousel = {
        attach: (track, dotnetRef) => {
            const root = track.parentElement || track;
            const prev = root.querySelector("[data-carousel-prev]");
            const next = root.querySelector("[data-carousel-next]");
            let interacted = false;
            const firstInteraction = () => {
                if (interacted) return;
                interacted = true;
                call(dotnetRef, "OnFirstInteraction");
            };
            const step = () => Math.max(track.clientWidth * 0.8, 1);
            const maxScroll = () => track.scrollWidth - track.clientWidth;
            const update = () => {
                const scrollable = maxScroll() > 1;
                for (const b of [prev, next]) if (b) b.hidden = !scrollable;
            };
            const go = (dir) => {
                firstInteraction();
                const max = maxScroll();
                let target = track.scrollLeft + dir * step();
                if (dir > 0 && track.scrollLeft >= max - 1) target = 0;
                else if (dir < 0 && track.scrollLeft <= 1) target = max;
                track.scrollTo({ left: Math.max(0, Math.min(max, target)), behavior: "smooth" });
            };
            const onPrev = () => go(-1);
            const onNext = () => go(1);
            if (prev) prev.addEventListener("click", onPrev);
            if (next) next.addEventListener("click", onNext);
            track.addEventListener("pointerdown", firstInteraction, { passive: true });
            track.addEventListener("wheel", firstInteraction, { passive: true });
            track.addEventListener("touchstart", firstInteraction, { passive: true });
            window.addEventListener("resize", update);
            update();
            return {
                refresh: update,
                dispose: () => {
                    if (prev) prev.removeEventListener("click", onPrev);
                    if (next) next.removeEventListener("click", onNext);
                    track.removeEventListener("pointerdown", firstInteraction);
                    track.removeEventListener("wheel", firstInteraction);
                    track.removeEventListener("touchstart", firstInteraction);
                    window.removeEventListener("resize", update);
                },
            };
        },
    };

    // init(): draws slowly drifting soft circles on #os-animated-bg's canvas when the current
    // theme's flag (data-enabled-light / data-enabled-dark) is "true" and the user does not ask
    // for reduced motion; otherwise the canvas stays empty.
    let bgStarted = false;
    window.garreLorAnimatedBg = {
        init: () => {
            const host = document.getElementById("os-animated-bg");
            const canvas = host && host.querySelector("canvas");
            if (!canvas || bgStarted) return;
            bgStarted = true;
            const ctx = canvas.getContext("2d");
            const reduced = window.matchMedia && window.matchMedia("(prefers-reduced-motion: reduce)").matches;
            const blobs = Array.from({ length: 6 }, (_, i) => ({
                x: Math.random(), y: Math.random(), r: 0.15 + Math.random() * 0.2,
                dx: (Math.random() - 0.5) * 0.0004, dy: (Math.random() - 0.5) * 0.0004, hue: 200 + i * 25,
            }));
            const enabled = () => {
                const dark = document.documentElement.getAttribute("data-theme-resolved") === "dark";
                return host.getAttribute(dark ? "data-enabled-dark" : "data-enabled-light") === "true" && !reduced;
            };
            const frame = () => {
                if (!host.isConnected) { bgStarted = false; return; }
                const w = canvas.clientWidth, h = canvas.clientHeight;
                if (canvas.width !== w || canvas.height !== h) { canvas.width = w; canvas.height = h; }
                ctx.clearRect(0, 0, w, h);
                if (enabled() && w > 0 && h > 0) {
                    const dark = document.documentElement.getAttribute("data-theme-resolved") === "dark";
                    for (const b of blobs) {
                        b.x += b.dx; b.y += b.dy;
                        if (b.x < 0 || b.x > 1) b.dx = -b.dx;
                        if (b.y < 0 || b.y > 1) b.dy = -b.dy;
                        const rr = b.r * Math.max(w, h);
                        const g = ctx.createRadialGradient(b.x * w, b.y * h, 0, b.x * w, b.y * h, rr);
                        g.addColorStop(0, `hsla(${b.hue}, 70%, ${dark ? 35 : 75}%, 0.18)`);
                        g.addColorStop(1, `hsla(${b.hue}, 70%, ${dark ? 35 : 75}%, 0)`);
                        ctx.fillStyle = g;
                        ctx.fillRect(0, 0, w, h);
                    }
                }
                requestAnimationFrame(frame);
            };
            requestAnimationFrame(frame);
        },
    };
})();
