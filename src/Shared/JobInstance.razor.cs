/*
 * A Blazor component that submits one job to the work API, retries under set rules, and shows
 * either the result or an error box. OnInitialized moves the Job parameter into _queueJob and
 * starts ProcessJobTask without awaiting it. ProcessJobTask waits a short random delay, runs
 * TryLoop, and passes a success to OnOutput or turns the error code into a message box. Its
 * finally block marks the model finished and raises OnFinish. Dispose cancels the shared token
 * source, which ends pending delays and the retry loop. OnClickClose reports a user cancel through
 * OnClose.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Elnebex.Lib;
using Elnebex.Lib.Objects.Functions;
using Elnebex.Lib.Objects.Functions.Constraints;
using Elnebex.Lib.Objects.Records;
using Elnebex.Lib.Types;
using Elnebex.Web.Client.Api;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Console = System.Console;

namespace Elnebex.Web.Client.Shared;

public partial class JobInstance : ComponentBase, IDisposable
{
    /// <summary>
    /// Cancelled only by Dispose. Its token is shared by TryLoop's requests and retry delays and by
    /// ShortCircuitableDelay, so disposing the component ends every wait this job is in.
    /// </summary>
    private CancellationTokenSource _isDisposed = new();

    [Inject]
    IDialogService Dialogs { get; set; }

    [Inject]
    private ElnebexClientController Controller { get; set; }

    /// <summary>
    /// Wait before each trial after the first, so a free job that keeps getting non-OK statuses
    /// sends a request about every 3 s.
    /// </summary>
    public TimeSpan RetryDelay = TimeSpan.FromSeconds(3);
    /// <summary>
    /// Used when SubmitException has code 0. That trial also counts as a loop pass, so the next
    /// trial waits RateLimitDelay plus RetryDelay, about 33 s by default.
    /// </summary>
    public TimeSpan RateLimitDelay = TimeSpan.FromSeconds(30);

    /// <summary>
    /// Static, so it is shared by all instances. It rises before the work and falls in
    /// ProcessJobTask's finally, so it also drops when the job throws or is cancelled.
    /// </summary>
    private static int _liveCount = 0;

    public static int GetLiveCount()
    {
        return _liveCount;
    }

    private const bool ShowDebug = false;

    private const string CloseIcon = "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M19 6.41L17.59 5 12 10.59 6.41 5 5 6.41 10.59 12 5 17.59 6.41 19 12 13.41 17.59 19 19 17.59 13.41 12 19 6.41z\"/>";

    /// <summary>
    /// Set in the finally block, so it becomes true after success, failure and cancellation alike.
    /// </summary>
    private bool _isFinished = false;

    /// <summary>
    /// The parent passes this object in and gets the same object back through OnFinish and OnClose.
    /// ProcessJobTask writes IsFinished and WhenFinished, and OnClickClose writes HasBeenCancelled.
    /// </summary>
    public class JobInstanceModel
    {
        public JobToSubmit Job { get; set; }
        public long BatchCount { get; set; }
        public bool IsFinished { get; set; }
        /// <summary>
        /// Holds a Stopwatch.GetTimestamp tick count, not a clock time. It stays 0 until the job
        /// finishes.
        /// </summary>
        public long WhenFinished { get; set; }
        public bool HasBeenCancelled { get; set; }

        public static JobInstanceModel FromJobBatchCount(JobToSubmit job, long batchCount)
        {
            return new JobInstanceModel()
            {
                Job = job,
                BatchCount = batchCount,
                IsFinished = false,
                WhenFinished = 0L,
                HasBeenCancelled = false,
            };
        }
    }

    public record JobToSubmit(
        string FunctionId,
        ElnebexValueMap Inputs,
        bool IsPaid, 
        Guid IdempotencyKey);

    [Parameter]
    public JobInstanceModel Job { get; set; }

    [Parameter]
    public EventCallback<JobInstanceModel> OnFinish { get; set; }

    [Parameter]
    public EventCallback<JobInstanceModel> OnClose { get; set; }

    /// <summary>
    /// From here on the running job reads only _queueJob. The task is started through InvokeAsync
    /// and not awaited, so initialization returns at once.
    /// </summary>
    protected override void OnInitialized()
    {
        _queueJob = Job;
        Job = null;
        InvokeAsync(ProcessJobTask);
    }

    private bool _showError = false;
    private string _errorTitle = null;
    private string _errorMessage = null;
    private MarkupString _errorMessageMarkup = new();
    
    private async Task ProcessJobTask()
    {
        try
        {
            ++_liveCount;
            await InnerProcessJobTask();
        }
        finally
        {
            --_liveCount;
            _isFinished = true;
            _queueJob.IsFinished = true;
            // Ticks are only meaningful when compared with other Stopwatch timestamps, for example
            // to order finished jobs.
            _queueJob.WhenFinished = Stopwatch.GetTimestamp();
            // Raised for every outcome, including errors and cancellation, because it sits in
            // finally.
            await OnFinish.InvokeAsync(_queueJob);
            StateHasChanged();
        }
    }

    private async Task InnerProcessJobTask()
    {
        // A missing model or job throws here; the finally block in ProcessJobTask still runs.
        var job = _queueJob?.Job ?? throw new InvalidOperationException("Job is null");
        // Random.Shared.Next(0, 300) gives 0 to 299 ms, so instances started together don't all
        // send in the same instant.
        var initialDelay = ComputeInitialDelay(job);
        await ShortCircuitableDelay(initialDelay);
        // If the component was disposed during the delay, no request is sent.
        if (_isDisposed.IsCancellationRequested)
        {
            return;
        }

        StateHasChanged();
        // A null code with a non-null response means the loop ended on HTTP 200.
        var (errorCode, successResponse) = await TryLoop(job);

        if (errorCode == null && successResponse != null)
        {
            // Skips showing output when the component was disposed while the request ran.
            if (_isDisposed.IsCancellationRequested)
            {
                return;
            }

            // We do it this way to make the code more portable
            // ... in case we ever want to use check job result in some other way.
            OnOutput((job.IsPaid, job.Inputs, successResponse));
        }
        else if (errorCode == "bad_request")
        {
            // bad_request is the only error returned together with its response, whose body is
            // parsed for validation details.
            await ShowBadRequestError(successResponse!);
        }
#pragma warning disable CS0162
        else if (errorCode == "conflict")
#pragma warning restore CS0162
        {
            await ShowMessageBox(
                "HTTP Conflict", 
                "There was an error while waiting for the request to complete. It's possible that the request is still being processed in the background. If that's the case it should appear in your history shortly.");
        }
        else if (errorCode == "payment_required")
        {
            await ShowMessageBox(
                "Balance too low", 
                "Your account balance is too low to process this request. Please top up your account.");
        }
        else if (errorCode == "canceled")
        {
            // NOOP at the moment
        }
#pragma warning disable CS0162
        else if (errorCode == null)
#pragma warning restore CS0162
        {
            // Reached when the loop runs out of trials without an OK, for example a paid job whose
            // single trial got a 500 or an HttpRequestException.
            await ShowMessageBox(
                "Error",
                "An error occurred while processing your request. Please try again later." );
        }
        else
        {
            // Covers unauthorized and submit_error_N codes; for example, code 3 is shown as
            // "submit_error_3".
            await ShowMessageBox(
                "Error",
                "Couldn't process the request due to an error code: " + errorCode);
        }
    }

    private static TimeSpan ComputeInitialDelay(JobToSubmit job)
    {
        return TimeSpan.FromMilliseconds(Random.Shared.Next(0, 300));
    }

    /// <summary>
    /// Builds an HTML list from the problem details. Keys and messages are HTML-encoded because the
    /// result is rendered as raw markup.
    /// </summary>
    private async Task ShowBadRequestError(HttpResponseMessage response)
    {
        StringBuilder message = new StringBuilder(1024);

        try
        {
            // If the body is not valid JSON, the JsonException handler below writes a generic
            // bad_request message instead.
            var data = await response.Content.ReadFromJsonAsync<LightValidationProblemDetails>();
            var title = data?.Title;

            message.Append("Couldn't process the request due to the following errors:" );
            
            // Without an Errors map, only the lead sentence is shown.
            if (data?.Errors != null)
            {
                message.Append("<br><br>");
                message.Append("<ul style=\"margin:initial; padding:initial; list-style: initial;\">");
                foreach (var (key, values) in data.Errors)
                {
                    message.Append("<li style=\"margin:initial; padding:initial;\">");
                    message.Append(WebUtility.HtmlEncode(key));
                    message.Append(": ");
                    // Joins several errors for one key with commas, for example "Prompt: too long,
                    // empty".
                    var firstError = true;
                    foreach (var error in values)
                    {
                        if (firstError)
                        {
                            firstError = false;
                        }
                        else
                        {
                            message.Append(", ");
                        }

                        message.Append(WebUtility.HtmlEncode(TryFormatValidationError(error)));
                    }
                    message.Append("</li>");
                }
                message.Append("</ul>");
            }
        }
        catch (JsonException)
        {
            message.Append("Couldn't process the request due to an error code: bad_request");
        }

        await ShowMessageBox(
            "Error",
            new MarkupString(message.ToString()));
    }

    private string TryFormatValidationError(string value)
    {
        // A value that names a ConstraintError member is turned into readable text. Any other text
        // is returned unchanged.
        if (Enum.TryParse(value, out ConstraintError constraintError))
        {
            return constraintError.HumanifyConstraintError();
        }
        else
        {
            return value;
        }
    }

    private async Task<(string?, HttpResponseMessage?)> TryLoop(JobToSubmit job)
    {
        // A paid job gets one trial, so its request is never repeated. A free job retries until it
        // gets an OK, a terminal status or a cancel.
        int maxTrials = job.IsPaid ? 1 : Int32.MaxValue;
        
        // Built once; the same content object is passed to every trial.
        var content = BuildHttpRequestContent(job.Inputs);
        var ct = _isDisposed.Token;

        HttpResponseMessage? response = null;
        
        Console.WriteLine($"Try loop: max={maxTrials}");
        
        for (int i = 0; i < maxTrials; i++)
        {
            // Checked at the start of each trial, so a cancel during a rate-limit wait stops the
            // loop here.
            if (ct.IsCancellationRequested)
            {
                Console.WriteLine("task canceled (loop), abort");
                return ("canceled", null);
            }

            try
            {
                if (i > 0)
                {
                    // A cancel during this delay throws TaskCanceledException, which the catch
                    // below turns into "canceled".
                    await Task.Delay(RetryDelay, ct);
                }

                Console.WriteLine($"Send request: {job.FunctionId}: trial {i}");
                response = await Controller.WorkApiClient.SubmitFreeOrPaidRequest(
                    job.FunctionId, 
                    content,
                    ct,
                    Controller?.State?.Persistent?.ApiKey,
                    job.IsPaid);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    Console.WriteLine("HTTP:OK code, return.");
                    break;
                }

                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    Console.WriteLine("HTTP:Unauthorized code, return.");
                    return ("unauthorized", null);
                }

                if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    Console.WriteLine("HTTP: BadRequest, return.");
                    return ("bad_request", response);
                }

                if (response.StatusCode == HttpStatusCode.Conflict)
                {
                    Console.WriteLine("HTTP: Conflict, return.");
                    return ("conflict", null);
                }

                if (response.StatusCode == HttpStatusCode.PaymentRequired)
                {
                    Console.WriteLine("HTTP: PaymentRequired, return.");
                    return ("payment_required", null);
                }

                // Other statuses, for example 500 or 429, lead to another trial. For a paid job
                // the loop ends here and returns (null, null).
                Console.WriteLine("HTTP:non-OK, retry");
            }
            catch (SubmitException e)
            {
                Console.WriteLine($"Submit error code: {e.Code}");
                
                // Code 0 is treated as retryable after the rate-limit wait. Any other code ends
                // the loop with submit_error_{code}.
                if (e.Code == 0)
                {
                    Console.WriteLine("Retrying...");
                    await ShortCircuitableDelay(RateLimitDelay);
                }
                else
                {
                    Console.WriteLine("Abort");
                    return ($"submit_error_{e.Code}", null);
                }
            }
            catch (TaskCanceledException e) when (e.InnerException is TimeoutException)
            {
                Console.WriteLine("HTTP Timeout exception, retry...");
                continue;
            }
            catch (TaskCanceledException e)
            {
                Console.WriteLine("task canceled (during HTTP), abort");
                // We're supposed to cooperate in cancellation, so we return cancel, as opposed to rethrowing the exception
                return ("canceled", null);
            }
            catch (HttpRequestException e)
            {
                Console.WriteLine("http exception, retry...");
            }
        }

        // The response is returned only if the last one was OK. Running out of trials returns
        // (null, null).
        return (null, response?.StatusCode == HttpStatusCode.OK ? response : null);
    }

    private static MultipartFormDataContent BuildHttpRequestContent(ElnebexValueMap input)
    {
        var multipartBuilder = new MultipartBuilder();

        foreach (var (key, value) in input)
        {
            // Each map entry becomes one multipart part named by its key, holding the entry's
            // Value.
            multipartBuilder.Add(key, value.Value);
        }

        return multipartBuilder.Content;
    }

    public void Dispose()
    {
        // Only signals the token. The running task then ends through its own finally block.
        _isDisposed.Cancel();
    }

    private void OnOutput((bool, ElnebexValueMap, HttpResponseMessage) obj)
    {
        // The entry is read from the response headers and passed to the controller.
        ElnebexEntry? elnebexEntry = ElnebexClientController.ExtractEntryFromHeaders(obj.Item3.Headers);
        Controller.TryUpdateEntry(elnebexEntry);

        // The seed comes from the submitted inputs, not from the response. It is cleared when the
        // inputs have no numeric "seed".
        if (obj.Item2.TryGetNumeric("seed", out var seed))
        {
            OutputSeed = seed.ToString();
        }
        else
        {
            OutputSeed = null;
        }

        InvokeAsync(async () => await _jobResponseView.Update(obj.Item3));
        
        StateHasChanged();
    }

    private string OutputSeed { get; set; } = null;

    /// <summary>
    /// Plain-text variant. It resets the markup so only one kind of message is shown. It has no
    /// awaits, so it completes synchronously.
    /// </summary>
    private async Task ShowMessageBox(string title, string message)
    {
        _showError = true;
        _errorTitle = title;
        _errorMessage = message;
        _errorMessageMarkup = new MarkupString();

        StateHasChanged();
    }
    
    /// <summary>
    /// Markup variant. The message is rendered as HTML, so callers must encode any text that came
    /// from outside, as ShowBadRequestError does.
    /// </summary>
    private async Task ShowMessageBox(string title, MarkupString message)
    {
        _showError = true;
        _errorTitle = title;
        _errorMessage = null;
        _errorMessageMarkup = message;

        StateHasChanged();
    }

    private Color GetProgressColor()
    {
        return Color.Success;
    }

    /// <summary>
    /// A delay that returns normally when the component is disposed. Callers check _isDisposed
    /// afterwards to decide whether to go on.
    /// </summary>
    private async Task ShortCircuitableDelay(TimeSpan delay)
    {
        var ct = _isDisposed.Token;
        try
        {
            await Task.Delay(delay, ct);
        }
        catch (TaskCanceledException e)
        {
            // Cancel is OK.
        }
    }
    
    private async Task OnClickClose()
    {
        // The result is a nullable bool, so closing the dialog without choosing counts the same as
        // No.
        var result = await Dialogs.ShowMessageBox("Cancel Job", "Are you sure you want to cancel this job?",
            yesText: "Yes", noText: "No");
        if (result == true)
        {
            // Only marks the model and tells the parent. The token is not cancelled here; that
            // happens when the component is disposed.
            _queueJob.HasBeenCancelled = true;
            await OnClose.InvokeAsync(_queueJob);
        }
    }

    private JobInstanceModel _queueJob = null;

    private JobResponseView _jobResponseView;
}
