/*
 * Renders the static models listing page: MyTitle metadata with a fixed title and description,
 * then a PageContainer whose only child is ModelsShowcase, given no parameters.
 */
using Elnebex.Web.Client.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Elnebex.Web.Client.Pages
{
    [Route("/info/models")]
    public class Models : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MyTitle>(0);
            builder.AddAttribute(1, "HeadTitle", "Models");
            builder.AddAttribute(2, "Descr", "List of all models available on Elnebex");
            builder.CloseComponent();

            builder.OpenComponent<PageContainer>(3);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(page =>
            {
                // ModelsShowcase supplies the whole list; this page adds nothing around it.
                page.OpenComponent<ModelsShowcase>(5);
                page.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
