using Elnebex.Lib;
using Elnebex.Lib.Objects.Api;
using Elnebex.Web.Client.Api;

namespace Elnebex.Web.Client.ProcessingTasks;

/// <summary>A task that a <see cref="Retrier"/> runs, saying when to try again.</summary>
public interface IProcessingTask<T> : IRetriable<T>
{
}

/// <summary>Runs a function; retries on any exception but a cancellation.</summary>
public class TaskProcessing<T> : IProcessingTask<T>
{
    private readonly Func<Task<T>> _run;

    public TaskProcessing(Func<Task<T>> run)
    {
        _run = run;
    }

    public Task<T> Run() => _run();

    public bool ShouldRetryOnResult(T result) => false;

    public bool ShouldRetryOnException(Exception exception) => exception is not OperationCanceledException;
}

/// <summary>A call of the account API: retried on network errors and server errors, not on a refusal (4xx).</summary>
public abstract class AccountCallTask<TCall, TOut> : IProcessingTask<TOut> where TCall : IApiCall
{
    private readonly ElnebexAccountApiClient _client;

    protected AccountCallTask(ElnebexAccountApiClient client)
    {
        _client = client;
    }

    protected abstract TCall CreateCall();

    protected abstract TOut GetOutput(TCall call);

    public async Task<TOut> Run()
    {
        var call = CreateCall();
        await _client.Call(call);
        return GetOutput(call);
    }

    public bool ShouldRetryOnResult(TOut result) => false;

    public bool ShouldRetryOnException(Exception exception) =>
        exception is HttpRequestException { StatusCode: null or >= System.Net.HttpStatusCode.InternalServerError };
}

/// <summary>Trades a login link's token for an API key.</summary>
public class AuthRedeemTask : AccountCallTask<PostAuthRedeem, AuthRedeemResult>
{
    private readonly AuthRedeem _input;

    public AuthRedeemTask(ElnebexAccountApiClient client, AuthRedeem input) : base(client)
    {
        _input = input;
    }

    protected override PostAuthRedeem CreateCall() => new() { Input = _input };

    protected override AuthRedeemResult GetOutput(PostAuthRedeem call) => call.Output!;
}

/// <summary>Asks for a login link sent by e-mail.</summary>
public class RequestAuthLinkTask : AccountCallTask<PostAuthLinkRequest, AuthResponse>
{
    private readonly MagicAuthRequest _input;

    public RequestAuthLinkTask(ElnebexAccountApiClient client, MagicAuthRequest input) : base(client)
    {
        _input = input;
    }

    protected override PostAuthLinkRequest CreateCall() => new() { Input = _input };

    protected override AuthResponse GetOutput(PostAuthLinkRequest call) => call.Output!;
}
