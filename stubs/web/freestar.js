// Stand-in for the Freestar ads script, for local runs and tests.
// It shows a placeholder box where an ad would be and calls the client back as the real player does.
(function () {
    const players = {};
    function box(label) {
        const b = document.createElement("div");
        b.className = "ad-stand-in";
        b.style.cssText = "border:1px dashed #888;color:#888;padding:24px;margin:8px auto;max-width:336px;text-align:center;";
        b.textContent = label;
        return b;
    }
    window.freestar = {
        supportsStickyFooter: true,
        pageviews: 0,
        trackPageview() { this.pageviews++; },
        newStickyFooter(name) {
            if (document.getElementById(name)) return;
            const b = box("Footer ad (stand-in)");
            b.id = name;
            b.style.position = "fixed"; b.style.bottom = "0"; b.style.left = "0"; b.style.right = "0"; b.style.background = "#222";
            document.body.appendChild(b);
        },
        deleteStickyFooter(name) { document.getElementById(name)?.remove(); },
        // Primis video player: events go to the callback as (eventId, json)
        newVideo(containerId, placementName, floating, callback) {
            const el = document.getElementById(containerId);
            if (!el) return;
            el.replaceChildren(box("Video ad (stand-in): " + placementName + (floating ? ", floating" : "")));
            callback("adStarted", JSON.stringify({ placement: placementName }));
            setTimeout(() => callback("adCompleted", JSON.stringify({ placement: placementName })), 1000);
        },
        deleteVideo(containerId) { document.getElementById(containerId)?.replaceChildren(); },
        // Standalone player: its state goes to the callback
        newStandAlonePlayer(placementName, callback) {
            const el = document.getElementById(placementName);
            if (!el) return;
            el.replaceChildren(box("Standalone video ad (stand-in)"));
            players[placementName] = setTimeout(() => {
                callback({ videoAdStarted: true, videoAdSkipped: false, completed: false, displayAdServed: false });
            }, 500);
        },
        deleteStandAlonePlayer(placementName) {
            clearTimeout(players[placementName]);
            document.getElementById(placementName)?.replaceChildren();
        },
    };
})();
