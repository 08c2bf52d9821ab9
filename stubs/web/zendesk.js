// Stand-in for the Zendesk support widget, for local runs and tests.
// "identify" keeps the user; "open" shows a panel naming who writes.
(function () {
    let user = { name: "Anonymous" };
    window.zE = function (widget, command, arg) {
        if (widget !== "messenger") return;
        if (command === "identify") {
            user = arg || user;
        } else if (command === "open") {
            let panel = document.getElementById("zendesk-stand-in");
            if (!panel) {
                panel = document.createElement("div");
                panel.id = "zendesk-stand-in";
                panel.style.cssText = "position:fixed;right:16px;bottom:16px;width:300px;padding:12px;background:#333;color:#fff;border-radius:8px;z-index:2000;";
                document.body.appendChild(panel);
            }
            panel.textContent = "Support chat (stand-in). Writing as: " + (user.name || "Anonymous") + (user.email ? " <" + user.email + ">" : "");
        }
    };
})();
