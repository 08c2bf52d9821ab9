/*
 * Renders the static text-to-video landing page: a page title and description, then a centered
 * column with a heading, a join button with an icon, an explanatory paragraph, a row of sample
 * animations and usage instructions. It takes no parameters and keeps no state.
 */
using Elnebex.Web.Client.Shared;
using Elnebex.Web.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Elnebex.Web.Client.Pages;

[Route("/text2video")]
public class Text2Video : ComponentBase
{
    /// <summary>
    /// SVG path markup, passed unchanged as the button's StartIcon.
    /// </summary>
    private const string DiscordIcon =
        "<path d=\"M19,6.75A9.2017,9.2017,0,0,0,14.625,5l-.2135.4274a8.4519,8.4519,0,0,1,4.151,2.1976A12.87,12.87,0,0,0,12,5.875a12.87,12.87,0,0,0-6.5625,1.75,8.6339,8.6339,0,0,1,4.151-2.1976L9.375,5A9.1429,9.1429,0,0,0,5,6.75S2.76,9.9989,2.375,16.375A8.2659,8.2659,0,0,0,8.0625,19l.7175-.9555A8.7654,8.7654,0,0,1,5,15.5a11.032,11.032,0,0,0,7,2.1875A11.032,11.032,0,0,0,19,15.5a8.7609,8.7609,0,0,1-3.78,2.5445L15.9375,19a8.2659,8.2659,0,0,0,5.6875-2.625C21.24,9.9989,19,6.75,19,6.75ZM9.1562,14.625a1.6511,1.6511,0,0,1-1.5312-1.75,1.6511,1.6511,0,0,1,1.5312-1.75,1.6511,1.6511,0,0,1,1.5313,1.75A1.6511,1.6511,0,0,1,9.1562,14.625Zm5.6876,0a1.6511,1.6511,0,0,1-1.5313-1.75,1.6511,1.6511,0,0,1,1.5313-1.75,1.6511,1.6511,0,0,1,1.5312,1.75A1.6511,1.6511,0,0,1,14.8438,14.625Z\"/>";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // MyTitle receives the head title and meta description for the page.
        builder.OpenComponent<MyTitle>(0);
        builder.AddAttribute(1, "HeadTitle", "Text-to-video");
        builder.AddAttribute(2, "Descr", "Generate free AI videos from text prompts. Submit your own prompts or vote for others to be turned into videos.");
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n\n");

        // The rest of the content is passed to PageContainer as a single ChildContent fragment.
        builder.OpenComponent<PageContainer>(4);
        builder.AddAttribute(5, "ChildContent", (RenderFragment)(page =>
        {
            page.OpenComponent<MudText>(6);
            page.AddAttribute(7, "Typo", Typo.h6);
            page.AddAttribute(8, "Class", "");
            page.AddAttribute(9, "Align", Align.Center);
            page.AddAttribute(10, "ChildContent", (RenderFragment)(text =>
                text.AddMarkupContent(11, "Introducing experimental  Text-to-Video AI")));
            page.CloseComponent();
            page.AddMarkupContent(12, "\n    ");

            page.OpenComponent<MudText>(13);
            page.AddAttribute(14, "Typo", Typo.h6);
            page.AddAttribute(15, "Align", Align.Center);
            page.AddAttribute(16, "GutterBottom", true);
            page.AddAttribute(17, "ChildContent", (RenderFragment)(text =>
            {
                // AddMarkupContent inserts its string as raw HTML without encoding, unlike
                // AddContent, which renders escaped text.
                text.AddMarkupContent(18, "\n        Available in BETA on our Discord server:\n        ");
                text.OpenComponent<MudButton>(19);
                text.AddAttribute(20, "Variant", Variant.Filled);
                text.AddAttribute(21, "Color", Color.Primary);
                text.AddAttribute(22, "StartIcon", DiscordIcon);
                text.AddAttribute(23, "Size", Size.Medium);
                // The button renders as a link, so clicking it navigates to this address rather
                // than running a handler.
                text.AddAttribute(24, "Href", "https://chat.example/invite");
                text.AddAttribute(25, "ChildContent", (RenderFragment)(button => button.AddContent(26, "Join")));
                text.CloseComponent();
            }));
            page.CloseComponent();
            page.AddMarkupContent(27, "\n\n    ");

            page.OpenComponent<MudText>(28);
            page.AddAttribute(29, "Typo", Typo.body1);
            page.AddAttribute(30, "GutterBottom", true);
            page.AddAttribute(31, "Align", Align.Center);
            page.AddAttribute(32, "ChildContent", (RenderFragment)(text =>
                text.AddMarkupContent(33, "\n        Video AI's are coming! \n        While the technology is still in its infancy and may not always be perfect, \n        we're excited to offer you free easy access to the ModelScope text-to-video AI.\n    ")));
            page.CloseComponent();
            page.AddMarkupContent(34, "\n\n    ");

            page.OpenComponent<MudContainer>(35);
            page.AddAttribute(36, "Class", "d-flex gap-4 justify-center mb-5");
            page.AddAttribute(37, "ChildContent", (RenderFragment)(samples =>
            {
                // Produces four images named 0.gif through 3.gif. Reusing sequence numbers 38 and
                // 39 on every pass is allowed because they all come from the same source position
                // inside the loop.
                for (var i = 0; i < 4; i++)
                {
                    var src = $"https://static.media.example/samples/txt2vid/modelscope/{i}.gif";
                    samples.OpenComponent<MudImage>(38);
                    samples.AddAttribute(39, "Src", src);
                    samples.CloseComponent();
                }
            }));
            page.CloseComponent();
            page.AddMarkupContent(40, "\n\n    ");

            page.OpenComponent<MudText>(41);
            page.AddAttribute(42, "Align", Align.Center);
            page.AddAttribute(43, "Typo", Typo.body1);
            page.AddAttribute(44, "GutterBottom", true);
            page.AddAttribute(45, "ChildContent", (RenderFragment)(text =>
            {
                text.AddMarkupContent(46, "How to use it:\n        ");
                // The list is raw HTML with inline styles that left-align it and cap its width at
                // 600px while the surrounding text stays centered.
                text.AddMarkupContent(47, "<ul style=\"text-align: left; max-width: 600px; margin: auto; list-style: disc;\"><li>Submit prompts in #submissions, or vote for others by reacting with 👍</li>\n            <li>Every 5 minutes, the bot will select the most popular prompt and generate a video</li></ul>");
            }));
            page.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
