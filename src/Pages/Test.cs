/*
 * Debug page at /debug/test with a single button that opens PaymentSuccessDialog through the
 * injected dialog service. It also holds a RetryParameters instance with a two-second MaxDelay and
 * four IProcessingTask<string> implementations. Each task waits one second per Run. The tasks
 * differ only in whether Run throws or returns, and in which retry predicates answer true.
 */
using System.Xml.Serialization;
using Elnebex.Lib;
using Elnebex.Web.Client.ProcessingTasks;
using Elnebex.Web.Client.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;

namespace Elnebex.Web.Client.Pages;

[Route("/debug/test")]
public class Test : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudButton>(0);
        builder.AddAttribute(1, nameof(MudButton.OnClick), EventCallback.Factory.Create<MouseEventArgs>(this, () =>
        {
            PaymentSuccessDialog.Open(Dialog);
        }));
        builder.AddAttribute(2, nameof(MudButton.ChildContent), (RenderFragment)(content => content.AddContent(3, "Open Payment Confirmation")));
        builder.CloseComponent();
    }

    private void OnSuccess(string obj)
    {
        // Prefixes the value and shows it as a success snackbar: obj "42" gives "Success: 42".
        Snackbar.Add("Success: " + obj, Severity.Success);
    }

    [Inject] private IDialogService Dialog { get; set; }
    [Inject] private ISnackbar Snackbar { get; set; }

    /// <summary>
    /// Only MaxDelay is set here; every other RetryParameters member keeps its default.
    /// </summary>
    public RetryParameters Ret = new()
    {
        MaxDelay = TimeSpan.FromSeconds(2),
    };

    public class HardFailExceptionTask : IProcessingTask<string>
    {
        public async Task<string> Run()
        {
            await Task.Delay(1000);
            // Both predicates answer false, so this exception is reported as not retryable.
            throw new InvalidOperationException();
        }

        public bool ShouldRetryOnResult(string result)
        {
            return false;
        }

        public bool ShouldRetryOnException(Exception exception)
        {
            return false;
        }
    }

    public class ResultSystematicallyRejected : IProcessingTask<string>
    {
        public async Task<string> Run()
        {
            await Task.Delay(1000);
            // ShouldRetryOnResult answers true for every result, including this null, so each
            // attempt asks for another.
            return null;
        }

        public bool ShouldRetryOnResult(string result)
        {
            return true;
        }

        public bool ShouldRetryOnException(Exception exception)
        {
            return false;
        }
    }

    public class FewTransientFailTask : IProcessingTask<string>
    {
        public async Task<string> Run()
        {
            await Task.Delay(1000);

            // Throws with probability 0.75, and every exception is marked retryable, so on average
            // four attempts (1 / 0.25) are needed before "ok" is returned.
            if (Random.Shared.NextDouble() < 0.75)
                throw new InvalidOperationException();

            return "ok";
        }

        public bool ShouldRetryOnResult(string result)
        {
            return false;
        }

        public bool ShouldRetryOnException(Exception exception)
        {
            return true;
        }
    }

    public class AlwaysTransientFailTask : IProcessingTask<string>
    {
        public async Task<string> Run()
        {
            await Task.Delay(1000);
            // Fails on every run like HardFailExceptionTask, but its exception predicate answers
            // true, so every failure asks for a retry.
            throw new InvalidOperationException();
        }

        public bool ShouldRetryOnResult(string result)
        {
            return false;
        }

        public bool ShouldRetryOnException(Exception exception)
        {
            return true;
        }
    }
}
