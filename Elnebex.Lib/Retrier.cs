/*
 * Runs an async task with retries. The task itself decides, from each result or exception, whether
 * another attempt is worth making, while RetryParameters sets the attempt limit and the back-off.
 * Shared presets give five attempts, a single attempt, or retries until cancelled.
 */
namespace Elnebex.Lib;

/// <summary>How often and how fast a task is retried.</summary>
public class RetryParameters
{
    /// <summary>Total attempts; null retries until cancelled.</summary>
    public int? MaxAttempts { get; init; } = 5;
    public TimeSpan InitialDelay { get; init; } = TimeSpan.FromMilliseconds(500);
    public TimeSpan MaxDelay { get; init; } = TimeSpan.FromSeconds(10);

    public static readonly RetryParameters DefaultNetwork = new();
    public static readonly RetryParameters DefaultOnce = new() { MaxAttempts = 1 };
    public static readonly RetryParameters DefaultInfinite = new() { MaxAttempts = null };
}

/// <summary>Task run by a <see cref="Retrier"/>.</summary>
public interface IRetriable<T>
{
    Task<T> Run();
    bool ShouldRetryOnResult(T result);
    bool ShouldRetryOnException(Exception exception);
}

/// <summary>Runs a task, retrying with exponential back-off while it asks for it.</summary>
public class Retrier
{
    private readonly RetryParameters _parameters;

    public Retrier(RetryParameters parameters)
    {
        _parameters = parameters;
    }

    public async Task<T> RunProcessing<T>(IRetriable<T> task, CancellationToken ct)
    {
        var delay = _parameters.InitialDelay;
        for (var attempt = 1; ; attempt++)
        {
            ct.ThrowIfCancellationRequested();
            // On the final attempt the result is returned whatever it is, and any exception
            // propagates; a MaxAttempts of 0 or less acts like 1.
            var last = _parameters.MaxAttempts is { } max && attempt >= max;
            try
            {
                var result = await task.Run();
                if (last || !task.ShouldRetryOnResult(result))
                {
                    return result;
                }
            }
            catch (Exception e) when (e is not OperationCanceledException && !last && task.ShouldRetryOnException(e))
            {
                // Reached only for a retriable exception on a non-final attempt; cancellation and
                // exceptions the task won't retry leave the loop at once.
                Console.WriteLine($"Retrier: attempt {attempt} failed: {e.GetType().Name}");
            }

            await Task.Delay(delay, ct);
            // Doubles the delay up to MaxDelay: with the defaults the waits are 0.5, 1, 2 and 4 s
            // across five attempts, and longer runs stay at 10 s.
            delay = TimeSpan.FromTicks(Math.Min(delay.Ticks * 2, _parameters.MaxDelay.Ticks));
        }
    }
}
