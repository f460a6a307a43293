// Small page helpers called by global name:
//   garrelorDialog - opens/closes a <dialog> element as a modal
//   garrelorShare  - copies text to the clipboard (true only when the copy worked)
//   garreLorReader - keyboard and swipe page turns for the story reader
(function () {
    window.garrelorDialog = {
        show: (dialog) => {
            if (!dialog) return;
            if (typeof dialog.showModal === "function") {
                if (!dialog.open) dialog.showModal();
            } else {
                dialog.setAttribute("open", "");
            }
        },
        close: (dialog) => {
            if (!dialog) return;
            if (typeof dialog.close === "function") {
                if (dialog.open) dialog.close();
            } else {
                dialog.removeAttribute("open");
            }
        },
    };

    function copyWithSelection(text) {
        const ta = document.createElement("textarea");
        ta.value = text;
        ta.setAttribute("readonly", "");
        ta.style.position = "fixed";
        ta.style.opacity = "0";
        document.body.appendChild(ta);
        ta.select();
        let ok = false;
        try { ok = document.execCommand("copy"); } catch { ok = false; }
        ta.remove();
        return ok;
    }
    window.garrelorShare = {
        copy: async (text) => {
            const value = text == null ? "" : String(text);
            if (navigator.clipboard && window.isSecureContext) {
                try { await navigator.clipboard.writeText(value); return true; }
                catch { /* fall through to the selection copy */ }
            }
            return copyWithSelection(value);
        },
    };

    let readerRef = null;
    let touchStart = null;
    function typingTarget(el) {
        return !!el && (el.isContentEditable || /^(INPUT|TEXTAREA|SELECT)$/.test(el.tagName));
    }
    function turn(method) {
        if (readerRef) readerRef.invokeMethodAsync(method).catch(() => { /* circuit gone */ });
    }
    function onKey(e) {
        if (e.defaultPrevented || e.altKey || e.ctrlKey || e.metaKey || typingTarget(document.activeElement)) return;
        if (document.querySelector("dialog[open]")) return;
        if (e.key === "ArrowLeft" || e.key === "PageUp") { e.preventDefault(); turn("OnPrevFromJs"); }
        else if (e.key === "ArrowRight" || e.key === "PageDown") { e.preventDefault(); turn("OnNextFromJs"); }
    }
    function onTouchStart(e) {
        touchStart = e.touches.length === 1 ? { x: e.touches[0].clientX, y: e.touches[0].clientY } : null;
    }
    function onTouchEnd(e) {
        if (!touchStart || e.changedTouches.length !== 1) return;
        const dx = e.changedTouches[0].clientX - touchStart.x;
        const dy = e.changedTouches[0].clientY - touchStart.y;
        touchStart = null;
        if (Math.abs(dx) < 60 || Math.abs(dx) < Math.abs(dy) * 1.5) return;
        if (window.getSelection && String(window.getSelection()).length > 0) return;
        turn(dx > 0 ? "OnPrevFromJs" : "OnNextFromJs");
    }
    window.garreLorReader = {
        register: (dotnetRef) => {
            const first = readerRef === null;
            readerRef = dotnetRef;
            if (first) {
                document.addEventListener("keydown", onKey);
                document.addEventListener("touchstart", onTouchStart, { passive: true });
                document.addEventListener("touchend", onTouchEnd, { passive: true });
            }
        },
        unregister: () => {
            readerRef = null;
            document.removeEventListener("keydown", onKey);
            document.removeEventListener("touchstart", onTouchStart);
            document.removeEventListener("touchend", onTouchEnd);
        },
    };
})();
