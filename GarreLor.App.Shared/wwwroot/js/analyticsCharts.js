// Analytics charts drawn as inline SVG from the Apex-style options JSON that AnalyticsChartConfig
// builds: line, area, bar (vertical, horizontal, stacked), donut and heatmap. Importing the module
// defines window.garreLorAnalyticsCharts { render, update, destroy }, keyed by the host element id.
// A click on a point/bar/slice/cell calls OnPointSelected_Invoke(seriesIndex, pointIndex) when a
// .NET reference was given.
const svgNs = "http://www.w3.org/2000/svg";
const palette = ["#4f7cf7", "#f2994a", "#27ae60", "#eb5757", "#9b51e0", "#2d9cdb", "#f2c94c", "#6fcf97"];
const charts = new Map();

function el(name, attrs, parent) {
    const e = document.createElementNS(svgNs, name);
    for (const [k, v] of Object.entries(attrs || {})) e.setAttribute(k, v);
    if (parent) parent.appendChild(e);
    return e;
}

function label(parent, x, y, text, anchor) {
    const t = el("text", { x, y, "text-anchor": anchor || "middle", "font-size": "11", fill: "currentColor", opacity: "0.75" }, parent);
    t.textContent = text;
    return t;
}

function tip(node, text) {
    el("title", {}, node).textContent = text;
}

function fmt(v) {
    return typeof v === "number" ? (Math.abs(v) >= 1000 ? v.toLocaleString() : String(Math.round(v * 100) / 100)) : String(v);
}

