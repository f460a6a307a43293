// Rich-text editing on contenteditable elements, called by global name:
//   garreLorWysiwyg        - the story editor (WysiwygEditor): content/format callbacks, toolbar
//                            commands, spelling/grammar check through .NET (CheckTextAsync)
//   garrelorCampaignEditor - the campaign rich-text field and the block canvas's drag and drop
(function () {
    function call(ref, method, ...args) {
        return ref.invokeMethodAsync(method, ...args).catch(() => null);
    }

    // Text nodes in document order with their start offsets in the concatenated text, so issue
    // offsets from the checker map back onto DOM ranges.
    function textMap(root) {
        const nodes = [];
        let text = "";
        const walker = document.createTreeWalker(root, NodeFilter.SHOW_TEXT);
        for (let n = walker.nextNode(); n; n = walker.nextNode()) {
            nodes.push({ node: n, start: text.length });
            text += n.nodeValue;
        }
        return { nodes, text };
    }
    function rangeFor(map, offset, length) {
        const at = (pos) => {
            for (let i = map.nodes.length - 1; i >= 0; i--) {
                if (map.nodes[i].start <= pos) {
                    return { node: map.nodes[i].node, offset: Math.min(pos - map.nodes[i].start, map.nodes[i].node.nodeValue.length) };
                }
            }
            return null;
        };
        const s = at(offset), e = at(offset + length);
        if (!s || !e) return null;
        const r = document.createRange();
        r.setStart(s.node, s.offset);
        r.setEnd(e.node, e.offset);
        return r;
    }

    const checkKey = "garrelor.wysiwyg.checkDisabled";
    const instances = new Map();
    let nextId = 1;
    const canHighlight = typeof CSS !== "undefined" && CSS.highlights && typeof Highlight === "function";

    function emit(inst) {
        call(inst.ref, "OnContentChanged", inst.el.innerHTML);
        scheduleCheck(inst);
    }
    function formatState(inst) {
        const sel = document.getSelection();
        if (!sel || sel.rangeCount === 0 || !inst.el.contains(sel.anchorNode)) return;
        const state = ["bold", "italic", "underline"].map(c => { try { return document.queryCommandState(c); } catch { return false; } });
        call(inst.ref, "OnFormatStateChanged", state[0], state[1], state[2]);
    }
    function clearIssues(inst) {
        inst.issues = [];
        if (canHighlight) CSS.highlights.delete("garrelor-issue-" + inst.id);
        hidePopover(inst);
    }
    async function runCheck(inst) {
        const map = textMap(inst.el);
        const issues = (await call(inst.ref, "CheckTextAsync", map.text)) || [];
        clearIssues(inst);
        inst.issues = issues.filter(i => !inst.ignored.has(map.text.substr(i.offset, i.length)))
            .map(i => ({ issue: i, range: rangeFor(map, i.offset, i.length) }))
            .filter(x => x.range);
        if (canHighlight && inst.issues.length > 0) {
            CSS.highlights.set("garrelor-issue-" + inst.id, new Highlight(...inst.issues.map(x => x.range)));
        }
    }
    function scheduleCheck(inst) {
        clearTimeout(inst.checkTimer);
        if (inst.checkDisabled) return;
        inst.checkTimer = setTimeout(() => runCheck(inst), 1500);
    }
    function hidePopover(inst) {
        if (inst.popover) { inst.popover.remove(); inst.popover = null; }
    }
    // A click inside a flagged range offers the suggestions and "Ignore".
    function onClick(inst, e) {
        hidePopover(inst);
        const hit = inst.issues.find(x => Array.from(x.range.getClientRects())
            .some(r => e.clientX >= r.left && e.clientX <= r.right && e.clientY >= r.top && e.clientY <= r.bottom));
        if (!hit) return;
        const pop = document.createElement("div");
        pop.className = "wysiwyg-popover";
        pop.setAttribute("role", "menu");
        pop.style.position = "fixed";
        pop.style.left = e.clientX + "px";
        pop.style.top = (e.clientY + 16) + "px";
        pop.style.zIndex = "1000";
        if (hit.issue.message) {
            const msg = document.createElement("div");
            msg.className = "wysiwyg-popover__message";
            msg.textContent = hit.issue.message;
            pop.appendChild(msg);
        }
        const suggestions = hit.issue.suggestions || [];
        if (suggestions.length === 0) {
            const none = document.createElement("div");
            none.className = "wysiwyg-popover__empty";
            none.textContent = inst.strings.noSuggestions;
            pop.appendChild(none);
        }
        const button = (label, action) => {
            const b = document.createElement("button");
            b.type = "button";
            b.textContent = label;
            b.addEventListener("mousedown", ev => { ev.preventDefault(); action(); hidePopover(inst); });
            pop.appendChild(b);
        };
        for (const s of suggestions.slice(0, 5)) {
            button(s, () => {
                hit.range.deleteContents();
                hit.range.insertNode(document.createTextNode(s));
                inst.el.normalize();
                emit(inst);
            });
        }
        button(inst.strings.ignore, () => {
            inst.ignored.add(hit.range.toString());
            runCheck(inst);
        });
        document.body.appendChild(pop);
        inst.popover = pop;
    }

    window.garreLorWysiwyg = {
        loadCheckDisabled: () => { try { return localStorage.getItem(checkKey) === "true"; } catch { return false; } },
        attach: (el, dotnetRef, html) => {
            const id = nextId++;
            const inst = {
                id, el, ref: dotnetRef, issues: [], ignored: new Set(), popover: null, checkTimer: 0,
                checkDisabled: window.garreLorWysiwyg.loadCheckDisabled(),
                strings: { noSuggestions: "No suggestions", ignore: "Ignore" },
            };
            el.setAttribute("contenteditable", "true");
            el.innerHTML = html || "";
            inst.onInput = () => emit(inst);
            inst.onSelection = () => formatState(inst);
            inst.onClick = (e) => onClick(inst, e);
            inst.onBlur = () => setTimeout(() => hidePopover(inst), 150);
            el.addEventListener("input", inst.onInput);
            el.addEventListener("click", inst.onClick);
            el.addEventListener("blur", inst.onBlur);
            document.addEventListener("selectionchange", inst.onSelection);
            instances.set(id, inst);
            scheduleCheck(inst);
            return id;
        },
        detach: (id) => {
            const inst = instances.get(id);
            if (!inst) return;
            clearTimeout(inst.checkTimer);
            clearIssues(inst);
            inst.el.removeEventListener("input", inst.onInput);
            inst.el.removeEventListener("click", inst.onClick);
            inst.el.removeEventListener("blur", inst.onBlur);
            document.removeEventListener("selectionchange", inst.onSelection);
            instances.delete(id);
        },
        setHtml: (id, html) => {
            const inst = instances.get(id);
            if (!inst) return;
            inst.el.innerHTML = html || "";
            clearIssues(inst);
            scheduleCheck(inst);
        },
        exec: (id, command) => {
            const inst = instances.get(id);
            if (!inst) return;
            inst.el.focus();
            // execCommand raises "input", which reports the new content.
            document.execCommand(command, false, null);
            formatState(inst);
        },
        insertHtml: (id, html) => {
            const inst = instances.get(id);
            if (!inst) return;
            inst.el.focus();
            document.execCommand("insertHTML", false, html);
        },
        insertSceneBreak: (id) => window.garreLorWysiwyg.insertHtml(id, '<hr class="scene-break"><p><br></p>'),
        setLocalisedStrings: (id, noSuggestions, ignore) => {
            const inst = instances.get(id);
            if (inst) inst.strings = { noSuggestions, ignore };
        },
        setCheckDisabled: (id, disabled) => {
            try { localStorage.setItem(checkKey, disabled ? "true" : "false"); } catch { /* storage unavailable */ }
            const inst = instances.get(id);
            if (!inst) return;
            inst.checkDisabled = !!disabled;
            if (inst.checkDisabled) { clearTimeout(inst.checkTimer); clearIssues(inst); }
            else scheduleCheck(inst);
        },
        triggerManualCheck: (id) => {
            const inst = instances.get(id);
            if (inst) return runCheck(inst);
        },
    };

    // ---- campaign editor ----
    const rich = new Map();   // editorId -> { el, ref, saved }
    function richEl(editorId) {
        const entry = rich.get(editorId);
        return entry && entry.el.isConnected ? entry : null;
    }
    function richChanged(entry) {
        call(entry.ref, "OnRichTextChanged", entry.el.innerHTML);
    }
    function restoreSelection(entry) {
        entry.el.focus();
        const sel = document.getSelection();
        sel.removeAllRanges();
        if (entry.saved && entry.el.contains(entry.saved.startContainer)) {
            sel.addRange(entry.saved);
        } else {
            const r = document.createRange();
            r.selectNodeContents(entry.el);
            r.collapse(false);
            sel.addRange(r);
        }
    }
    window.garrelorCampaignEditor = {
        initRichText: (editorId, dotnetRef) => {
            const el = document.getElementById(editorId);
            if (!el) throw new Error("Rich-text editor element '" + editorId + "' not found.");
            el.setAttribute("contenteditable", "true");
            const entry = { el, ref: dotnetRef, saved: null };
            el.addEventListener("input", () => richChanged(entry));
            rich.set(editorId, entry);
        },
        setRichTextHtml: (editorId, html) => {
            const entry = richEl(editorId);
            if (entry) entry.el.innerHTML = html || "";
        },
        saveRichTextSelection: (editorId) => {
            const entry = richEl(editorId);
            const sel = document.getSelection();
            if (entry && sel && sel.rangeCount > 0 && entry.el.contains(sel.anchorNode)) {
                entry.saved = sel.getRangeAt(0).cloneRange();
            }
        },
        insertLinkAtSavedSelection: (editorId, href, text) => {
            const entry = richEl(editorId);
            if (!entry) return;
            restoreSelection(entry);
            const range = document.getSelection().getRangeAt(0);
            const a = document.createElement("a");
            a.href = href;
            a.textContent = range.collapsed ? (text || href) : range.toString();
            range.deleteContents();
            range.insertNode(a);
            entry.saved = null;
            richChanged(entry);
        },
        insertTextAtSavedSelection: (editorId, text) => {
            const entry = richEl(editorId);
            if (!entry) return;
            restoreSelection(entry);
            document.execCommand("insertText", false, text || "");
            entry.saved = null;
        },
        execRichText: (editorId, command) => {
            const entry = richEl(editorId);
            if (!entry) return;
            entry.el.focus();
            document.execCommand(command, false, null);
        },
        // Block canvas: blocks (.block-card[data-block-index]) are dragged to reorder
        // (OnReorder(from, to)); palette buttons ([data-palette-type]) are dragged onto the canvas to
        // insert (OnInsert(type, index)).
        init: (canvasId, dotnetRef) => {
            const canvas = document.getElementById(canvasId);
            if (!canvas) throw new Error("Campaign canvas '" + canvasId + "' not found.");
            const root = canvas.closest(".block-editor") || document;
            root.querySelectorAll("[data-palette-type]").forEach(b => {
                b.setAttribute("draggable", "true");
                b.addEventListener("dragstart", e => {
                    e.dataTransfer.setData("text/x-garrelor-block-type", b.getAttribute("data-palette-type"));
                    e.dataTransfer.effectAllowed = "copy";
                });
            });
            const live = () => document.getElementById(canvasId);
            const dropIndex = (e) => {
                const cards = Array.from(live().querySelectorAll(".block-card[data-block-index]"));
                for (const c of cards) {
                    const r = c.getBoundingClientRect();
                    if (e.clientY < r.top + r.height / 2) return Number(c.getAttribute("data-block-index"));
                }
                return cards.length;
            };
            document.addEventListener("dragstart", e => {
                const card = e.target.closest && e.target.closest(".block-card[data-block-index]");
                if (!card || !live() || !live().contains(card)) return;
                e.dataTransfer.setData("text/x-garrelor-block-index", card.getAttribute("data-block-index"));
                e.dataTransfer.effectAllowed = "move";
            });
            document.addEventListener("dragover", e => {
                if (live() && live().contains(e.target)) e.preventDefault();
            });
            document.addEventListener("drop", e => {
                const c = live();
                if (!c || !c.contains(e.target)) return;
                e.preventDefault();
                const to = dropIndex(e);
                const type = e.dataTransfer.getData("text/x-garrelor-block-type");
                const from = e.dataTransfer.getData("text/x-garrelor-block-index");
                if (type) call(dotnetRef, "OnInsert", type, to);
                else if (from !== "") {
                    const f = Number(from);
                    call(dotnetRef, "OnReorder", f, to > f ? to - 1 : to);
                }
            });
            const makeDraggable = () => live() && live().querySelectorAll(".block-card[data-block-index]").forEach(c => c.setAttribute("draggable", "true"));
            makeDraggable();
            new MutationObserver(makeDraggable).observe(canvas.parentElement || canvas, { childList: true, subtree: true });
        },
    };
})();
