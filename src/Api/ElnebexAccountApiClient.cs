/*
 * Sends account API calls as JSON to the configured API address, adding the logged-in key as a
 * header when one is present. Call serializes a call's Input and stores the decoded answer in its
 * Output.
 */
using System.Net.Http.Json;
using Elnebex.Lib.Objects.Api;
using Elnebex.Web.Shared;

namespace Elnebex.Web.Client.Api;

/// <summary>Calls the account API with the logged-in key.</summary>
public class ElnebexAccountApiClient
{
    private readonly HttpClient _http;
    private readonly Func<string?> _apiKey;

    /// <summary>
    /// apiKey is read again on each request, so a login or logout takes effect on the next call.
    /// </summary>
    public ElnebexAccountApiClient(HttpClient http, Func<string?> apiKey)
    {
        _http = http;
        _apiKey = apiKey;
    }

    public HttpRequestMessage ToAuthenticatedHttpRequest(HttpMethod method, Uri url, HttpContent? content)
    {
        var request = new HttpRequestMessage(method, url) { Content = content };
        if (_apiKey() is { } key)
        {
            request.Headers.Add(ElnebexWorkApiClient.HeaderApiKey, key);
        }
        return request;
    }

    /// <summary>Sends the call's Input and fills its Output. A non-success status throws HttpRequestException.</summary>
    public async Task Call(IApiCall call, CancellationToken ct = default)
    {
        var url = new Uri($"{ElnebexWebClientConf.Default.ApiUrl.TrimEnd('/')}/{call.Path}");
        // The input is serialized as its runtime type, so the properties of derived types are
        // sent; with no input the request has no body.
        var content = call.InputObject == null ? null : JsonContent.Create(call.InputObject, call.InputObject.GetType());
        using var response = await _http.SendAsync(ToAuthenticatedHttpRequest(call.Method, url, content), ct);
        response.EnsureSuccessStatusCode();
        call.SetOutput(await response.Content.ReadFromJsonAsync(call.OutputType, cancellationToken: ct));
    }
}
