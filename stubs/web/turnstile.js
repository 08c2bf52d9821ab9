// Stand-in for the Cloudflare Turnstile captcha script, for local runs and tests.
// It renders a box in place of the challenge and hands its callback a fresh token at once.
(function () {
    const widgets = {};
    let next = 0;
    function issue(id) {
        const w = widgets[id];
        if (!w) return;
        w.token = "stand-in-" + w.action + "-" + Math.random().toString(36).slice(2);
        w.box.textContent = "Captcha (stand-in): verified";
        w.callback && w.callback(w.token);
    }
    window.turnstile = {
        render(target, options) {
            const el = typeof target === "string" ? document.querySelector(target) : target;
            const id = "ts-" + (next++);
            const box = document.createElement("div");
            box.className = "turnstile-stand-in";
            box.style.cssText = "border:1px dashed gray;padding:8px;margin:8px auto;max-width:300px;font-size:13px;";
            box.textContent = "Captcha (stand-in): verifying...";
            el && el.appendChild(box);
            widgets[id] = { box, action: options.action || "", callback: options.callback };
            setTimeout(() => issue(id), 300);
            return id;
        },
        reset(id) { setTimeout(() => issue(id), 300); },
        remove(id) { widgets[id]?.box.remove(); delete widgets[id]; },
        getResponse(id) { return widgets[id]?.token; },
    };
})();
