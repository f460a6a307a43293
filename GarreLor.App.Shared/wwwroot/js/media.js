// Audio, object-URL and download helpers called by global name:
//   garreLorAudioPlayer    - JsAudioEngine's single <audio> element (one URL or a segment queue)
//   garreLorAudio          - one-shot preview of a narration voice sample
//   garreLorReadAlong      - highlights the sentence being narrated (span[data-s])
//   garrelorDeliveryAudio  - object URLs for downloaded delivery audio streams
//   garrelorOfflineCovers  - object URLs for offline cover images
//   garrelorDownload       - saves bytes or a stream as a file through a download link
(function () {
    function call(ref, method, ...args) {
        if (!ref) return;
        ref.invokeMethodAsync(method, ...args).catch(() => { /* circuit gone */ });
    }

    // ---- garreLorAudioPlayer ----
    const audio = new Audio();
    audio.preload = "auto";
    let playerRef = null;
    let queue = null;      // [{ url, durationSeconds }] when a segmented track is loaded
    let segment = 0;
    let pendingSeek = null;

    function offsetOf(index) {
        let total = 0;
        for (let i = 0; i < index; i++) total += queue[i].durationSeconds || 0;
        return total;
    }
    function totalDuration() {
        if (!queue) return isFinite(audio.duration) ? audio.duration : 0;
        return offsetOf(queue.length);
    }
    function position() {
        return (queue ? offsetOf(segment) : 0) + (audio.currentTime || 0);
    }
    // A refused play (no user gesture yet) leaves the player paused; an interrupted one (a new
    // source was loaded) is no failure; anything else is reported as an error.
    function startPlayback() {
        return audio.play().catch((e) => {
            if (e && e.name === "NotAllowedError") call(playerRef, "OnPlayStateChanged", false);
            else if (!e || e.name !== "AbortError") call(playerRef, "OnError");
        });
    }
    function loadSegment(index, startAt, autoplay) {
        segment = index;
        pendingSeek = startAt > 0 ? startAt : null;
        audio.src = queue[index].url;
        audio.load();
        if (autoplay) startPlayback();
    }

    audio.addEventListener("timeupdate", () => call(playerRef, "OnTimeUpdate", position(), totalDuration()));
    audio.addEventListener("loadedmetadata", () => {
        if (pendingSeek !== null) { audio.currentTime = pendingSeek; pendingSeek = null; }
        call(playerRef, "OnTimeUpdate", position(), totalDuration());
    });
    audio.addEventListener("play", () => call(playerRef, "OnPlayStateChanged", true));
    audio.addEventListener("pause", () => call(playerRef, "OnPlayStateChanged", false));
    audio.addEventListener("error", () => { if (audio.getAttribute("src")) call(playerRef, "OnError"); });
    audio.addEventListener("ended", () => {
        if (queue && segment + 1 < queue.length) {
            loadSegment(segment + 1, 0, true);
            return;
        }
        call(playerRef, "OnPlayStateChanged", false);
        call(playerRef, "OnTrackEnded");
    });

    window.garreLorAudioPlayer = {
        init: (dotnetRef) => { playerRef = dotnetRef; },
        load: (url) => {
            queue = null;
            segment = 0;
            pendingSeek = null;
            audio.src = url;
            audio.load();
        },
        // segments: [{ url, durationSeconds }]; wholeUrl is the single-file version, used when
        // the queue is empty.
        loadQueue: (segments, wholeUrl) => {
            const list = (segments || []).filter(s => s && s.url);
            if (list.length === 0) { window.garreLorAudioPlayer.load(wholeUrl); return; }
            queue = list;
            loadSegment(0, 0, false);
        },
        play: () => startPlayback(),
        pause: () => audio.pause(),
        seek: (seconds) => {
            const target = Math.max(0, seconds || 0);
            if (!queue) { audio.currentTime = target; return; }
            let index = 0;
            while (index + 1 < queue.length && offsetOf(index + 1) <= target) index++;
            const within = target - offsetOf(index);
            if (index === segment) audio.currentTime = within;
            else loadSegment(index, within, !audio.paused);
        },
        stop: () => {
            audio.pause();
            if (queue) loadSegment(0, 0, false);
            else audio.currentTime = 0;
        },
    };

    // ---- garreLorAudio ----
    const preview = new Audio();
    window.garreLorAudio = {
        preview: (src) => {
            preview.pause();
            if (!src) return;
            preview.src = src;
            return preview.play().catch(() => { /* autoplay refused or bad source */ });
        },
    };

    // ---- garreLorReadAlong ----
    window.garreLorReadAlong = {
        setActive: (index) => {
            const prev = document.querySelectorAll(".read-along__s.is-active");
            prev.forEach(el => el.classList.remove("is-active"));
            const el = document.querySelector('.read-along__s[data-s="' + index + '"]');
            if (!el) return;
            el.classList.add("is-active");
            const r = el.getBoundingClientRect();
            if (r.top < 80 || r.bottom > window.innerHeight - 120) el.scrollIntoView({ block: "center", behavior: "smooth" });
        },
        clear: () => {
            document.querySelectorAll(".read-along__s.is-active").forEach(el => el.classList.remove("is-active"));
        },
    };

    // ---- object URLs from .NET streams ----
    async function objectUrlFromStream(streamRef, contentType) {
        const buffer = await streamRef.arrayBuffer();
        const blob = new Blob([buffer], contentType ? { type: contentType } : undefined);
        return URL.createObjectURL(blob);
    }
    function revoke(url) {
        if (url && url.startsWith("blob:")) URL.revokeObjectURL(url);
    }
    window.garrelorDeliveryAudio = {
        createObjectUrlFromStream: (streamRef) => objectUrlFromStream(streamRef, null),
        revoke: revoke,
    };
    window.garrelorOfflineCovers = {
        createObjectUrlFromStream: (streamRef, contentType) => objectUrlFromStream(streamRef, contentType),
        revoke: revoke,
    };

    // ---- garrelorDownload ----
    function save(blob, fileName) {
        const url = URL.createObjectURL(blob);
        const a = document.createElement("a");
        a.href = url;
        a.download = fileName || "download";
        a.style.display = "none";
        document.body.appendChild(a);
        a.click();
        a.remove();
        setTimeout(() => URL.revokeObjectURL(url), 30000);
        return true;
    }
    function toBytes(bytes) {
        if (bytes instanceof Uint8Array) return bytes;
        if (typeof bytes === "string") return Uint8Array.from(atob(bytes), c => c.charCodeAt(0));
        return new Uint8Array(bytes || []);
    }
    window.garrelorDownload = {
        fromBytes: (fileName, contentType, bytes) => {
            try { return save(new Blob([toBytes(bytes)], { type: contentType || "application/octet-stream" }), fileName); }
            catch { return false; }
        },
        // The file comes through the stream reference.
        fromStream: async (fileName, contentType, streamRef) => {
            try {
                const buffer = await streamRef.arrayBuffer();
                return save(new Blob([buffer], { type: contentType || "application/octet-stream" }), fileName);
            } catch {
                return false;
            }
        },
    };
})();
