using Microsoft.JSInterop;

namespace Elnebex.Web.Client.Shared;

/// <summary>
/// Renders captcha widgets through the Turnstile script that index.html loads
/// (its stand-in in stubs/web for local runs).
/// </summary>
public class TurnstileService
{
    private readonly IJSRuntime _js;

    public TurnstileService(IJSRuntime js)
    {
        _js = js;
    }

    /// <summary>Waits until the captcha script has loaded.</summary>
    public async Task WaitUntilReady()
    {
        while (!await _js.InvokeAsync<bool>("elnebexTurnstile.isReady"))
        {
            await Task.Delay(100);
        }
    }

    /// <summary>Renders a widget in the element of the selector; its token goes to dotNetReference's OnTurnstileSuccess.</summary>
    public string Render<T>(string selector, DotNetObjectReference<T>? dotNetReference, string sitekey, string action, string theme)
        where T : class =>
        ((IJSInProcessRuntime)_js).Invoke<string>("elnebexTurnstile.render", selector, dotNetReference, sitekey, action, theme);

    public void ResetWidgetId(string widgetId) => ((IJSInProcessRuntime)_js).InvokeVoid("elnebexTurnstile.reset", widgetId);

    public void RemoveWidgetId(string widgetId) => ((IJSInProcessRuntime)_js).InvokeVoid("elnebexTurnstile.remove", widgetId);
}
