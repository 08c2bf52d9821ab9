/*
 * Maps the text-inpainting route to FunctionPage and sets only its FunctionId to the matching
 * identifier string.
 */
using Elnebex.Web.Client.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Elnebex.Web.Client.Pages;

[Route("/text-inpainting")]
public class InpaintText : ComponentBase {
	protected override void BuildRenderTree(RenderTreeBuilder builder) {
		builder.OpenComponent<FunctionPage>(0);
		builder.AddAttribute(1, "FunctionId", "text-inpainting");
		builder.CloseComponent();
	}
}
