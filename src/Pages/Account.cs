/*
 * Renders the account page: a title and description, then, inside the page container, one of three
 * views chosen on each render.
 */
using System.Net.Http.Json;
using Elnebex.Lib.Objects;
using Elnebex.Web.Client.Shared;
using Elnebex.Web.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;

namespace Elnebex.Web.Client.Pages;

[Route("/account")]
public class Account : ElnebexComponent
{
    /// <summary>
    /// Set by dependency injection; used to tell whether rendering runs on the client.
    /// </summary>
    [Inject]
    private ElnebexClientInfo Info { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MyTitle>(0);
        builder.AddAttribute(1, "HeadTitle", "My Account");
        builder.AddAttribute(2, "Descr", "Create or login to your Elnebex account. Enjoy the benefits of fast AI requests with Power Mode.");
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n\n");
        builder.OpenComponent<PageContainer>(4);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(content =>
        {
            // Login state is checked only on the client, so a non-client render shows BigLoading;
            // the client render then picks the logged-in or logged-out view.
            if (!Info.IsClientSide)
            {
                content.OpenComponent<BigLoading>(6);
                content.CloseComponent();
                return;
            }

            // Controller comes from ElnebexComponent. A logged-in user gets AccountLoggedIn;
            // anyone else falls through to AccountLoggedOut.
            if (Controller.IsLoggedIn())
            {
                content.OpenComponent<AccountLoggedIn>(7);
                content.CloseComponent();
                return;
            }

            content.OpenComponent<AccountLoggedOut>(8);
            content.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
