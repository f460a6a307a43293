// Cover designer canvas gestures. init(canvas, dotnetRef): dragging a layer
// ([data-layer-index]) moves it (OnLayerMoved(index, x, y)); dragging a corner/edge handle
// ([data-layer-handle], named with n/e/s/w) resizes it (image layers: OnLayerResized(index, w);
// others: OnLayerTransformed(index, x, y, w, h, rotation)); dragging the rotate handle turns it.
// Positions are fractions of the canvas (left/top/width/height). Ctrl+Z / Ctrl+Y (or Ctrl+Shift+Z)
// on the canvas call Undo / Redo.
let state = null;

function num(el, name) {
    const v = parseFloat(el.getAttribute(name));
    return isFinite(v) ? v : 0;
}

export function init(canvas, dotnetRef) {
    if (state) dispose();
    const call = (method, ...args) => dotnetRef.invokeMethodAsync(method, ...args).catch(() => { /* circuit gone */ });
    let drag = null;

    function onDown(e) {
        if (e.button !== 0) return;
        const layer = e.target.closest("[data-layer-index]");
        if (!layer || !canvas.contains(layer)) return;
        const box = canvas.getBoundingClientRect();
        if (box.width === 0 || box.height === 0) return;
        const handle = e.target.closest("[data-layer-handle]");
        const rotate = e.target.closest("[data-layer-rotate]");
        const lb = layer.getBoundingClientRect();
        drag = {
            layer, box, pointerId: e.pointerId,
            index: Number(layer.getAttribute("data-layer-index")),
            kind: layer.getAttribute("data-layer-kind"),
            mode: rotate ? "rotate" : handle ? "resize" : "move",
            handle: handle ? handle.getAttribute("data-layer-handle") : "",
            startX: e.clientX, startY: e.clientY,
            x: num(layer, "data-layer-x") || (lb.left - box.left) / box.width,
            y: num(layer, "data-layer-y") || (lb.top - box.top) / box.height,
            w: num(layer, "data-layer-width") || lb.width / box.width,
            h: num(layer, "data-layer-height") || lb.height / box.height,
            rotation: num(layer, "data-layer-rotation"),
            cx: lb.left + lb.width / 2, cy: lb.top + lb.height / 2,
        };
        canvas.setPointerCapture(e.pointerId);
        e.preventDefault();
    }

    function onMove(e) {
        if (!drag || e.pointerId !== drag.pointerId) return;
        const dx = (e.clientX - drag.startX) / drag.box.width;
        const dy = (e.clientY - drag.startY) / drag.box.height;
        if (drag.mode === "move") {
            drag.next = [drag.x + dx, drag.y + dy];
            drag.layer.style.left = (drag.next[0] * 100) + "%";
            drag.layer.style.top = (drag.next[1] * 100) + "%";
        } else if (drag.mode === "resize") {
            let { x, y, w, h } = drag;
            if (drag.handle.includes("e")) w = drag.w + dx;
            if (drag.handle.includes("w")) { w = drag.w - dx; x = drag.x + dx; }
            if (drag.handle.includes("s")) h = drag.h + dy;
            if (drag.handle.includes("n")) { h = drag.h - dy; y = drag.y + dy; }
            w = Math.max(0.02, w);
            h = Math.max(0.02, h);
            drag.next = [x, y, w, h];
            drag.layer.style.left = (x * 100) + "%";
            drag.layer.style.top = (y * 100) + "%";
            drag.layer.style.width = (w * 100) + "%";
            if (drag.kind !== "image") drag.layer.style.height = (h * 100) + "%";
        } else {
            const angle = Math.atan2(e.clientY - drag.cy, e.clientX - drag.cx) * 180 / Math.PI + 90;
            drag.next = [Math.round(((angle % 360) + 360) % 360)];
            drag.layer.style.setProperty("--layer-rotation", drag.next[0] + "deg");
        }
    }

    function onUp(e) {
        if (!drag || e.pointerId !== drag.pointerId) return;
        const d = drag;
        drag = null;
        if (canvas.hasPointerCapture(e.pointerId)) canvas.releasePointerCapture(e.pointerId);
        if (!d.next) return;
        if (d.mode === "move") call("OnLayerMoved", d.index, d.next[0], d.next[1]);
        else if (d.mode === "resize" && d.kind === "image") call("OnLayerResized", d.index, d.next[2], null);
        else if (d.mode === "resize") call("OnLayerTransformed", d.index, d.next[0], d.next[1], d.next[2], d.next[3], d.rotation);
        else call("OnLayerTransformed", d.index, d.x, d.y, d.w, d.h, d.next[0]);
    }

    function onKey(e) {
        if (!(e.ctrlKey || e.metaKey)) return;
        const key = e.key.toLowerCase();
        if (key === "z" && !e.shiftKey) { e.preventDefault(); call("Undo"); }
        else if (key === "y" || (key === "z" && e.shiftKey)) { e.preventDefault(); call("Redo"); }
    }

    canvas.addEventListener("pointerdown", onDown);
    canvas.addEventListener("pointermove", onMove);
    canvas.addEventListener("pointerup", onUp);
    canvas.addEventListener("pointercancel", onUp);
    canvas.addEventListener("keydown", onKey);
    state = { canvas, onDown, onMove, onUp, onKey };
}

export function viewportWidth() {
    return Math.round(window.innerWidth || document.documentElement.clientWidth || 0);
}

export function dispose() {
    if (!state) return;
    const { canvas, onDown, onMove, onUp, onKey } = state;
    canvas.removeEventListener("pointerdown", onDown);
    canvas.removeEventListener("pointermove", onMove);
    canvas.removeEventListener("pointerup", onUp);
    canvas.removeEventListener("pointercancel", onUp);
    canvas.removeEventListener("keydown", onKey);
    state = null;
}
