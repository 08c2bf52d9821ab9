/*
 * Wraps calls to the page script's elnebexAds object through two helpers. Fire sends commands
 * without waiting for them, and Ask runs synchronous yes/no queries. Both catch every exception
 * and write it to the console, so a missing or failing script never throws into the caller.
 */
using Microsoft.JSInterop;

namespace Elnebex.Web.Client.Js;

/// <summary>Calls of the ad provider (Freestar) through the project's interop script, wwwroot/js/elnebex.js.</summary>
public static class AdsJs
{
    /// <summary>Ads are best effort: a failed call is logged, never thrown.</summary>
    private static async void Fire(IJSRuntime js, string identifier, params object?[] args)
    {
        // Fire is async void, so callers cannot await it or see its errors. This catch is the only
        // place an interop failure is handled.
        try
        {
            await js.InvokeVoidAsync(identifier, args);
        }
        catch (Exception e)
        {
            Console.WriteLine($"{identifier}: {e.Message}");
        }
    }

    private static bool Ask(IJSRuntime js, string identifier)
    {
        try
        {
            // Only an in-process runtime can answer synchronously. Any other runtime gives false
            // without calling the script.
            return js is IJSInProcessRuntime inProcess && inProcess.Invoke<bool>(identifier);
        }
        catch (Exception e)
        {
            Console.WriteLine($"{identifier}: {e.Message}");
            // A failed query counts as "no", for example footer not supported or not mobile.
            return false;
        }
    }

    public static void FreestarOnPageview(IJSRuntime js) => Fire(js, "elnebexAds.onPageview");

    public static bool FreestarFooterSupported(IJSRuntime js) => Ask(js, "elnebexAds.footerSupported");

    public static void FreestarNewFooter(IJSRuntime js) => Fire(js, "elnebexAds.newFooter");

    public static void FreestarDeleteFooter(IJSRuntime js) => Fire(js, "elnebexAds.deleteFooter");

    /// <summary>
    /// A false answer can also mean the script threw or the runtime is not in-process, not only
    /// that the device is not mobile.
    /// </summary>
    public static bool IsLikelyMobile(this IJSRuntime js) => Ask(js, "elnebexAds.isLikelyMobile");

    public static void PrimisSetDefaultFloat(this IJSRuntime js, bool isFloating) =>
        Fire(js, "elnebexAds.primisSetDefaultFloat", isFloating);

    public static void FreestarNewVideo(this IJSRuntime js, string containerId, string? placementName) =>
        Fire(js, "elnebexAds.newVideo", containerId, placementName);

    public static void FreestarDeleteVideo(this IJSRuntime js, string containerId) =>
        Fire(js, "elnebexAds.deleteVideo", containerId);

    /// <summary>
    /// The object reference is passed to the script so it can call back into the .NET object.
    /// Creating and disposing the reference stays with the caller.
    /// </summary>
    public static void FreestarNewStandAlonePlayer<T>(this IJSRuntime js, string placementName, DotNetObjectReference<T> callback)
        where T : class => Fire(js, "elnebexAds.newStandAlonePlayer", placementName, callback);

    public static void FreestarDeleteStandAlonePlayer(this IJSRuntime js, string placementName) =>
        Fire(js, "elnebexAds.deleteStandAlonePlayer", placementName);
}
