/*
 * Renders a centred card for a model: a 128×128 thumbnail, then the model's name with categories
 * and, in gray, its author. When IsLink is true the thumbnail is wrapped in a link to the model's
 * page; otherwise it is a plain image. When Model is null the component renders nothing.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;

namespace Elnebex.Web.Client.Shared;

public class ModelCard : ComponentBase
{
    [Parameter] public Elnebex.Lib.Objects.Functions.ModelMetadata Model { get; set; }

    [Parameter] public bool IsLink { get; set; } = true;

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // Returning early emits no markup at all, not even the wrapper div.
        if (Model is null) return;
        // Both the image address and the link target come from Model.Id; for example, an Id of 42
        // gives the target "/model/42".
        var thumb = $"https://static.elnebex.com/samples/models2/d/128/{Model.Id}.jpg";
        var target = $"/model/{Model.Id}";
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class");
        __builder.AddAttribute(2, "style", "text-align:center;");
        // Since target is an interpolated string, it is never empty, so in practice IsLink alone
        // picks the branch.
        if (string.IsNullOrEmpty(target) || !IsLink)
        {
            __builder.OpenComponent(3, typeof(MudBlazor.MudImage));
            __builder.AddAttribute(4, "Alt", "Thumbnail");
            __builder.AddAttribute(5, "Elevation", 8);
            __builder.AddAttribute(6, "Src", thumb);
            __builder.AddAttribute(7, "Width", 128);
            __builder.AddAttribute(8, "Height", 128);
            __builder.CloseComponent();
        }
        else
        {
            // The anchor wraps the image, so clicking the thumbnail navigates to the model page.
            __builder.OpenElement(9, "a");
            __builder.AddAttribute(10, "href", target);
            __builder.OpenComponent(11, typeof(MudBlazor.MudImage));
            __builder.AddAttribute(12, "Alt", "Thumbnail");
            __builder.AddAttribute(13, "Elevation", 8);
            __builder.AddAttribute(14, "Src", thumb);
            __builder.AddAttribute(15, "Width", 128);
            __builder.AddAttribute(16, "Height", 128);
            __builder.CloseComponent();
            __builder.CloseElement();
        }

        __builder.OpenElement(17, "div");
        __builder.OpenComponent(18, typeof(MudBlazor.MudText));
        __builder.AddAttribute(19, "Style", "line-height: 15px;");
        __builder.AddAttribute(20, "Typo", MudBlazor.Typo.button);
        __builder.AddAttribute(21, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder2 =>
        {
            // The name line and the gray "by" author line are separated by a line break inside one
            // text component.
            __builder2.AddContent(22, Model.GetNameWithCategories());
            __builder2.AddMarkupContent(23, "<br>");
            __builder2.OpenElement(24, "span");
            __builder2.AddAttribute(25, "style", "color:gray;");
            __builder2.AddContent(26, "by ");
            __builder2.AddContent(27, Model.GetAuthor());
            __builder2.CloseElement();
        }));
        __builder.CloseComponent();
        // Closes the caption div, then the outer wrapper. The closes must mirror the order of the
        // OpenElement calls, or the render tree will not balance.
        __builder.CloseElement();
        __builder.CloseElement();
    }
}
