// window.garreLorNotificationsHub: LiveNotificationClient's hub connection. The app has no
// notification hub endpoint on its own origin, so start() answers at once and tells .NET the hub
// is not connected (OnConnected(false)); NotificationPoller then keeps delivering notifications.
// The joined stories are kept so that a later connection could rejoin them.
// window.garreLorPush: browser notification permission through the Notification API.
// window.garreLorHouseAds: routes house-ad click-outs to .NET ("OpenExternal").
(function () {
    let hubRef = null;
    const joinedStories = new Set();

    window.garreLorNotificationsHub = {
        start: async (dotnetRef) => {
            hubRef = dotnetRef;
            await hubRef.invokeMethodAsync("OnConnected", false).catch(() => { /* circuit gone */ });
        },
        stop: () => {
            hubRef = null;
            joinedStories.clear();
        },
        joinStory: (storyId) => { joinedStories.add(storyId); },
        leaveStory: (storyId) => { joinedStories.delete(storyId); },
    };

    window.garreLorPush = {
        // "granted" | "denied" | "default", or "unsupported" without the Notification API.
        getPermissionStatus: () => ("Notification" in window) ? Notification.permission : "unsupported",
        requestPermission: async () => {
            if (!("Notification" in window)) return "unsupported";
            try { return await Notification.requestPermission(); }
            catch { return Notification.permission; }
        },
    };

    // A click on a house ad's link (inside .ad-banner) or a message posted by a house-ad iframe
    // ({ type: "garrelor-house-ad-click", url }) is opened through .NET rather than the web view.
    let houseRef = null;
    function openExternal(url) {
        if (!houseRef || !url) return false;
        houseRef.invokeMethodAsync("OpenExternal", url).catch(() => { /* circuit gone */ });
        return true;
    }
    function onClick(e) {
        const link = e.target && e.target.closest ? e.target.closest(".ad-banner a[href]") : null;
        if (!link) return;
        const href = link.getAttribute("href");
        if (!href || href === "#") return;
        if (openExternal(link.href)) e.preventDefault();
    }
    function onMessage(e) {
        const d = e.data;
        if (d && typeof d === "object" && d.type === "garrelor-house-ad-click" && typeof d.url === "string") {
            openExternal(d.url);
        }
    }
    window.garreLorHouseAds = {
        init: (dotnetRef) => {
            const first = houseRef === null;
            houseRef = dotnetRef;
            if (first) {
                document.addEventListener("click", onClick, true);
                window.addEventListener("message", onMessage);
            }
        },
    };
})();
