using System.Net;

namespace Elnebex.Tests;

/// <summary>Answers requests from a script, in order; a step may wait for the test to release it.</summary>
public class ScriptedHandler : HttpMessageHandler
{
    /// <summary>
    /// Each request takes the next step. A request beyond the script makes Dequeue throw
    /// InvalidOperationException.
    /// </summary>
    private readonly Queue<Func<CancellationToken, Task<HttpResponseMessage>>> _steps = new();

    public int Calls { get; private set; }

    /// <summary>The form fields of each request sent, by name.</summary>
    public List<Dictionary<string, string>> Forms { get; } = new();

    public ScriptedHandler Then(HttpStatusCode status, HttpContent content = null)
    {
        _steps.Enqueue(_ => Task.FromResult(new HttpResponseMessage(status) { Content = content ?? new StringContent("") }));
        return this;
    }

    public ScriptedHandler ThenWait(TaskCompletionSource release, HttpStatusCode status, HttpContent content = null)
    {
        _steps.Enqueue(async ct =>
        {
            // Passing the token lets a held step end on cancellation even if it is never released.
            await release.Task.WaitAsync(ct);
            var response = new HttpResponseMessage(status);
            // Without given content, the response keeps its default content.
            response.Content = content ?? response.Content;
            return response;
        });
        return this;
    }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
    {
        // Counted before the step runs, so a request held by ThenWait already counts.
        Calls++;
        if (request.Content is MultipartFormDataContent form)
        {
            var fields = new Dictionary<string, string>();
            // PNG parts are left out, so Forms holds only text fields. A repeated name keeps its
            // last value.
            foreach (var part in form.Where(p => p.Headers.ContentType?.MediaType != "image/png"))
            {
                fields[part.Headers.ContentDisposition!.Name!.Trim('"')] = await part.ReadAsStringAsync(ct);
            }
            Forms.Add(fields);
        }
        return await _steps.Dequeue()(ct);
    }

    /// <summary>An image answer, as the service gives it.</summary>
    public ScriptedHandler ThenImage()
    {
        var image = new ByteArrayContent(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' });
        image.Headers.ContentType = new("image/png");
        return Then(HttpStatusCode.OK, image);
    }
}

/// <summary>A memory stream that tells whether it was closed.</summary>
public class TrackedStream(byte[] data) : MemoryStream(data)
{
    public bool Disposed { get; private set; }

    protected override void Dispose(bool disposing)
    {
        Disposed = true;
        base.Dispose(disposing);
    }
}
