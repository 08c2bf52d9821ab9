// The project's own interop functions, called from C# by name.

// Width and height of an image given as a data URI.
window.getImageSize = (src) => new Promise((resolve, reject) => {
    const img = new Image();
    img.onload = () => resolve([img.naturalWidth, img.naturalHeight]);
    img.onerror = () => reject(new Error("Unable to load image"));
    img.src = src;
});

// Scrolls smoothly to the element of the id.
window.dScrollTo = (id) => {
    document.getElementById(id)?.scrollIntoView({ behavior: "smooth", block: "start" });
};

// Ads, through the Freestar script that index.html loads.
window.elnebexAds = {
    fs: () => window.freestar,
    onPageview: () => window.freestar?.trackPageview?.(),
    footerSupported: () => !!window.freestar?.supportsStickyFooter,
    newFooter: () => window.freestar?.newStickyFooter?.("elnebex_footer"),
    deleteFooter: () => window.freestar?.deleteStickyFooter?.("elnebex_footer"),
    isLikelyMobile: () => /Mobi|Android/i.test(navigator.userAgent),
    primisSetDefaultFloat: (floating) => { window.elnebexPrimisFloat = floating; },
    newVideo: (containerId, placementName) => window.freestar?.newVideo?.(containerId, placementName, window.elnebexPrimisFloat,
        (eventId, json) => DotNet.invokeMethodAsync("Elnebex.Web.Client", "OnPrimisCallback", eventId, json)),
    deleteVideo: (containerId) => window.freestar?.deleteVideo?.(containerId),
    newStandAlonePlayer: (placementName, dotnet) => window.freestar?.newStandAlonePlayer?.(placementName,
        (state) => dotnet.invokeMethodAsync("OnJsCallback", JSON.stringify(state))),
    deleteStandAlonePlayer: (placementName) => window.freestar?.deleteStandAlonePlayer?.(placementName),
};

// Captcha widgets, through the Turnstile script that index.html loads.
window.elnebexTurnstile = {
    isReady: () => !!window.turnstile,
    render: (selector, dotnet, sitekey, action, theme) => window.turnstile.render(selector, {
        sitekey, action, theme,
        callback: (token) => dotnet.invokeMethodAsync("OnTurnstileSuccess", token),
    }),
    reset: (widgetId) => window.turnstile.reset(widgetId),
    remove: (widgetId) => window.turnstile.remove(widgetId),
};

// Support chat, through the Zendesk script that index.html loads.
window.zeIdentify = (email, name) => window.zE?.("messenger", "identify", { email, name });
window.zeActivate = () => window.zE?.("messenger", "open");
