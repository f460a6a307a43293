// Trophy celebration confetti: startConfetti(durationMs) drops coloured pieces over the page on a
// full-screen canvas and removes it after durationMs. Skipped for reduced-motion users.
export function startConfetti(durationMs) {
    if (window.matchMedia && window.matchMedia("(prefers-reduced-motion: reduce)").matches) return;
    const canvas = document.createElement("canvas");
    canvas.className = "trophy-confetti";
    canvas.setAttribute("aria-hidden", "true");
    Object.assign(canvas.style, { position: "fixed", inset: "0", width: "100%", height: "100%", pointerEvents: "none", zIndex: "10000" });
    document.body.appendChild(canvas);
    const ctx = canvas.getContext("2d");
    const w = canvas.width = window.innerWidth;
    const h = canvas.height = window.innerHeight;
    const colours = ["#f6c945", "#e85d75", "#4fb0e8", "#6ccf8e", "#b57be8"];
    const pieces = Array.from({ length: 140 }, () => ({
        x: Math.random() * w, y: -Math.random() * h * 0.5, vx: (Math.random() - 0.5) * 3, vy: 2 + Math.random() * 3,
        size: 5 + Math.random() * 6, angle: Math.random() * Math.PI, spin: (Math.random() - 0.5) * 0.3,
        colour: colours[Math.floor(Math.random() * colours.length)],
    }));
    const end = performance.now() + (durationMs > 0 ? durationMs : 3000);
    function frame(now) {
        if (now >= end || !canvas.isConnected) { canvas.remove(); return; }
        ctx.clearRect(0, 0, w, h);
        for (const p of pieces) {
            p.x += p.vx; p.y += p.vy; p.angle += p.spin;
            if (p.y > h) { p.y = -10; p.x = Math.random() * w; }
            ctx.save();
            ctx.translate(p.x, p.y);
            ctx.rotate(p.angle);
            ctx.fillStyle = p.colour;
            ctx.fillRect(-p.size / 2, -p.size / 4, p.size, p.size / 2);
            ctx.restore();
        }
        requestAnimationFrame(frame);
    }
    requestAnimationFrame(frame);
}
