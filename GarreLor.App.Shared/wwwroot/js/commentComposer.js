// Comment composer textarea helpers: Ctrl/Cmd+B, I, U call OnShortcut("bold"|"italic"|"underline");
// getSelection and replaceRange read and edit the textarea's selection.
const handlers = new WeakMap();

export function registerShortcuts(textarea, dotnetRef) {
    if (!textarea) return;
    unregisterShortcuts(textarea);
    const onKey = (e) => {
        if (!(e.ctrlKey || e.metaKey) || e.altKey) return;
        const kind = { b: "bold", i: "italic", u: "underline" }[e.key.toLowerCase()];
        if (!kind) return;
        e.preventDefault();
        dotnetRef.invokeMethodAsync("OnShortcut", kind).catch(() => { /* circuit gone */ });
    };
    textarea.addEventListener("keydown", onKey);
    handlers.set(textarea, onKey);
}

export function unregisterShortcuts(textarea) {
    if (!textarea) return;
    const onKey = handlers.get(textarea);
    if (onKey) textarea.removeEventListener("keydown", onKey);
    handlers.delete(textarea);
}

export function getSelection(textarea) {
    if (!textarea) return null;
    return { start: textarea.selectionStart, end: textarea.selectionEnd };
}

// Replaces [start, end) with insert, places the caret/selection at [caretStart, caretEnd] and
// raises input so Blazor's binding sees the new value.
export function replaceRange(textarea, start, end, insert, caretStart, caretEnd) {
    if (!textarea) return;
    textarea.focus();
    textarea.setRangeText(insert ?? "", start, end, "preserve");
    textarea.setSelectionRange(caretStart, caretEnd);
    textarea.dispatchEvent(new Event("input", { bubbles: true }));
}
