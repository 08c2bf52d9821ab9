/*
 * Builds one input widget for each entry in Parameters and lays them out in a vertical MudStack,
 * picking the widget component from the entry's WidgetKind. Every widget receives its UiInput and
 * the IsFree flag. In free mode, paid-only entries get a dark overlay with a Power Mode notice,
 * and their container stops pointer events. Hidden entries are still rendered but styled out with
 * "d-none". Each rendered widget instance is captured by reference into a dictionary keyed by
 * input Id, and EnumerateWidgets exposes that dictionary to callers.
 */
using Elnebex.Lib.Meta;
using Elnebex.Lib.Objects.Functions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Elnebex.Web.Client.Shared.Inputs;

public class MultiInput : ComponentBase
{
    /// <summary>
    /// SVG markup that RenderPowerModeNotice passes as the MudIcon Icon value.
    /// </summary>
    private const string PowerModeIcon = "<g><rect fill=\"none\" height=\"24\" width=\"24\"/></g><g><path d=\"M11,21h-1l1-7H7.5c-0.88,0-0.33-0.75-0.31-0.78C8.48,10.94,10.42,7.54,13.01,3h1l-1,7h3.51c0.4,0,0.62,0.19,0.4,0.66 C12.97,17.55,11,21,11,21z\"/></g>";

    [Parameter]
    public ElnebexUiView OrigView { get; set; }

    [Parameter] public ElnebexUiInput[] Parameters { get; set; }
    [Parameter] public bool IsFree { get; set; } = true;

    /// <summary>
    /// Keyed by UiInput.Id, so a later widget with the same Id replaces an earlier one. It is
    /// filled only by reference captures during rendering, so it stays empty until the first render
    /// has run.
    /// </summary>
    private Dictionary<string, InBase> _widgets = new();

