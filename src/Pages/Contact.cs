/*
 * Renders the contact page: a title and description, then the SupportContact component inside the
 * page container, with the standard message shown and the support disclaimer hidden.
 */
using Elnebex.Web.Client.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Elnebex.Web.Client.Pages;

[Route("/info/contact")]
public class Contact : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MyTitle>(0);
        builder.AddAttribute(1, "HeadTitle", "Contact");
        builder.AddAttribute(2, "Descr", "Contact Elnebex for support, questions, or feedback.");
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n\n");
        builder.OpenComponent<PageContainer>(4);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<SupportContact>(6);
            // These two flags passed to SupportContact decide which of its texts this page shows.
            content.AddAttribute(7, "ShowSupportDisclaimer", false);
            content.AddAttribute(8, "ShowStandardMessage", true);
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
