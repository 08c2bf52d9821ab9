/*
 * Serves the upscale route by rendering FunctionPage with the "upscale" function id and no other
 * parameters.
 */
using Elnebex.Lib.Objects.Functions;
using Elnebex.Web.Client.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Elnebex.Web.Client.Pages;

[Route("/upscale")]
public class Upscale : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<FunctionPage>(0);
        builder.AddAttribute(1, "FunctionId", "upscale");
        builder.CloseComponent();
    }
}