    /// <summary>
    /// Write-only target for AddComponentReferenceCapture. It stores the widget under its Id and
    /// calls StateHasChanged after each capture.
    /// </summary>
    private InBase _capturedWidget
    {
        set
        {
            Console.WriteLine($"_widgets: {value.UiInput.Id}: {value.IsFree}");
            _widgets[value.UiInput.Id] = value;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Returns the live value collection of the dictionary, which holds only widgets captured so
    /// far.
    /// </summary>
    public IEnumerable<InBase> EnumerateWidgets() => _widgets.Values;

    private string _preValue = "";
    /// <summary>
    /// Visible always wins, and VisibleIfFree counts only while IsFree is set. An input with only
    /// VisibleIfFree is shown when IsFree is true and hidden when it is false.
    /// </summary>
    private bool IsVisible(ElnebexUiInput input)
    {
        if(input.Visibility.HasFlag(ElnebexVisibility.Visible)) return true;
        else if(input.Visibility.HasFlag(ElnebexVisibility.VisibleIfFree) && IsFree) return true;
        else return false;
    }
    /// <summary>
    /// Locking needs both free mode and a paid-only input. With IsFree false, nothing is locked.
    /// </summary>
    private bool IsLocked(ElnebexUiInput input)
    {
        if(IsFree && input.IsWebPaidOnly()) return true;
        else return false;
    }

    /// <summary>
    /// Hidden inputs are still rendered, and their widgets captured, but the "d-none" class hides
    /// them.
    /// </summary>
    private string GetDisplayClass(ElnebexUiInput elnebexUiInput)
    {
        if (IsVisible(elnebexUiInput))
        {
            return "";
        }

        return "d-none";
    }

    /// <summary>
    /// pointer-events-none stops clicks reaching the locked container's widget.
    /// </summary>
    private string GetLockedClass(bool isLocked)
    {
        if (!isLocked)
        {
            return "";
        }

        return "rounded pointer-events-none";
    }

    protected override void OnParametersSet()
    {
    }


    protected override void OnAfterRender(bool firstRender)
    {
        
    }

    private static bool IsModelInput(ElnebexUiInput input) => input.Id == "model";

    /// <summary>
    /// Returns a base image path for the "model" and "control_model" inputs and null for any other
    /// Id. Only the Select case passes it on.
    /// </summary>
    private static string? GetSelectImageUrl(ElnebexUiInput input)
    {
        if(IsModelInput(input)) return "https://static.example/samples/models2/d/64/";
        else if(input.Id == "control_model") return "https://static.example/samples/models2/d/128/control_";
        else return null;
    }

    private bool IsUiInputNew(ElnebexUiInput i)
    {
        return false;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudStack>(0);
        builder.AddAttribute(1, "Spacing", 6);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(stack =>
        {
            // Parameters has no default value, so this loop needs it to be set before rendering.
            foreach (var input in Parameters)
            {
                var isLocked = IsLocked(input);
                // A locked hidden input yields "rounded pointer-events-none d-none". An unlocked
                // visible one yields a single space, because both joined parts are empty.
                var cssClass = string.Join(" ", GetLockedClass(isLocked), GetDisplayClass(input));

                stack.OpenComponent<MudContainer>(3);
                // Relative positioning makes this container the anchor for the absolute overlay
                // rendered inside it.
                stack.AddAttribute(4, "Style", "position: relative;");
                stack.AddAttribute(5, "Class", cssClass);
                stack.AddAttribute(6, "ChildContent", (RenderFragment)(container => RenderInput(container, input, isLocked)));
                stack.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    private void RenderInput(RenderTreeBuilder builder, ElnebexUiInput input, bool isLocked)
    {
        // Absolute makes the overlay cover only this input's container rather than the whole page.
        if (isLocked)
        {
            builder.OpenComponent<MudOverlay>(7);
            builder.AddAttribute(8, "Visible", true);
            builder.AddAttribute(9, "DarkBackground", true);
            builder.AddAttribute(10, "Absolute", true);
            builder.AddAttribute(11, "Style", "");
            builder.AddAttribute(12, "ChildContent", (RenderFragment)RenderPowerModeNotice);
            builder.CloseComponent();
        }

        builder.OpenElement(20, "p");
        builder.AddContent(21, input.Name);
        if (IsUiInputNew(input))
        {
            builder.AddContent(22, " ");
            builder.OpenComponent<NewBadge>(23);
            builder.CloseComponent();
        }
        builder.CloseElement();

        builder.OpenComponent<MudText>(26);
        builder.AddAttribute(27, "Typo", Typo.caption);
        builder.AddAttribute(28, "Style", "color:gray;");
        builder.AddAttribute(29, "ChildContent", (RenderFragment)(text => text.AddContent(30, input.Description)));
        builder.CloseComponent();

        // Any kind without a case throws ArgumentOutOfRangeException, which aborts the render.
        switch (input.WidgetKind)
        {
            case ElnebexUiWidget.SliderFloat:
                RenderWidget<InSlider<double>>(builder, input);
                break;
            case ElnebexUiWidget.SliderInteger:
                RenderWidget<InSlider<long>>(builder, input);
                break;
            case ElnebexUiWidget.SliderPercentage:
                RenderWidget<InSliderPercentage>(builder, input);
                break;
            case ElnebexUiWidget.Checkbox:
                RenderWidget<InCheckbox>(builder, input);
                break;
            case ElnebexUiWidget.Select:
                RenderWidget<InSelect>(builder, input, withImageUrl: true);
                break;
            case ElnebexUiWidget.SelectInteger:
                RenderWidget<InSelectInteger>(builder, input);
                break;
            case ElnebexUiWidget.Option:
                RenderWidget<InOption>(builder, input);
                break;
            case ElnebexUiWidget.Text:
                RenderWidget<InText>(builder, input);
                break;
            case ElnebexUiWidget.Image:
                RenderWidget<InImage>(builder, input);
                break;
            case ElnebexUiWidget.Seed:
                RenderWidget<InSeed>(builder, input);
                break;
            case ElnebexUiWidget.AspectRatio:
                RenderWidget<InAspectRatio>(builder, input);
                break;
            // Lora and LoraSetup share the same widget.
            case ElnebexUiWidget.Lora:
            case ElnebexUiWidget.LoraSetup:
                RenderWidget<InLora>(builder, input);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// The InBase constraint makes the cast in the reference capture valid. Sequence numbers 31–35
    /// are shared by every widget type, since only one branch runs per input.
    /// </summary>
    private void RenderWidget<TWidget>(RenderTreeBuilder builder, ElnebexUiInput input, bool withImageUrl = false) where TWidget : InBase
    {
        builder.OpenComponent<TWidget>(31);
        builder.AddAttribute(32, "UiInput", input);
        builder.AddAttribute(33, "IsFree", IsFree);
        // ImageUrl is added only when asked for, and only the Select case asks.
        if (withImageUrl)
        {
            builder.AddAttribute(34, "ImageUrl", GetSelectImageUrl(input));
        }
        // The captured instance is cast back to TWidget, then stored through the _capturedWidget
        // setter.
        builder.AddComponentReferenceCapture(35, widget => _capturedWidget = (TWidget)widget);
        builder.CloseComponent();
    }

    /// <summary>
    /// Content of the lock overlay: the icon followed by the notice text, aligned in one flex row.
    /// </summary>
    private static void RenderPowerModeNotice(RenderTreeBuilder builder)
    {
        builder.OpenElement(13, "p");
        builder.AddAttribute(14, "class", "d-flex align-center");
        builder.OpenComponent<MudIcon>(15);
        builder.AddAttribute(16, "Icon", PowerModeIcon);
        builder.AddAttribute(17, "Color", Color.Success);
        builder.AddAttribute(18, "Class", "mr-1");
        builder.CloseComponent();
        builder.AddContent(19, " Available in Power Mode");
        builder.CloseElement();
    }
}
