/*
 * Confirmation page for /account/success. Inside the shared PageContainer it stacks three things:
 * a row holding a large success-coloured icon and a heading, then an explanatory paragraph, then
 * the tutorial carousel. On initialisation, and only when Info reports client-side execution, it
 * calls Controller.UpdatePowerMode(true). In any other render the controller is left untouched.
 */
using Elnebex.Web.Client.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Elnebex.Web.Client.Pages;

[Route("/account/success")]
public class PaymentConfirm : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageContainer>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(container =>
        {
            container.OpenComponent<MudStack>(2);
            // The outer stack is vertical (Row false), and the inner stack one level down sets Row
            // true, so the icon and heading sit side by side above the paragraph.
            container.AddAttribute(3, nameof(MudStack.Row), false);
            container.AddAttribute(4, nameof(MudStack.Spacing), 4);
            container.AddAttribute(5, nameof(MudStack.ChildContent), (RenderFragment)(column =>
            {
                column.OpenComponent<MudStack>(6);
                column.AddAttribute(7, nameof(MudStack.Row), true);
                column.AddAttribute(8, nameof(MudStack.Spacing), 4);
                column.AddAttribute(9, nameof(MudStack.ChildContent), (RenderFragment)(row =>
                {
                    row.OpenComponent<MudIcon>(10);
                    // The icon is passed as raw SVG element markup rather than a named icon
                    // constant.
                    row.AddAttribute(11, nameof(MudIcon.Icon), "<path d=\"M0 0h24v24H0V0z\" fill=\"none\"/><path d=\"M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm0 18c-4.41 0-8-3.59-8-8s3.59-8 8-8 8 3.59 8 8-3.59 8-8 8zm4.59-12.42L10 14.17l-2.59-2.58L6 13l4 4 8-8z\"/>");
                    row.AddAttribute(12, nameof(MudIcon.Size), Size.Large);
                    row.AddAttribute(13, nameof(MudIcon.Color), Color.Success);
                    row.CloseComponent();

                    row.OpenComponent<MudText>(14);
                    row.AddAttribute(15, nameof(MudText.Typo), Typo.h5);
                    row.AddAttribute(16, nameof(MudText.Class), "mud-my-2");
                    row.AddAttribute(17, nameof(MudText.GutterBottom), true);
                    row.AddAttribute(18, nameof(MudText.ChildContent), (RenderFragment)(title => title.AddContent(19, "Payment Successful")));
                    row.CloseComponent();
                }));
                column.CloseComponent();

                column.OpenComponent<MudText>(20);
                column.AddAttribute(21, nameof(MudText.Typo), Typo.body1);
                // AddMarkupContent inserts the string as HTML, so the entity &amp; displays as a
                // single ampersand; AddContent would show the entity text literally.
                column.AddAttribute(22, nameof(MudText.ChildContent), (RenderFragment)(text =>
                    text.AddMarkupContent(23, "Your balance will be updated shortly. You can now enjoy fast access to all features &amp; parameters. Thank you for your business!")));
                column.CloseComponent();

                column.OpenComponent<TutorialCarousel>(24);
                column.CloseComponent();
            }));
            container.CloseComponent();
        }));
        builder.CloseComponent();
    }

    protected override void OnInitialized()
    {
        // The IsClientSide guard keeps this controller call out of any render that does not run on
        // the client.
        if (Info.IsClientSide)
            Controller.UpdatePowerMode(true);
    }

    [Inject] private Elnebex.Web.Shared.ElnebexClientInfo Info { get; set; }
    [Inject] private ElnebexClientController Controller { get; set; }
}
