/*
 * Reads the page's input widgets into a value map, validates them and splits each submission into
 * one job per seed, which are listed and grouped by batch. Controller call requests drive
 * submission: free calls show or refresh ads and scroll to the output, while paid calls remove ads
 * and clear earlier jobs first. RunTimer is handed RefreshQuote with a 0.1-second interval, and in
 * power mode a price quote is computed from monetizable inputs only. Initialization subscribes to
 * the controller and registers the endpoint, and disposal undoes both, so the two must stay
 * paired.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using MudBlazor;
using System.Text.Json.Nodes;
using Elnebex.Web.Client.Js;
using Elnebex.Lib.Objects.Functions;
using Elnebex.Web.Client.Shared.Inputs;
using Elnebex.Lib.Meta;
using Elnebex.Lib;
using Elnebex.Lib.Data;
using System.Linq;
#pragma warning disable CS0162 // Evitar informe de código inactivo

namespace Elnebex.Web.Client.Shared;

// Page: a specific function

public partial class FunctionView: ElnebexComponent // counts as a page
{
    [Inject] private ElnebexClientController Controller { get; set; }
    [Inject] private IJSRuntime Js { get; set; }
    [Inject] private IDialogService Dialog { get; set; }

    // Param: the view and the function it corresponds to
    [Parameter] public ElnebexUiView? View { get; set; }
    [Parameter] public ElnebexFunction? Function { get; set; }

    // Value kept across clicks
    public bool AdvancedOn { get; set; }

    // Mutable state
    
    private readonly List<JobInstance.JobInstanceModel> _displayedJobs = new();
    /// <summary>
    /// Incremented once per submission that passes validation; every job created by one submission
    /// stores the same value as its BatchCount, which sorting and pruning rely on.
    /// </summary>
    private long _batchCounter = 0;
    private bool _adFooterEnabled = false;
    private bool _adStandaloneEnabled = false;
    private MultiInput _mainWidgets;
    private MultiInput _extWidgets;
    /// <summary>
    /// Stays false until the first free submission; while it is true, later free submissions
    /// refresh the existing ad components instead of re-rendering them.
    /// </summary>
    private bool _includeAdComponent;
    private Ads.IVideoAdComponent? _adPrimis;
    private Ads.IVideoAdComponent? _adFs;
    
    // Kind of function, computed from the function name
    private string? Endpoint => View.FunctionId ?? throw new InvalidOperationException("FunctionId is null");
    
    // Gets the input from all the inputs, sometimes displaying an error
    private ElnebexValueMap? GetInput()
    {
        // Errors from every widget are collected, not just the first one, so the message box lists
        // them all at once.
        var mapping = ExtractInputSilent(out var listOfErrors, false);
        
        if (listOfErrors?.Count > 0)
        {
            // The message box is not awaited; returning null is what stops the submission.
            Dialog.ShowMessageBox("Error", new MarkupString((
                "Some parameters have errors:<br>" +
                string.Join("<br>", listOfErrors))));
            return null;
        }

        // Triggers are applied only after validation passes, so quotes and error checks see the
        // prompt as the user typed it.
        PostprocessInput(mapping);
        
        return mapping;
    }

    public void PostprocessInput(ElnebexValueMap input)
    {
        // Let's find the prompt and model
        if (!input.TryGetStringOrEnum(@"model", out var model) ||
            !App.Builtin.DiffusionModels.TryGetValue(model, out var modelMetadata))
        {
            return; // No model, no triggers
        }
        // The pattern rejects both a null array and an empty one.
        if (modelMetadata.Triggers is not { Length: > 0 })
        {
            return; // No triggers
        }
        
        // A missing prompt becomes empty, so a model with a trigger still gets the trigger text on
        // its own.
        if (!input.TryGetStringOrEnum(@"prompt", out var prompt)) prompt = "";
        
        // Only the first trigger of the model is ever applied.
        var trigger = modelMetadata.Triggers.FirstOrDefault();
        prompt = ApplyTrigger(prompt, trigger);

        input[@"prompt"] = ElnebexValue.String(prompt);
    }

    private static string? ApplyTrigger(string? prompt, string? trigger)
    {
        if (prompt is null || trigger is null)
        {
            return prompt;
        }

        // For example, trigger "photo of *subject*" with prompt "cat" gives "photo of cat", while
        // trigger "xyz" gives "xyz, cat".
        if (trigger.Contains("*subject*"))
        {
            return trigger.Replace("*subject*", prompt);
        }

        return trigger + ", " + prompt;
    }

    public decimal? ComputeQuote()
    {
        // Errors are discarded and non-monetizable inputs skipped, so a quote can be produced from
        // partly invalid input.
        var mapping = ExtractInputSilent(out _, true);
        return Function.Pricing.GetPrice(mapping, Function?.Metadata);
    }

    protected override void OnElnebexInitialized()
    {
        var footerSupported = AdsJs.FreestarFooterSupported(Js);
        Console.WriteLine($"Footer supported: {footerSupported}");
        // The footer is used only when the JS check reports support and the controller's footer
        // experiment is on.
        _adFooterEnabled = footerSupported && Controller.ExperimentIsFooter();
        _adStandaloneEnabled = true;
        Controller.OnFunctionCallRequested += OnFunctionCallRequested;
        RunTimer(TimeSpan.FromSeconds(0.1), RefreshQuote);
        // Endpoint throws when View.FunctionId is null, so View must be set before initialization.
        Controller.RegisterNewFunction(Endpoint);
    }

    protected override void OnElnebexDisposed()
    {
        Controller.OnFunctionCallRequested -= OnFunctionCallRequested;
        Controller.UnregisterFunction();
    }

    // Submit

    private void OnFunctionCallRequested(bool isPaid)
    {
        var isFree = !isPaid;
        // Paid calls pass false here, which deletes the footer and drops the ad component before
        // the jobs are built.
        ProcessAdLogic(isFree);

        // Submission is run through InvokeAsync so list changes and StateHasChanged happen on the
        // renderer's context.
        InvokeAsync(() => ProcessJobSubmit(isPaid));
    }

    private async Task ProcessJobSubmit(bool isPaid)
    {
        // 1. Get the basic inputs from the webpage
        var input = GetInput();

        if (input is null)
        {
            return;
        }
        
        // 2. Create Parameters -> Job
            // The parameters are stored in order to later recreate jobs
        var currentBatchCount = _batchCounter++;
        Console.WriteLine(Endpoint + ": submit");

        // Called before the jobs are enumerated, so the probe records the requested count before
        // MapToActualJobs overwrites it with 1.
        HandleProbes(isPaid, input);

        if (isPaid)
        {
            // Only paid submissions clear the list; free submissions add to what is already shown.
            _displayedJobs.Clear();
        }
        
        var jobs = MapToActualJobs(isPaid, input);
        // MapToActualJobs is a lazy iterator, and AddRange is what runs it, including its changes
        // to input.
        _displayedJobs.AddRange(jobs.Select(i => JobInstance.JobInstanceModel.FromJobBatchCount(i, currentBatchCount)));
        SortJobs();
       
        StateHasChanged();
    }

    private IEnumerable<JobInstance.JobToSubmit> MapToActualJobs(bool isPaid, ElnebexValueMap input)
    {
        // Example: count 3 with seed 10 gives three jobs with seeds 10, 11 and 12, each with count
        // 1; with no seed, the second and third get random seeds.
        var count = input.GetAsInteger(@"count");
        var seed = input.GetAsInteger(@"seed");
        if (count.HasValue)
        {
            // The caller's map is changed in place, so the first job also runs with count 1.
            input[@"count"] = ElnebexValue.Integer(1);
        }
        
        yield return new JobInstance.JobToSubmit(Endpoint, input, isPaid, Guid.NewGuid());
        if (count is { } value and > 1)
        {
            for (int i = 1; i < value; i++)
            {
                var newSeed = seed.HasValue
                    ? (seed.Value + i)
                    : Random.Shared.Next();
                // A shallow copy gives each extra job its own seed entry without changing the
                // first job's map.
                var newInput = input.CopyShallow();
                newInput[@"seed"] = ElnebexValue.Seed(newSeed);
                yield return new JobInstance.JobToSubmit(Endpoint, newInput, isPaid, Guid.NewGuid());
            }
        }
    }

    private void ProcessAdFooterLogic(bool displayAd)
    {
        if (_adFooterEnabled)
        {
            if (displayAd)
            {
                AdsJs.FreestarNewFooter(Js);
            }
            else
            {
                AdsJs.FreestarDeleteFooter(Js);
            }
        }
    }

    private void ProcessAdLogic(bool displayAd)
    {
        ProcessAdFooterLogic(displayAd);
        
        if (displayAd)
        {
            // The first free submission adds the component through a re-render; once it is
            // present, the ads are refreshed instead.
            if (_includeAdComponent == false)
            {
                _includeAdComponent = true;
                StateHasChanged();
            }
            else
            {
                _adPrimis?.SmartRefreshAd();
                _adFs?.SmartRefreshAd();                
            }
            
            // And scroll down later
            InvokeAsync(async () =>
            {
                // The scroll to the output runs one second after the request, through the
                // renderer's context.
                await Task.Delay(TimeSpan.FromSeconds(1.0));
                ScrollToOutput();
            });
            
            return;
        }
        else
        {
            _includeAdComponent = false;
            StateHasChanged();
        }
    }
    
    // UI logic

    private Task RefreshQuote()
    {
        // Outside power mode no quote is computed and the controller's quote is left unchanged.
        if (Controller.IsPowerMode())
        {
            var quote = ComputeQuote();
            Controller.UpdateQuote(quote);    
        }
        
        return Task.CompletedTask;
    }
    
    
    private ElnebexValueMap ExtractInputSilent(out List<string>? listOfErrors, bool onlyMonetizable)
    {
        listOfErrors = null;

        var inputs = _mainWidgets.EnumerateWidgets();
        // _mainWidgets is used without a check and must already be bound, while the extra group is
        // optional.
        if (_extWidgets is not null)
        {
            inputs = inputs.Concat(_extWidgets.EnumerateWidgets());
        }

        var map = new ElnebexValueMap();
        
        foreach (var inBase in inputs)
        {
            if (onlyMonetizable && !inBase.UiInput.IsMonetizable)
            {
                continue;
            }

            var error = inBase.Check();
            if (error is not null)
            {
                listOfErrors ??= new List<string>();
                listOfErrors.Add("- " + inBase.UiInput.Name + ": " + error);
            }
        
            // Values are written to the map even when a widget fails its check.
            inBase.GetValue(map);
        } 
        
        return map;
    }
    
    private void ScrollToOutput()
    {
        // The JS call is not awaited, so a failure there goes unobserved.
        Js.InvokeAsync<ElementReference>(@"dScrollTo", @"job-output");  // scroll to the above element
    }

    private string ToFileSafe(string? prompt)
    {
        if (prompt is null)
        {
            return "";
        }
        // Every non-letter or non-digit becomes '_', and a single Replace pass halves runs: "a  b"
        // becomes "a_b", but "a   b" becomes "a__b".
        return new string(prompt.Select(i => char.IsLetterOrDigit(i) ? i : '_').ToArray()).Replace("__", "_");
    }

    private string? GetPoweredBy(string? viewFunctionId)
    {
        // Reads from View, and returns null if View or its Function is null.
        return View?.Function?.PoweredBy;
    }

    private void TestQuote()
    {
        var quote = ComputeQuote();
        Console.WriteLine($"Quote: {quote}");
    }

    private void HandleOnJobInstanceClose(JobInstance.JobInstanceModel jobModel)
    {
        _displayedJobs.Remove(jobModel);
    }

    private void HandleOnJobInstanceFinish(JobInstance.JobInstanceModel jobModel)
    {
        Console.WriteLine("HandleOnJobInstanceFinish");
        // 2023-06-07: Removing non-paid duplicates
        if (!jobModel.Job.IsPaid && !jobModel.HasBeenCancelled)
        {
            // A free job that finishes without being cancelled removes every job from other
            // batches: if batches 4 and 5 are listed and a batch-5 job finishes, all batch-4 jobs
            // go.
            _displayedJobs.RemoveAll(i => i.BatchCount != jobModel.BatchCount);    
        }
        SortJobs();
        StateHasChanged();
    }

    private void SortJobs()
    {
        // Higher batch first, then finished before unfinished because true sorts above false, then
        // earlier WhenFinished first.
        _displayedJobs.Sort(delegate(JobInstance.JobInstanceModel a, JobInstance.JobInstanceModel b)
        {
            var j = b.BatchCount.CompareTo(a.BatchCount); if (j != 0) return j;
            var k = b.IsFinished.CompareTo(a.IsFinished); if (k != 0) return k;
            return a.WhenFinished.CompareTo(b.WhenFinished);
        });
    }

    private void OnVideoAdStateChanged(Ads.FreestarStandaloneVideo.VideoAdState obj)
    {
    }
    
    private string GetJobResponseViewStyle()
    {
        return "display:block";
    }

    private void HandleProbes(bool isPaid, ElnebexValueMap input)
    {
        // Free submissions return here, so only paid submissions are logged.
        if (!isPaid)
        {
            return;
        }
        var target = isPaid ? @"SubmitPaidJob" : @"SubmitFreeJob";
        var count = input.GetAsInteger(@"count");
        var data = new Dictionary<string, long?>
        {
            [@"count"] = count
        };
        // The count is logged as a JSON node and is null when the input has no count.
        WebProbe.LogProbe(new ClientEventData(nameof(FunctionView), 
            target, 
            System.Text.Json.JsonSerializer.SerializeToNode(data)));
    }
}
