using System;

namespace GarreLor.Ads.PropellerAds.Web;

/// <summary>
/// Script text for the worker that replaces any stale Monetag push worker
/// previously registered at the app's own `/sw.js`.
///
/// The self-cleanup worker runs on `install`/`activate`: it unsubscribes the
/// live push subscription, unregisters itself and claims its clients. It also
/// keeps no-op <c>push</c> and closing <c>notificationclick</c> listeners so no
/// notification is shown in the meantime.
/// </summary>
public static class MonetagServiceWorker
{
    /// <summary>The worker body served at the app's own `/sw.js` when push is
    /// disabled or no verification script is configured.</summary>
    public const string SelfUnregisterScript = @"// GarreLor: Monetag web push is disabled. This worker replaces any stale
// Monetag push worker previously registered at /sw.js: it unsubscribes the
// push subscription, unregisters itself, and swallows push events so no
// notification is shown in the meantime.
self.addEventListener('install', function (e) { self.skipWaiting(); });
self.addEventListener('activate', function (e) {
  e.waitUntil((async function () {
    try {
      var sub = await self.registration.pushManager.getSubscription();
      if (sub) { await sub.unsubscribe(); }
    } catch (err) {}
    try { await self.registration.unregister(); } catch (err) {}
    try { await self.clients.claim(); } catch (err) {}
  })());
});
self.addEventListener('push', function (e) { /* suppressed while disabled */ });
self.addEventListener('notificationclick', function (e) { e.notification.close(); });";

    /// <summary>
    /// Resolves what `/sw.js` serves. When push is enabled and the operator
    /// has configured the network's own verification script, that script is
    /// served verbatim so push keeps working; otherwise the self-unregister
    /// worker is served in its place.
    /// </summary>
    public static string ResolveBody(bool enabled, string? verificationScript)
    {
        // Disabled always wins, even over a configured script. A null, empty or whitespace-only
        // script counts as absent, so a blank setting can never serve an empty worker at `/sw.js`.
        if (!enabled || string.IsNullOrWhiteSpace(verificationScript))
            return SelfUnregisterScript;
        // The check above rules out null here, which is why the null-forgiving operator is used.
        return verificationScript!;
    }
}
