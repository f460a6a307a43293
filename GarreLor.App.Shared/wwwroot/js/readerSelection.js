// Story reader text selection. register(dotnetRef, content, pillLabel): selecting text inside the
// page content shows a small button (labelled pillLabel); pressing it reports the selection as
// OnTextSelectedFromJs(text, start, end), with start/end as character offsets in the page's text.
// highlightRange / clearHighlight mark a page-local range with the CSS Custom Highlight API
// (::highlight(garrelor-comment-anchor)), leaving the DOM Blazor renders untouched.
let current = null;

function offsetIn(root, node, offset) {
    const r = document.createRange();
    r.selectNodeContents(root);
    r.setEnd(node, offset);
    return r.toString().length;
}

function rangeAt(root, start, end) {
    const walker = document.createTreeWalker(root, NodeFilter.SHOW_TEXT);
    let pos = 0, s = null, e = null;
    for (let n = walker.nextNode(); n; n = walker.nextNode()) {
        const len = n.nodeValue.length;
        if (!s && start <= pos + len) s = [n, start - pos];
        if (!e && end <= pos + len) { e = [n, end - pos]; break; }
        pos += len;
    }
    if (!s || !e) return null;
    const r = document.createRange();
    r.setStart(s[0], s[1]);
    r.setEnd(e[0], e[1]);
    return r;
}

function hidePill() {
    if (current && current.pill) current.pill.hidden = true;
}

export function register(dotnetRef, content, pillLabel) {
    unregister();
    const pill = document.createElement("button");
    pill.type = "button";
    pill.className = "reader-selection-pill";
    pill.textContent = pillLabel;
    pill.hidden = true;
    Object.assign(pill.style, { position: "fixed", zIndex: "1000" });
    document.body.appendChild(pill);
    let picked = null;

    const onSelectEnd = () => setTimeout(() => {
        const sel = document.getSelection();
        if (!sel || sel.rangeCount === 0 || sel.isCollapsed) { hidePill(); return; }
        const range = sel.getRangeAt(0);
        if (!content.contains(range.startContainer) || !content.contains(range.endContainer)) { hidePill(); return; }
        const text = range.toString();
        if (!text.trim()) { hidePill(); return; }
        picked = { text, start: offsetIn(content, range.startContainer, range.startOffset), end: offsetIn(content, range.endContainer, range.endOffset) };
        const rect = range.getBoundingClientRect();
        pill.style.left = Math.max(8, rect.left + rect.width / 2 - 40) + "px";
        pill.style.top = Math.max(8, rect.top - 40) + "px";
        pill.hidden = false;
    }, 0);
    const onPill = (e) => {
        e.preventDefault();
        if (!picked) return;
        dotnetRef.invokeMethodAsync("OnTextSelectedFromJs", picked.text, picked.start, picked.end).catch(() => { /* circuit gone */ });
        hidePill();
    };
    const onScroll = () => hidePill();
    document.addEventListener("mouseup", onSelectEnd);
    document.addEventListener("touchend", onSelectEnd);
    document.addEventListener("keyup", onSelectEnd);
    window.addEventListener("scroll", onScroll, { passive: true });
    pill.addEventListener("mousedown", onPill);
    pill.addEventListener("touchstart", onPill);
    current = { pill, onSelectEnd, onScroll };
}

export function unregister() {
    if (!current) return;
    document.removeEventListener("mouseup", current.onSelectEnd);
    document.removeEventListener("touchend", current.onSelectEnd);
    document.removeEventListener("keyup", current.onSelectEnd);
    window.removeEventListener("scroll", current.onScroll);
    current.pill.remove();
    current = null;
}

export function highlightRange(content, start, end) {
    clearHighlight(content);
    if (!content || !(typeof CSS !== "undefined" && CSS.highlights && typeof Highlight === "function")) return;
    const range = rangeAt(content, start, end);
    if (!range) return;
    CSS.highlights.set("garrelor-comment-anchor", new Highlight(range));
    const rect = range.getBoundingClientRect();
    if (rect.top < 0 || rect.bottom > window.innerHeight) {
        (range.startContainer.parentElement || content).scrollIntoView({ block: "center", behavior: "smooth" });
    }
}

export function clearHighlight(content) {
    if (typeof CSS !== "undefined" && CSS.highlights) CSS.highlights.delete("garrelor-comment-anchor");
}
