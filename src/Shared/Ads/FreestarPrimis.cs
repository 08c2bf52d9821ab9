/*
 * Hosts a Primis video player in a fixed div and relays the player's script events to .NET. Script
 * calls the static OnPrimisCallback, which raises the static OnPrimisEvent for every subscribed
 * instance and logs the event to WebProbe with the shared floating flag. On the client,
 * OnInitialized chooses the floating default once for all instances and subscribes. The first
 * render then creates the player in the div, SmartRefreshAd recreates it, and Dispose
 * unsubscribes.
 */
using System;
using Elnebex.Lib.Data;
using Elnebex.Web.Client.Js;
using Elnebex.Web.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Elnebex.Web.Client.Shared.Ads;

public class FreestarPrimis : ComponentBase, IVideoAdComponent
{
    [Inject]
    private ElnebexClientController Controller { get; set; } = null!;

    [Inject]
    private IJSRuntime JsRuntime { get; set; } = null!;

    [Inject]
    ElnebexClientInfo Info { get; set; } = null!;

    [Parameter]
    public string? PlacementName { get; set; }

    int _adCount = 0;
    bool _scheduledClose = false;

    bool _disposed = false;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // NewPlayer and DeletePlayer address the player by this same literal id.
        builder.AddMarkupContent(0, "<div id=\"elnebex-primis\"></div>");
    }

    string GetDefaultPlacementName()
    {
        // The placement is picked from the script's mobile guess: desktop gets the plain container
        // name and likely-mobile devices get the _Mobile one.
        if (!JsRuntime.IsLikelyMobile())
        {
            return "FreeStarVideoAdContainer";
        }
        return "FreeStarVideoAdContainer_Mobile";
    }

    public delegate void PrimisCallback(string eventId, string json);
    /// <summary>
    /// This event is static, so one script callback reaches every instance that subscribed in
    /// OnInitialized.
    /// </summary>
    public static event PrimisCallback? OnPrimisEvent;

    private void OnEvent(string eventId, string json)
    {
        // Debug output is opt-in and appears only when the raw local-storage value is exactly
        // "true".
        if (Controller.GetRawLocalStorage("show_primis_events") == "true")
        {
            Console.WriteLine($"fs: {nameof(FreestarPrimis)}.{nameof(OnEvent)}: {eventId}: {json}");
        }

        switch (eventId)
        {
            // Only completed ads change state here, and every other event id is ignored.
            case "adCompleted":
                _adCount++;
                break;
        }
    }

    /// <summary>
    /// Stays null until the first client-side initialization. From then on, every logged event
    /// carries the flag.
    /// </summary>
    static bool? _isFloating;

    [JSInvokable]
    public static void OnPrimisCallback(string eventId, string json)
    {
        // Subscribers are raised before the payload is normalized, so they receive the raw string,
        // which may be empty.
        OnPrimisEvent?.Invoke(eventId, json);

        if (string.IsNullOrEmpty(json))
        {
            // An empty payload becomes an empty object so Deserialize gets valid JSON. A non-empty
            // malformed payload still makes Deserialize throw.
            json = "{}";
        }

        var eventData = new JsonObject();
        eventData["primis"] = JsonSerializer.Deserialize<JsonNode>(json);

        if (_isFloating != null)
        {
            eventData["is_floating"] = _isFloating.Value;
        }

        WebProbe.LogProbe(new ClientEventData("FreestarPrimis", eventId, eventData));
    }


    protected override void OnInitialized()
    {
        if (Info.IsClientSide)
        {
            // The static flag makes only the first instance read the experiment and push the
            // default to script.
            if (_isFloating == null)
            {
                var isFloating = Controller.ExperimentIsPrimisFloat();
                _isFloating = isFloating;
                JsRuntime.PrimisSetDefaultFloat(isFloating);
            }

            // A placement passed in by the parent wins, and only a null one gets the device
            // default.
            PlacementName ??= GetDefaultPlacementName();
            OnPrimisEvent += OnEvent;
        }
    }

    protected override void OnAfterRender(bool firstRender)
    {
        if (firstRender)
        {
            if (Info.IsClientSide)
            {
                // This waits for the first render so the target div exists in the DOM before
                // script builds the player in it.
                NewPlayer();
            }
        }
    }

    public void Dispose()
    {
        if (!_disposed)
        {
            // The handler must be removed, or the static event keeps this instance reachable and
            // keeps calling it.
            OnPrimisEvent -= OnEvent;
            _disposed = true;
        }
    }

    void NewPlayer()
    {
        // Each new player starts with a zero ad count and no pending close.
        _adCount = 0;
        _scheduledClose = false;
        JsRuntime.FreestarNewVideo("elnebex-primis", PlacementName);
    }

    private void DeletePlayer()
    {
        _adCount = 0;
        _scheduledClose = false;
        JsRuntime.FreestarDeleteVideo("elnebex-primis");
    }

    /// <summary>
    /// This always rebuilds the player, which also resets the ad count and the scheduled close.
    /// </summary>
    void IVideoAdComponent.SmartRefreshAd()
    {
        //  Primis not smart :(
        NewPlayer();
    }

    void IVideoAdComponent.ScheduleClosing()
    {
        _scheduledClose = true;
    }
}
