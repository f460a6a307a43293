// Microphone recording for voice samples (WebVoiceRecorder). start(dotnetRef, deviceId) records
// with MediaRecorder and reports levels ~10x a second (OnLevel(rms, peakDbfs, clipping,
// noiseFloorDbfs)); stop() answers { audioBase64, contentType, durationSeconds, sampleRate,
// channels, peakDbfs, rms }.
let session = null;

function dbfs(v) {
    return v > 0 ? 20 * Math.log10(v) : -120;
}

export async function requestPermission() {
    if (!navigator.mediaDevices || !navigator.mediaDevices.getUserMedia) return false;
    try {
        const stream = await navigator.mediaDevices.getUserMedia({ audio: true });
        stream.getTracks().forEach(t => t.stop());
        return true;
    } catch {
        return false;
    }
}

export async function listDevices() {
    if (!navigator.mediaDevices || !navigator.mediaDevices.enumerateDevices) return [];
    const devices = await navigator.mediaDevices.enumerateDevices();
    return devices.filter(d => d.kind === "audioinput")
        .map((d, i) => ({ deviceId: d.deviceId, label: d.label || ("Microphone " + (i + 1)) }));
}

export async function start(dotnetRef, deviceId) {
    if (session) await stop();
    const constraints = { audio: deviceId ? { deviceId: { exact: deviceId } } : true };
    const stream = await navigator.mediaDevices.getUserMedia(constraints);
    const audioCtx = new AudioContext();
    const source = audioCtx.createMediaStreamSource(stream);
    const analyser = audioCtx.createAnalyser();
    analyser.fftSize = 2048;
    source.connect(analyser);
    const types = ["audio/webm;codecs=opus", "audio/webm", "audio/ogg;codecs=opus", "audio/mp4"];
    const mimeType = types.find(t => window.MediaRecorder && MediaRecorder.isTypeSupported(t)) || "";
    const recorder = new MediaRecorder(stream, mimeType ? { mimeType } : undefined);
    const chunks = [];
    recorder.ondataavailable = (e) => { if (e.data && e.data.size > 0) chunks.push(e.data); };
    const buf = new Float32Array(analyser.fftSize);
    const s = { stream, audioCtx, recorder, chunks, startedAt: performance.now(), peak: 0, sumSquares: 0, samples: 0, noiseFloor: 1, timer: 0 };
    s.timer = setInterval(() => {
        analyser.getFloatTimeDomainData(buf);
        let sq = 0, peak = 0;
        for (const v of buf) { sq += v * v; const a = Math.abs(v); if (a > peak) peak = a; }
        const rms = Math.sqrt(sq / buf.length);
        s.sumSquares += sq; s.samples += buf.length;
        if (peak > s.peak) s.peak = peak;
        if (rms > 0 && rms < s.noiseFloor) s.noiseFloor = rms;
        dotnetRef.invokeMethodAsync("OnLevel", rms, dbfs(peak), peak >= 0.99, dbfs(s.noiseFloor)).catch(() => { /* circuit gone */ });
    }, 100);
    recorder.start(250);
    session = s;
}

export async function stop() {
    const s = session;
    session = null;
    if (!s) return { audioBase64: "", contentType: "audio/webm", durationSeconds: 0, sampleRate: 0, channels: 0, peakDbfs: -120, rms: 0 };
    clearInterval(s.timer);
    await new Promise(resolve => {
        if (s.recorder.state === "inactive") { resolve(); return; }
        s.recorder.onstop = () => resolve();
        s.recorder.stop();
    });
    const settings = s.stream.getAudioTracks()[0]?.getSettings() || {};
    s.stream.getTracks().forEach(t => t.stop());
    const sampleRate = settings.sampleRate || s.audioCtx.sampleRate;
    await s.audioCtx.close();
    const contentType = (s.recorder.mimeType || "audio/webm").split(";")[0];
    const blob = new Blob(s.chunks, { type: contentType });
    const bytes = new Uint8Array(await blob.arrayBuffer());
    let binary = "";
    for (let i = 0; i < bytes.length; i += 0x8000) binary += String.fromCharCode.apply(null, bytes.subarray(i, i + 0x8000));
    return {
        audioBase64: btoa(binary),
        contentType,
        durationSeconds: (performance.now() - s.startedAt) / 1000,
        sampleRate: sampleRate || 0,
        channels: settings.channelCount || 1,
        peakDbfs: dbfs(s.peak),
        rms: s.samples > 0 ? Math.sqrt(s.sumSquares / s.samples) : 0,
    };
}
