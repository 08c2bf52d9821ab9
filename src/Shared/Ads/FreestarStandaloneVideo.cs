/*
 * Places a Freestar standalone video unit in a div and tracks its state through JSON callbacks
 * from script. NewAd hands the placement id and a DotNetObjectReference to script, which then
 * calls OnJsCallback. Each callback is logged to WebProbe, may trigger an automatic refresh, then
 * becomes LastState and is forwarded to OnStateChanged. All public ad operations queue their work
 * through InvokeAsync, and the AdCreated flag keeps create and delete calls to script paired. An
 * optional one-second loop calls SmartRefreshAd until disposal, and during server rendering Check
 * makes every operation a no-op.
 */
using System;
using System.Threading.Tasks;
using Elnebex.Lib.Data;
using Elnebex.Web.Client.Js;
using Elnebex.Web.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using System.Diagnostics;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Elnebex.Web.Client.Shared.Ads;

public class FreestarStandaloneVideo : ComponentBase, IDisposable, IVideoAdComponent
{
    [Inject]
    ElnebexClientInfo Info { get; set; } = null!;

    [Inject]
    IJSRuntime Js { get; set; } = null!;

    /// <summary>
    /// The name of placement ("unit").
    /// </summary>
    [Parameter]
    public string PlacementName { get; set; } = "elnebex_standalone_video";

    /// <summary>
    /// When placing ad unit, determine whether to automatically create it.
    /// </summary>
    public bool AutoCreateOnCreation { get; set; } = true;

    /// <summary>
    /// Once ad is completed, automatically create a new one to show.
    /// </summary>
    public bool AutoDelete { get; set; } = true;

    /// <summary>
    /// This is a special feature that attempts to keep the ad unit updated by
    /// refreshing it a lot. In practice this actually helps with reliability.
    /// </summary>
    public bool StartBackgroundRefreshLoop { get; set; } = false;

    /// <summary>
    /// This is restarted whenever a unit is created, and SmartRefreshAd compares it against 30
    /// seconds.
    /// </summary>
    private Stopwatch _timeSinceLastAd = new ();

    /// <summary>
    /// Is there an ad placed? Of DeleteAd/NewAd models, this would be true 
    /// after calling NewAd().
    /// </summary>
    public bool AdCreated
    {
        get;
        private set;
    }

    /// <summary>
    /// JsonOpts is case-insensitive, so script keys such as "videoAdStarted" still fill these
    /// properties.
    /// </summary>
    public class VideoAdState
    {
        public bool VideoAdStarted { get; set; }
        public bool VideoAdSkipped { get; set; }
        public bool Completed { get; set; }
        public bool DisplayAdServed { get; set; }
    }

    /// <summary>
    /// Most recent fresh ad state. Useful to see if the video played through,
    /// which might mean more people transitioning over.
    /// </summary>
    public VideoAdState? LastState { get; private set; }

    /// <summary>
    /// If some code needs to receive state changed information, here it is.
    /// </summary>
    [Parameter]
    public EventCallback<VideoAdState?> OnStateChanged { get; set; }

    static JsonSerializerOptions JsonOpts = new JsonSerializerOptions()
    {
        PropertyNameCaseInsensitive = true,
    };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", GetContainerCssClass());
        builder.AddAttribute(2, "style", "text-align: center;");
        // During server rendering only the outer container is emitted. The inner div carries the
        // placement id that script looks up.
        if (Info.IsClientSide)
        {
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "align", "center");
            builder.AddAttribute(5, "data-freestar-ad", "__336x280 __300x250");
            builder.AddAttribute(6, "id", PlacementName);
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// The ad script will call this method whenever new data for an ad is
    /// available.
    /// </summary>
    [JSInvokable]
    public void OnJsCallback(string json)
    {
        // Blank payloads are dropped, leaving LastState unchanged and raising no event.
        if (string.IsNullOrWhiteSpace(json))
        {
            // invalid data
            return;
        }

        // Malformed JSON makes Deserialize throw. Only a literal JSON null reaches this null
        // check.
        var state = JsonSerializer.Deserialize<VideoAdState>(json, JsonOpts);
        if (state == null)
        {
            // invalid data
            return;
        }

        // This is logged before LastState is replaced, so the log pairs the previous state with
        // the new one.
        LogCallback(LastState, state, json);

        if (AutoDelete)
        {
            // For example, previous {VideoAdStarted:true} followed by {Completed:true,
            // DisplayAdServed:false} refreshes the unit. If a display ad was served instead, the
            // unit is kept.
            if (LastState is { VideoAdStarted: true } && state is {Completed:true, DisplayAdServed:false})
            {
                RefreshAd();
            }
        }

        LastState = state;

        // The returned task is not awaited, so handler failures do not surface here.
        OnStateChanged.InvokeAsync(state);
    }

