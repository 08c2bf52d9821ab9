/*
 * Base and concrete input components for filling in one ElnebexUiInput. Each input picks its
 * default and constraints depending on whether the free variant applies (IsFree). The caller
 * validates through Check, where null means valid, and then collects results by having each input
 * write into a shared ElnebexValueMap under its UiInput.Id.
 */
using Elnebex.Lib.Interfaces;
using Elnebex.Lib.Meta;
using Elnebex.Lib.Objects.Functions;
using Elnebex.Lib.Objects.Functions.Constraints;
using Elnebex.Utils;
using Elnebex.Web.Client.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.AspNetCore.Components.WebAssembly.Http;
using Microsoft.VisualBasic;
using MudBlazor;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using static MudBlazor.Colors;

namespace Elnebex.Web.Client.Shared.Inputs;

public class InBase : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
    }

    [Parameter]
    public ElnebexUiInput UiInput { get; set; }

    [Parameter]
    public bool IsFree { get; set; }

    /// <summary>
    /// Picks DefaultFree in free mode and Default otherwise; the result is null when UiInput is
    /// null.
    /// </summary>
    protected string GetActiveDefaultValue()
    {
        if(!IsFree)
        {
            return UiInput?.Default;
        }

        return UiInput?.DefaultFree;
    }

    /// <summary>
    /// Returns the configured value for id, or defaultValue when UiInput, Conf or the entry is
    /// missing or the entry itself is null.
    /// </summary>
    protected string GetConf(string id, string defaultValue)
    {
        var result = UiInput?.Conf?.GetValueOrDefault(id);

        if(result == null)
        {
            result = defaultValue;
        }    

        return result;
    }

    /// <summary>
    /// In free mode, FreeRange is used when present and Range otherwise; outside free mode only
    /// Range is used.
    /// </summary>
    protected ElnebexParameterConstraint[] GetActiveConstraints()
    {
        if(!IsFree)
        {
            return UiInput.Range;
        }

        return UiInput.FreeRange ?? UiInput.Range;
    }

    /// <summary>
    /// Writes this input's value into output; the base implementation writes nothing.
    /// </summary>
    public virtual void GetValue(ElnebexValueMap output)
    {

    }

    /// <summary>
    /// Returns an error message, or null when the input is acceptable; the base implementation
    /// always returns null.
    /// </summary>
    public virtual string Check()
    {
        return null;
    }
}

public class InCheckbox : InBase
{
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.OpenComponent<MudSwitch<bool>>(1);
        __builder.AddAttribute(2, "Color", Color.Primary);
        __builder.AddAttribute(3, "Label", GetHumanValue());
        __builder.AddAttribute(4, "Value", Value);
        __builder.AddAttribute(5, "ValueChanged", EventCallback.Factory.Create<bool>(this, __value => Value = __value));
        __builder.CloseComponent();
        __builder.CloseElement();
    }

    public bool Value { get; set; }

    protected override void OnInitialized()
    {
        // The default is parsed case-insensitively as "true" or "false"; null or any other text
        // leaves the switch off.
        if(bool.TryParse(GetActiveDefaultValue(), out bool b))
        {
            Value = b;
        }
        else
        {
            Value = false;
        }
    }

    public override void GetValue(ElnebexValueMap output)
    {
        output[UiInput.Id] = ElnebexValue.Bool(Value);
    }

    private string GetHumanValue()
    {
        return Value ? "Yes" : "No";
    }
}

public class InImage : InBase
{
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // The image size limit comes from the active constraints, and its Max caps both width and
        // height; without a constraint the limit is 512 pixels each way.
        var constraints = GetActiveConstraints()?.Get<ConstraintImageSize>();

        __builder.OpenComponent<Uploader>(0);
        __builder.AddAttribute(1, "ImgMaxWidth", constraints?.Max ?? 512);
        __builder.AddAttribute(2, "ImgMaxHeight", constraints?.Max ?? 512);
        // Captures the rendered Uploader so Check and GetValue can read its current file.
        __builder.AddComponentReferenceCapture(3, (object? __value) => _uploader = (Uploader?)__value);
        __builder.CloseComponent();
    }

    private Uploader _uploader;
    protected override void OnInitialized()
    {
    }


    public override string Check()
    {
        if(_uploader.CurrentFile == null)
        {
            return "missing image";
        }

        return null;
    }

    public override void GetValue(ElnebexValueMap output)
    {
        // Stores the resized upload rather than the original file.
        output[UiInput.Id] = ElnebexValue.Image(_uploader.CurrentFileResized);
    }
}