function draw(host, options, ref) {
    host.innerHTML = "";
    const type = (options.chart && options.chart.type) || "line";
    const height = (options.chart && options.chart.height) || 300;
    const width = Math.max(host.clientWidth || 0, 320);
    const svg = el("svg", { width: "100%", height, viewBox: `0 0 ${width} ${height}`, role: "img" }, host);
    const pick = (s, i) => { if (ref) ref.invokeMethodAsync("OnPointSelected_Invoke", s, i).catch(() => { /* circuit gone */ }); };
    const clickable = (node, s, i) => {
        if (!ref) return;
        node.style.cursor = "pointer";
        node.addEventListener("click", () => pick(s, i));
    };

    if (type === "donut") {
        const values = (options.series || []).map(Number);
        const labels = options.labels || [];
        const total = values.reduce((a, b) => a + (b > 0 ? b : 0), 0);
        const cx = width / 2, cy = (height - 30) / 2, r = Math.min(cx, cy) - 8, inner = r * 0.7;
        let angle = -Math.PI / 2;
        values.forEach((v, i) => {
            if (!(v > 0) || total === 0) return;
            const a2 = angle + (v / total) * Math.PI * 2;
            const large = a2 - angle > Math.PI ? 1 : 0;
            const p = (rad, rr) => `${cx + rr * Math.cos(rad)} ${cy + rr * Math.sin(rad)}`;
            const d = v === total
                ? `M ${p(0, r)} A ${r} ${r} 0 1 1 ${p(Math.PI, r)} A ${r} ${r} 0 1 1 ${p(0, r)} M ${p(0, inner)} A ${inner} ${inner} 0 1 0 ${p(Math.PI, inner)} A ${inner} ${inner} 0 1 0 ${p(0, inner)} Z`
                : `M ${p(angle, r)} A ${r} ${r} 0 ${large} 1 ${p(a2, r)} L ${p(a2, inner)} A ${inner} ${inner} 0 ${large} 0 ${p(angle, inner)} Z`;
            const slice = el("path", { d, fill: palette[i % palette.length], "fill-rule": "evenodd" }, svg);
            tip(slice, `${labels[i] ?? i}: ${fmt(v)}`);
            clickable(slice, 0, i);
            angle = a2;
        });
        label(svg, cx, cy, "Total", "middle");
        label(svg, cx, cy + 16, fmt(total), "middle");
        let lx = 8;
        labels.forEach((l, i) => {
            el("rect", { x: lx, y: height - 20, width: 10, height: 10, rx: 5, fill: palette[i % palette.length] }, svg);
            lx += 14 + label(svg, lx + 14, height - 11, l, "start").getComputedTextLength() + 12;
        });
        return;
    }

    if (type === "heatmap") {
        const rows = options.series || [];
        const cols = Math.max(0, ...rows.map(r => (r.data || []).length));
        const left = 90, top = 8, bottom = 24;
        const cw = cols > 0 ? (width - left - 8) / cols : 0;
        const ch = rows.length > 0 ? (height - top - bottom) / rows.length : 0;
        const all = rows.flatMap(r => (r.data || []).map(c => Number(c.y) || 0));
        const max = Math.max(1, ...all);
        rows.forEach((row, ri) => {
            label(svg, left - 6, top + ri * ch + ch / 2 + 4, row.name || "", "end");
            (row.data || []).forEach((cell, ci) => {
                const v = Number(cell.y) || 0;
                const rect = el("rect", { x: left + ci * cw + 1, y: top + ri * ch + 1, width: Math.max(cw - 2, 1), height: Math.max(ch - 2, 1), rx: 2,
                    fill: palette[0], "fill-opacity": 0.08 + 0.92 * (v / max) }, svg);
                tip(rect, `${row.name} ${cell.x}: ${fmt(v)}`);
                clickable(rect, ri, ci);
                if (ri === rows.length - 1 && (cols <= 12 || ci % Math.ceil(cols / 12) === 0)) label(svg, left + ci * cw + cw / 2, height - 8, cell.x);
            });
        });
        return;
    }

    // Cartesian: line, area, bar.
    const series = options.series || [];
    const categories = (options.xaxis && options.xaxis.categories) || [];
    const horizontal = !!(options.plotOptions && options.plotOptions.bar && options.plotOptions.bar.horizontal);
    const stacked = !!(options.chart && options.chart.stacked);
    const n = Math.max(categories.length, ...series.map(s => (s.data || []).length), 0);
    const left = horizontal ? 100 : 48, right = 12, top = 10, bottom = series.length > 1 ? 44 : 26;
    const plotW = width - left - right, plotH = height - top - bottom;
    const value = (s, i) => Number((series[s].data || [])[i]) || 0;
    let max = 0;
    for (let i = 0; i < n; i++) {
        if (stacked && type === "bar") max = Math.max(max, series.reduce((a, _, s) => a + Math.max(0, value(s, i)), 0));
        else series.forEach((_, s) => { max = Math.max(max, value(s, i)); });
    }
    max = max > 0 ? max : 1;
    const gridLines = 4;
    for (let g = 0; g <= gridLines; g++) {
        const v = (max / gridLines) * g;
        if (horizontal) {
            const x = left + (v / max) * plotW;
            el("line", { x1: x, y1: top, x2: x, y2: top + plotH, stroke: "currentColor", "stroke-opacity": 0.12, "stroke-dasharray": 4 }, svg);
            label(svg, x, top + plotH + 14, fmt(v));
        } else {
            const y = top + plotH - (v / max) * plotH;
            el("line", { x1: left, y1: y, x2: left + plotW, y2: y, stroke: "currentColor", "stroke-opacity": 0.12, "stroke-dasharray": 4 }, svg);
            label(svg, left - 6, y + 4, fmt(v), "end");
        }
    }
    const band = n > 0 ? (horizontal ? plotH : plotW) / n : 0;
    const every = Math.max(1, Math.ceil(n / 12));
    for (let i = 0; i < n; i += every) {
        if (horizontal) label(svg, left - 6, top + band * i + band / 2 + 4, categories[i] ?? String(i), "end");
        else label(svg, left + band * i + band / 2, top + plotH + 14, categories[i] ?? String(i));
    }
    if (type === "bar") {
        const groupW = band * 0.62;
        for (let i = 0; i < n; i++) {
            let stackBase = 0;
            series.forEach((s, si) => {
                const v = Math.max(0, value(si, i));
                const len = (v / max) * (horizontal ? plotW : plotH);
                const slot = stacked ? groupW : groupW / series.length;
                const offset = band * i + (band - groupW) / 2 + (stacked ? 0 : slot * si);
                const attrs = horizontal
                    ? { x: left + stackBase, y: top + offset, width: len, height: slot }
                    : { x: left + offset, y: top + plotH - len - stackBase, width: slot, height: len };
                const rect = el("rect", Object.assign(attrs, { rx: 3, fill: palette[si % palette.length] }), svg);
                tip(rect, `${s.name ? s.name + " — " : ""}${categories[i] ?? i}: ${fmt(v)}`);
                clickable(rect, si, i);
                if (stacked) stackBase += len;
            });
        }
    } else {
        series.forEach((s, si) => {
            const pts = [];
            for (let i = 0; i < (s.data || []).length; i++) {
                pts.push([left + band * i + band / 2, top + plotH - (value(si, i) / max) * plotH]);
            }
            if (pts.length === 0) return;
            const colour = palette[si % palette.length];
            const line = pts.map((p, i) => (i === 0 ? "M" : "L") + p[0] + " " + p[1]).join(" ");
            if (type === "area") {
                el("path", { d: `${line} L ${pts[pts.length - 1][0]} ${top + plotH} L ${pts[0][0]} ${top + plotH} Z`, fill: colour, "fill-opacity": 0.18 }, svg);
            }
            el("path", { d: line, fill: "none", stroke: colour, "stroke-width": type === "area" ? 2 : 3, "stroke-linecap": "round", "stroke-linejoin": "round" }, svg);
            pts.forEach((p, i) => {
                const dot = el("circle", { cx: p[0], cy: p[1], r: 4, fill: colour }, svg);
                tip(dot, `${s.name ? s.name + " — " : ""}${categories[i] ?? i}: ${fmt(value(si, i))}`);
                clickable(dot, si, i);
            });
        });
    }
    if (series.length > 1) {
        let lx = left;
        series.forEach((s, si) => {
            el("rect", { x: lx, y: height - 16, width: 10, height: 10, rx: 5, fill: palette[si % palette.length] }, svg);
            lx += 14 + label(svg, lx + 14, height - 7, s.name || "", "start").getComputedTextLength() + 12;
        });
    }
}

