/*
 * Starts a task from the parent's TaskFactory when clicked and reports its progress through
 * IsRunning. OnClick hands the task, the Retry settings and the OnSuccess callback to
 * RunBoundTask, sets IsRunning and re-renders before awaiting, then clears it and re-renders again
 * once the task finishes.
 */
using Elnebex.Lib;
using Elnebex.Web.Client.ProcessingTasks;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace Elnebex.Web.Client.Shared;

/// <summary>
/// Button with small loading indicator baked in
/// </summary>
public partial class ButtonTask<TOut> : ElnebexComponent
{
	[Parameter] public string? Text { get; set; }
	[Parameter] public string? TextInProgress { get; set; }
	[Parameter] public bool Enabled { get; set; } = true;
	[Parameter] public string? Class { get; set; }
	[Parameter] public string? StartIcon { get; set; }
	[Parameter] public MudBlazor.Color Color { get; set; } = MudBlazor.Color.Success;
	[Parameter] public MudBlazor.Variant Variant { get; set; } = MudBlazor.Variant.Filled;
	[Parameter] public MudBlazor.Size Size { get; set; } = MudBlazor.Size.Medium;

	[Parameter]
	public RetryParameters Retry { get; set; } = RetryParameters.DefaultNetwork;


	[Parameter] public Action<TOut>? OnSuccess { get; set; }
	[Parameter] public Func<IProcessingTask<TOut>>? TaskFactory { get; set; }

	public bool IsRunning = false;

	private async Task OnClick()
	{
		IProcessingTask<TOut>? task = TaskFactory.Invoke();
		// If the factory returns null, nothing runs and IsRunning stays false.
		if (task== null)
		{
			return;
		}

		var taskWaiter = this.RunBoundTask(Retry, task, OnSuccess);
		IsRunning = true;
		// Re-rendering here lets the running state show while the await is pending.
		StateHasChanged();
		await taskWaiter;
		IsRunning = false;
		StateHasChanged();
	}
}
