using System.Net;
using Elnebex.Web.Shared;

namespace Elnebex.Web.Client.Api;

/// <summary>The request was refused before it ran. Code 0: rate-limited, try again later.</summary>
public class SubmitException : Exception
{
    public SubmitException(int code) : base($"Submit refused with code {code}")
    {
        Code = code;
    }

    public int Code { get; }
}

/// <summary>Sends jobs to the image service.</summary>
public class ElnebexWorkApiClient
{
    public const string HeaderApiKey = "x-elnebex-key";

    private readonly HttpClient _http;

    public ElnebexWorkApiClient(HttpClient http)
    {
        _http = http;
    }

    /// <summary>
    /// A free job goes to the free route without a key; a paid one is charged to the key's account.
    /// Answers the response as it is, except a refusal (rate limit, forbidden), which throws.
    /// </summary>
    public async Task<HttpResponseMessage> SubmitFreeOrPaidRequest(string functionId, HttpContent content,
        CancellationToken ct, string? apiKey, bool isPaid)
    {
        var route = isPaid ? functionId : "free/" + functionId;
        var request = new HttpRequestMessage(HttpMethod.Post, $"{ElnebexWebClientConf.Default.ApiUrl.TrimEnd('/')}/{route}")
        {
            Content = content,
        };
        if (isPaid && apiKey != null)
        {
            request.Headers.Add(HeaderApiKey, apiKey);
        }

        var response = await _http.SendAsync(request, ct);
        return response.StatusCode switch
        {
            HttpStatusCode.TooManyRequests => throw new SubmitException(0),
            HttpStatusCode.Forbidden => throw new SubmitException((int)response.StatusCode),
            _ => response,
        };
    }
}