function render(elementId, optionsJson, ref) {
    const host = document.getElementById(elementId);
    if (!host) return;
    const options = typeof optionsJson === "string" ? JSON.parse(optionsJson) : optionsJson;
    const entry = { options, ref, observer: null };
    if ("ResizeObserver" in window) {
        let lastWidth = host.clientWidth;
        entry.observer = new ResizeObserver(() => {
            if (host.clientWidth !== lastWidth) { lastWidth = host.clientWidth; draw(host, entry.options, entry.ref); }
        });
        entry.observer.observe(host);
    }
    destroy(elementId);
    charts.set(elementId, entry);
    draw(host, options, ref);
}

function update(elementId, optionsJson, ref) {
    const entry = charts.get(elementId);
    const host = document.getElementById(elementId);
    if (!entry || !host) { render(elementId, optionsJson, ref); return; }
    entry.options = typeof optionsJson === "string" ? JSON.parse(optionsJson) : optionsJson;
    entry.ref = ref;
    draw(host, entry.options, ref);
}

function destroy(elementId) {
    const entry = charts.get(elementId);
    if (!entry) return;
    if (entry.observer) entry.observer.disconnect();
    charts.delete(elementId);
    const host = document.getElementById(elementId);
    if (host) host.innerHTML = "";
}

window.garreLorAnalyticsCharts = { render, update, destroy };
export { render, update, destroy };
