using System.Net;

namespace Elnebex.Tests;

/// <summary>Answers requests from a script, in order; a step may wait for the test to release it.</summary>
public class ScriptedHandler : HttpMessageHandler
{
    private readonly Queue<Func<CancellationToken, Task<HttpResponseMessage>>> _steps = new();

    public int Calls { get; private set; }

    public ScriptedHandler Then(HttpStatusCode status, HttpContent content = null)
    {
        _steps.Enqueue(_ => Task.FromResult(new HttpResponseMessage(status) { Content = content ?? new StringContent("") }));
        return this;
    }

    public ScriptedHandler ThenWait(TaskCompletionSource release, HttpStatusCode status)
    {
        _steps.Enqueue(async ct =>
        {
            await release.Task.WaitAsync(ct);
            return new HttpResponseMessage(status);
        });
        return this;
    }

    protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
    {
        Calls++;
        return _steps.Dequeue()(ct);
    }
}
