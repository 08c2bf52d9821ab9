/*
 * Binds the /txt2img route to the shared FunctionPage component with FunctionId set to
 * "text2image". Everything else the page does comes from that component.
 */
using Elnebex.Web.Client.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Elnebex.Web.Client.Pages;

/// <summary>Text to image with the SD1 and SD2 models.</summary>
[Route("/txt2img")]
public class Text2ImageSd : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FunctionPage>(0);
        builder.AddAttribute(1, "FunctionId", "text2image");
        builder.CloseComponent();
    }
}
