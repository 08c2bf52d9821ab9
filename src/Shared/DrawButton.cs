/*
 * Renders a MudBlazor "Run" button that calls Controller.RequestCall on click. The button is
 * disabled while JobInstance reports live jobs, while it is unavailable, and for two seconds after
 * each click. Its label is "Loading..." when unavailable, a spinner while processing, and "Run"
 * otherwise. A background loop started at initialization calls StateHasChanged every 100 ms until
 * DisposeToken is cancelled. That loop is what re-checks the job count and lets the cooldown
 * expire on screen without any other event.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Elnebex.Web.Shared;
using MudBlazor;

namespace Elnebex.Web.Client.Shared
{
    public class DrawButton : ElnebexComponent
    {
        private bool _wasClickedInFreeMode = false;
        private System.Diagnostics.Stopwatch? _cooldownWatch;
        private static readonly TimeSpan CoolDownTime = TimeSpan.FromSeconds(2);

        [Inject]
        private ElnebexClientInfo Info { get; set; }

        public bool IsProcessing => JobInstance.GetLiveCount() > 0;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The button is available only on the client and only once the controller state has an
            // active function; before that it shows "Loading..." and stays disabled.
            bool isButtonAvailable = Info.IsClientSide && Controller.State.CurrentActiveFunction != null;
            // Any one of the three conditions disables the button: live jobs, unavailability, or a
            // cooldown still running.
            bool disabled = IsProcessing || !isButtonAvailable || !IsCooldownOk();

            builder.OpenComponent<MudButton>(0);
            builder.AddAttribute(1, "Style", " max-width: 300px;");
            builder.AddAttribute(2, "Disabled", disabled);
            // The callback is created with this component as receiver, so Blazor re-renders the
            // button after OnClickDraw runs.
            builder.AddAttribute(3, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClickDraw));
            builder.AddAttribute(4, "Variant", Variant.Filled);
            builder.AddAttribute(5, "Size", Size.Medium);
            builder.AddAttribute(6, "Color", Color.Success);
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(content =>
            {
                // Unavailability is checked before processing, so "Loading..." wins when both
                // hold.
                if (!isButtonAvailable)
                {
                    content.OpenComponent<MudText>(8);
                    content.AddAttribute(9, "ChildContent", (RenderFragment)(text => text.AddContent(10, "Loading...")));
                    content.CloseComponent();
                    return;
                }

                if (IsProcessing)
                {
                    content.OpenComponent<MudProgressCircular>(11);
                    content.AddAttribute(12, "Class", "ms-n1");
                    content.AddAttribute(13, "Size", Size.Small);
                    content.AddAttribute(14, "Indeterminate", true);
                    content.CloseComponent();
                    return;
                }

                content.OpenComponent<MudText>(22);
                content.AddAttribute(23, "ChildContent", (RenderFragment)(text => text.AddContent(24, "Run")));
                content.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private bool IsCooldownOk()
        {
            // Before the first click there is no stopwatch, so the cooldown never blocks.
            if (_cooldownWatch == null) return true;
            // The comparison is strict. After a click at 0 s, Elapsed 1.9 s gives false and the
            // button stays disabled; the next 100 ms poll after 2 s re-enables it.
            return _cooldownWatch.Elapsed > CoolDownTime;
        }

        private void OnClickDraw()
        {
            // Records whether the controller was in free mode at the moment of this click.
            _wasClickedInFreeMode = Controller.IsFreeMode();
            Controller.RequestCall();

            // The stopwatch is created lazily on the first click and then restarted on every
            // click, so each click starts a fresh two-second window.
            _cooldownWatch ??= new System.Diagnostics.Stopwatch();
            _cooldownWatch.Restart();
        }

        protected override async Task OnInitializedAsync() {
            // Fire-and-forget polling loop; it stops only when DisposeToken is cancelled and
            // checks that token once every 100 ms.
            _ = Task.Run(async () => {
                while (!DisposeToken.IsCancellationRequested) {
                    StateHasChanged();
                    await Task.Delay(100);
                }
            });
        }

        protected override void OnAfterRender(bool firstRender)
        {
            // A single extra render is queued after the first one, so values read in
            // BuildRenderTree are read again right after the button first appears.
            if (firstRender)
            {
                StateHasChanged();
            }
        }

        private string GetButtonIcon()
        {
            // Returns one of two inner SVG fragments, each containing a 24×24 rect, chosen by
            // Controller.IsPowerMode().
            if (!Controller.IsPowerMode())
                return "<rect fill=\"none\" height=\"24\" width=\"24\"/><path d=\"M18.85,10.39l1.06-1.06c0.78-0.78,0.78-2.05,0-2.83L18.5,5.09c-0.78-0.78-2.05-0.78-2.83,0l-1.06,1.06L18.85,10.39z M14.61,11.81L7.41,19H6v-1.41l7.19-7.19L14.61,11.81z M13.19,7.56L4,16.76V21h4.24l9.19-9.19L13.19,7.56L13.19,7.56z M19,17.5 c0,2.19-2.54,3.5-5,3.5c-0.55,0-1-0.45-1-1s0.45-1,1-1c1.54,0,3-0.73,3-1.5c0-0.47-0.48-0.87-1.23-1.2l1.48-1.48 C18.32,15.45,19,16.29,19,17.5z M4.58,13.35C3.61,12.79,3,12.06,3,11c0-1.8,1.89-2.63,3.56-3.36C7.59,7.18,9,6.56,9,6 c0-0.41-0.78-1-2-1C5.74,5,5.2,5.61,5.17,5.64C4.82,6.05,4.19,6.1,3.77,5.76C3.36,5.42,3.28,4.81,3.62,4.38C3.73,4.24,4.76,3,7,3 c2.24,0,4,1.32,4,3c0,1.87-1.93,2.72-3.64,3.47C6.42,9.88,5,10.5,5,11c0,0.31,0.43,0.6,1.07,0.86L4.58,13.35z\"/>";

            return "<g><rect fill=\"none\" height=\"24\" width=\"24\"/><rect fill=\"none\" height=\"24\" width=\"24\"/><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><g/><path d=\"M15,9.86L18.03,12L15,14.14V9.86 M6,9.86L9.03,12L6,14.14V9.86 M13,6v12l8.5-6L13,6L13,6z M4,6v12l8.5-6L4,6L4,6z\"/></g>";
        }

        private string GetLoadingText()
        {
            // Fixed text; no state is consulted.
            return "Queued...";
        }
    }
}
