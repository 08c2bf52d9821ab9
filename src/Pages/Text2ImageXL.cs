/*
 * Renders the SDXL/Flux text-to-image page. An architecture dropdown sits above a FunctionPage,
 * and the page keeps the chosen function id in FuncId. OnInitialized can seed FuncId from the "f"
 * query parameter before the first render. After that, the dropdown's ValueChanged callback
 * replaces it, and each render passes the current id to FunctionPage.
 */
using System;
using System.Web;
using Elnebex.Lib.Objects.Functions;
using Elnebex.Web.Client.Shared;
using Elnebex.Web.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Elnebex.Web.Client.Pages;

[Route("/")]
[Route("/text2image/sdxl")]
public class Text2ImageXL : ComponentBase
{
    [Inject] private NavigationManager Nav { get; set; } = default!;

    /// <summary>
    /// Starts at the Flux id. OnInitialized or the dropdown may overwrite it, and an empty value
    /// hides FunctionPage.
    /// </summary>
    private string? FuncId = DefaultFuncId;

    private const string DefaultFuncId = "text2image_flux";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "d-flex flex-row-reverse flex-grow-1 gap-4");
        builder.AddAttribute(2, "style", "margin-top: -30px; margin-bottom: 12px;");

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "Style", "width: 200px;");

        builder.OpenComponent<MudSelect<string>>(5);
        builder.AddAttribute(6, "Label", "Architecture");
        builder.AddAttribute(7, "AnchorOrigin", Origin.BottomCenter);
        builder.AddAttribute(8, "Dense", true);
        builder.AddAttribute(9, "Margin", Margin.Dense);
        builder.AddAttribute(10, "FullWidth", true);
        builder.AddAttribute(11, "Immediate", true);
        builder.AddAttribute(12, "Value", this.FuncId);
        // An EventCallback bound to this component re-renders it after assigning the value, so
        // FunctionPage switches right away.
        builder.AddAttribute(13, "ValueChanged", EventCallback.Factory.Create<string>(this, value => this.FuncId = value));
        builder.AddAttribute(14, "ChildContent", (RenderFragment)(items =>
        {
            // Each item uses four sequence numbers. The first item takes 15–18, then markup takes
            // 19, the second item 20–23, markup 24, and the third item 25–28. That is why
            // FunctionPage starts at 29.
            AddArchitectureItem(items, 15, DefaultFuncId, "Flux");
            items.AddMarkupContent(19, "\r\n            ");
            AddArchitectureItem(items, 20, "text2image_sdxl_lightning", "XL Lightning");
            items.AddMarkupContent(24, "\r\n            ");
            AddArchitectureItem(items, 25, "text2image_sdxl", "XL");
        }));
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();

        if (!string.IsNullOrEmpty(this.FuncId))
        {
            builder.OpenComponent<FunctionPage>(29);
            builder.AddAttribute(30, "FunctionId", this.FuncId);
            builder.AddAttribute(31, "UseDefaultMetaDescription", true);
            builder.AddAttribute(32, "CanonicalPath", "/");
            // Keying on the function id makes Blazor discard and recreate FunctionPage when the id
            // changes, instead of reusing the old instance with a new parameter.
            builder.SetKey(this.FuncId);
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Consumes sequence through sequence + 3. Callers must leave that range free.
    /// </summary>
    private static void AddArchitectureItem(RenderTreeBuilder builder, int sequence, string value, string label)
    {
        builder.OpenComponent<MudSelectItem<string>>(sequence);
        builder.AddAttribute(sequence + 1, "Value", value);
        builder.AddAttribute(sequence + 2, "ChildContent", (RenderFragment)(content => content.AddContent(sequence + 3, label)));
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        if (string.IsNullOrWhiteSpace(this.Nav.Uri))
            return;
        
        var uri = new Uri(this.Nav.Uri);

        if (string.IsNullOrWhiteSpace(uri.Query))
            return;

        var query = HttpUtility.ParseQueryString(uri.Query);
        
        // A query string that lacks "f" falls back to the default. A present "f" is used as given,
        // even if it is not one of the three dropdown values.
        this.FuncId = query["f"] ?? DefaultFuncId;
    }
}
