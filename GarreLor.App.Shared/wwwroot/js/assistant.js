// window.garreLorAssistant: the assistant widget's browser side. Consent is kept in localStorage.
// A conversation needs the assistant's realtime service, which this app has no endpoint for on
// its own origin, so open() reports a failed connection ("connect") through
// AssistantInterop.OnConversationFailed and the widget shows its retry view.
(function () {
    const consentKey = "garrelor.assistant.consent";
    let interop = null;
    let tools = [];
    let session = null;

    window.garreLorAssistant = {
        init: (dotnetRef, options) => {
            interop = dotnetRef;
            tools = (options && options.toolNames) || [];
        },
        hasConsent: () => { try { return localStorage.getItem(consentKey) === "granted"; } catch { return false; } },
        grantConsent: () => { try { localStorage.setItem(consentKey, "granted"); } catch { /* storage unavailable */ } },
        open: (sessionInfo, uiOptions) => {
            session = { info: sessionInfo, ui: uiOptions, tools: tools };
            const ref = interop;
            setTimeout(() => {
                if (ref && session) ref.invokeMethodAsync("OnConversationFailed", "connect").catch(() => { /* circuit gone */ });
            }, 0);
        },
        close: () => { session = null; },
        dispose: () => { session = null; interop = null; tools = []; },
    };
})();