    private void LogCallback(VideoAdState? lastState, VideoAdState state, string json)
    {
        if (state == null) return;
        if (json == null) return;

        // The branches are tested in order and the first match wins, so a state with both
        // VideoAdStarted and Completed is logged as video_new.
        string eventId = "other";
        if (state.VideoAdStarted)
        {
            eventId = "video_new";
        }
        else if (state.DisplayAdServed)
        {
            eventId = "display_new";
        }
        else if (state.VideoAdSkipped)
        {
            eventId = "video_skipped";
        }
        else if (state.Completed && lastState?.VideoAdStarted == true)
        {
            eventId = "video_completed";
        }
        else if (!state.VideoAdStarted)
        {
            eventId = "video_not_started";
        }

        // The anonymous pair is serialized and reparsed because ClientEventData takes a JsonNode.
        var eventData = JsonNode.Parse(JsonSerializer.Serialize(new
        {
            last = lastState,
            curr = state,
        }));

        WebProbe.LogProbe(new ClientEventData("FreestarStandaloneVideo", eventId, eventData));
    }

    protected override void OnInitialized()
    {
        if (Info.IsClientSide)
        {
            // The reference is created once and handed to script by InnerNewAd, which does nothing
            // without it.
            _ref ??= DotNetObjectReference.Create(this);

            if (StartBackgroundRefreshLoop)
            {
                // The loop runs on the thread pool, and SmartRefreshAd marshals each call back
                // through InvokeAsync. It stops within about a second of Dispose setting
                // _disposed.
                Task.Run(async () =>
                {
                    while (!_disposed)
                    {
                        await Task.Delay(1000);
                        SmartRefreshAd();
                    }
                });
            }
        }
    }

    protected override void OnAfterRender(bool firstRender)
    {
        if (firstRender)
        {
            // Creation waits for the first render so the placement div exists before script looks
            // for it.
            if (AutoCreateOnCreation)
            {
                NewAd();
            }
        }
    }

    private bool _disposed = false;

    public void Dispose()
    {
        // This is set first so the background loop and any queued smart refresh stop. DeleteAd
        // still works after _ref is cleared because deletion does not use the reference.
        _disposed = true;
        _ref?.Dispose();
        _ref = null;
        DeleteAd();
    }

    /// <summary>
    /// This returns false during server rendering, where no JS interop can run.
    /// </summary>
    private bool Check()
    {
        if (!Info.IsClientSide)
        {
            return false;
        }
        return true;
    }

    private DotNetObjectReference<FreestarStandaloneVideo>? _ref;

    public void NewAd()
    {
        if (!Check()) return;
        _ = InvokeAsync(async () =>
        {
            InnerNewAd();
        });
    }

    private void InnerNewAd()
    {
        // Creation is skipped if a unit already exists or after Dispose cleared _ref. LastState is
        // reset so the AutoDelete check compares only callbacks from this unit.
        if (!AdCreated && _ref != null)
        {
            AdCreated = true;
            LastState = null;
            _timeSinceLastAd.Restart();
            WebProbe.LogProbe(new ClientEventData("FreestarStandaloneVideo", "unit_new"));
            Js.FreestarNewStandAlonePlayer(PlacementName, _ref);
        }
    }

    public void DeleteAd()
    {
        if (!Check()) return;
        _ = InvokeAsync(async () =>
        {
            InnerDeleteAd();
        });
    }

    public void RefreshAd()
    {
        if (!Check()) return;
        _ = InvokeAsync(async () =>
        {
            // Delete and create run in one dispatched callback, so no other queued work runs
            // between them.
            InnerDeleteAd();
            InnerNewAd();
        });
    }

    public void SmartRefreshAd()
    {
        if (_disposed) return;
        if (!Check()) return;

        _ = InvokeAsync(async () =>
        {
            // This re-check is needed because Dispose may run between queuing this work and
            // executing it.
            if (_disposed) return;

            // For example, a unit created 31 seconds ago is rebuilt, while one created 10 seconds
            // ago is left alone. If no unit exists, one is created now.
            var tooLongSinceSpawn = _timeSinceLastAd.Elapsed.TotalSeconds > 30.0;
            var shouldInvalidate = !AdCreated || tooLongSinceSpawn;
            
            if (shouldInvalidate)
            {
                InnerDeleteAd();
                InnerNewAd();
            }
        });
    }

    private void InnerDeleteAd()
    {
        // Deletion happens only for a created unit, so repeated deletes call script once.
        if (AdCreated)
        {
            AdCreated = false;
            WebProbe.LogProbe(new ClientEventData("FreestarStandaloneVideo", "unit_delete"));
            Js.FreestarDeleteStandAlonePlayer(PlacementName);
        }
    }

    private string GetContainerCssClass()
    {
        return "fs-container";
    }

    /// <summary>
    /// Closing is not scheduled for this unit. The method does nothing.
    /// </summary>
    void IVideoAdComponent.ScheduleClosing()
    {
    }
}
