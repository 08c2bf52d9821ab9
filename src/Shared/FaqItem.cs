/*
 * Wraps ChildContent in a MudExpansionPanel titled with Question and carrying the faq-item class,
 * so each question expands to show its answer.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Elnebex.Web.Client.Shared
{
    public class FaqItem : ComponentBase
    {
        [Parameter]
        public string Question { get; set; }

        [Parameter]
        public RenderFragment ChildContent { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudExpansionPanel>(0);
            builder.AddAttribute(1, "Text", Question);
            builder.AddAttribute(2, "Class", "faq-item");
            // The caller's fragment is nested unchanged as the panel body.
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(panel => panel.AddContent(4, ChildContent)));
            builder.CloseComponent();
        }
    }
}
