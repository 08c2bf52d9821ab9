/*
 * Posts a client event as JSON to the probe route under the configured API URL. The method is
 * async void, so callers never wait for it, and any failure is logged to the console instead of
 * thrown.
 */
using System.Net.Http.Json;
using Elnebex.Lib.Data;
using Elnebex.Web.Shared;

namespace Elnebex.Web.Client.Js;

/// <summary>Reports client events to the API's probe endpoint.</summary>
public static class WebProbe
{
    private static readonly HttpClient Http = new();

    public static async void LogProbe(ClientEventData data)
    {
        try
        {
            using var _ = await Http.PostAsJsonAsync($"{ElnebexWebClientConf.Default.ApiUrl.TrimEnd('/')}/probe", data);
        }
        catch (Exception e)
        {
            Console.WriteLine($"Probe {data.Source}.{data.EventId} not sent: {e.Message}");
        }
    }
}
