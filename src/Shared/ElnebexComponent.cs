/*
 * Base class for client pages that runs its setup, controller-state refreshes, background timers
 * and retried tasks only when Info reports client-side execution. OnInitialized subscribes to the
 * controller's state event before calling the subclass hook, and Dispose undoes that subscription
 * and cancels DisposeToken. That token is shared: it stops RunTimer loops and is passed to every
 * task started through RunBoundTask.
 */
using Elnebex.Lib;
using Elnebex.Web.Client.ProcessingTasks;
using Elnebex.Web.Shared;
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace Elnebex.Web.Client.Shared;

public abstract class ElnebexComponent : ComponentBase, IDisposable
{
  [Inject] public ISnackbar Snackbar { get; set; } = default!;
  [Inject] public IDialogService DialogService { get; set; } = default!;
  [Inject] public ElnebexClientController Controller { get; set; } = default!;
  [Inject] public ElnebexClientInfo Info { get; set; } = default!;

  public bool IsDisposed { get; private set; }
  public CancellationToken DisposeToken => _disposeToken.Token;

  /// <summary>
  /// Sealed so subclasses cannot skip the event subscription; they put their setup in
  /// OnElnebexInitialized, which likewise runs only client-side.
  /// </summary>
  protected override sealed void OnInitialized()
  {
    base.OnInitialized();
    if ( Info.IsClientSide )
    {
      Controller.OnStateChange += InternalOnControllerStateChanged;
      OnElnebexInitialized();
    }
  }

  protected virtual void OnElnebexInitialized()
  {
  }

  protected virtual void OnElnebexDisposed()
  {
  }

  public void Dispose()
  {
    // Off the client nothing was subscribed, so there is nothing to undo; the flag also makes
    // repeated calls harmless.
    if ( IsDisposed || !Info.IsClientSide )
      return;

    OnElnebexDisposed();
    Controller.OnStateChange -= InternalOnControllerStateChanged;
    IsDisposed = true;
    // Cancelling last ends running timer loops and lets RunBoundTask report in-flight work as
    // cancelled rather than failed.
    _disposeToken.Cancel();
  }

  private void InternalOnControllerStateChanged( ClientState state )
  {
    if ( IsDisposed )
      return;

    // The subclass handler and the re-render both go through InvokeAsync, the component's own
    // dispatcher, rather than running directly inside the controller's event.
    InvokeAsync( async () =>
    {
      OnControllerStateChanged( state );
      StateHasChanged();
    } );
  }

  protected virtual void OnControllerStateChanged( ClientState state )
  {
  }

  protected void RunTimer( TimeSpan interval, Func<Task> task )
  {
    if ( !Info.IsClientSide )
      return;

    Task.Run( async () =>
    {
      // The token is checked only between iterations, so after disposal the loop still finishes
      // its current delay before exiting.
      while ( !DisposeToken.IsCancellationRequested )
      {
        try
        {
          // A failing task is logged and the loop keeps going, so one error does not stop later
          // ticks.
          await task();
        }
#pragma warning disable CA1031
        catch ( Exception e )
#pragma warning restore CA1031
        {
          Console.WriteLine( $"Error in timer: {e}" );
        }

        await Task.Delay( interval );
      }
    } );
  }

  private readonly CancellationTokenSource _disposeToken = new();

  /// <summary>
  /// Runs the given task with the given retry parameters. Upon successful completion, runs the given OnSuccess action.
  /// If there's an exception, it's displayed through the Controller.
  /// </summary>
  public async Task RunBoundTask<TOut>( RetryParameters retryParameters,
    IProcessingTask<TOut> task,
    Action<TOut>? onSuccess = null, Action<Exception>? onFailure = null, Action? onCancelled = null,
    bool showErrorInSnackbar = true )
  {
    if ( !Info.IsClientSide )
      return;

    try
    {
      var ret = await new Retrier( retryParameters ).RunProcessing( task, DisposeToken );
      onSuccess?.Invoke( ret );
    }
    catch ( OperationCanceledException e ) when ( e.CancellationToken == DisposeToken )
    {
      onCancelled?.Invoke();
    }
    catch ( Exception e )
    {
      if ( showErrorInSnackbar )
        Controller.DisplayError( e );

      onFailure?.Invoke( e );
    }
  }
}
