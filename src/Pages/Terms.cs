/*
 * Renders the terms page by turning nodes parsed from the embedded resource text.terms.md into
 * MudBlazor elements. Parsing happens once through a static Lazy, so every instance and every
 * render walks the same node array. The switch maps each node type to one fixed element choice. A
 * support contact block, with header and disclaimer hidden, always closes the page.
 */
using Elnebex.Web.Client.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Elnebex.Web.Client.Pages;

[Route("/terms")]
public class Terms : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MyTitle>(0);
        builder.AddAttribute(1, "HeadTitle", "Terms");
        builder.AddAttribute(2, "Descr", "Terms and conditions for Elnebex");
        builder.CloseComponent();

        builder.OpenComponent<PageContainer>(3);
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(page =>
        {
            // C# gives each foreach iteration its own node variable, so every ChildContent lambda
            // below renders the Content of the node it was created for.
            foreach (var node in _terms.Value)
            {
                switch (node.Type)
                {
                    // Heading levels shift down by two: H1 becomes h3, H2 becomes h4 and H3
                    // becomes h5, each with a bottom gutter.
                    case MarkNodeType.H1:
                        page.OpenComponent<MudText>(5);
                        page.AddAttribute(6, nameof(MudText.Typo), Typo.h3);
                        page.AddAttribute(7, nameof(MudText.GutterBottom), true);
                        page.AddAttribute(8, nameof(MudText.ChildContent), (RenderFragment)(text => text.AddContent(9, node.Content)));
                        page.CloseComponent();
                        break;
                    case MarkNodeType.H2:
                        page.OpenComponent<MudText>(10);
                        page.AddAttribute(11, nameof(MudText.Typo), Typo.h4);
                        page.AddAttribute(12, nameof(MudText.GutterBottom), true);
                        page.AddAttribute(13, nameof(MudText.ChildContent), (RenderFragment)(text => text.AddContent(14, node.Content)));
                        page.CloseComponent();
                        break;
                    case MarkNodeType.H3:
                        page.OpenComponent<MudText>(15);
                        page.AddAttribute(16, nameof(MudText.Typo), Typo.h5);
                        page.AddAttribute(17, nameof(MudText.GutterBottom), true);
                        page.AddAttribute(18, nameof(MudText.ChildContent), (RenderFragment)(text => text.AddContent(19, node.Content)));
                        page.CloseComponent();
                        break;
                    // Empty nodes emit raw <br> markup instead of a component, adding vertical
                    // space.
                    case MarkNodeType.Empty:
                        page.AddMarkupContent(20, "<br>");
                        break;
                    case MarkNodeType.Text:
                        page.OpenComponent<MudText>(21);
                        page.AddAttribute(22, nameof(MudText.ChildContent), (RenderFragment)(text => text.AddContent(23, node.Content)));
                        page.CloseComponent();
                        break;
                    case MarkNodeType.Separator:
                        page.OpenComponent<MudDivider>(24);
                        page.CloseComponent();
                        break;
                    // List items are plain text with a literal "- " prefix, so content "Refunds"
                    // renders as "- Refunds"; no list element is produced.
                    case MarkNodeType.ListItem:
                        page.OpenComponent<MudText>(25);
                        page.AddAttribute(26, nameof(MudText.ChildContent), (RenderFragment)(text =>
                        {
                            text.AddContent(27, "- ");
                            text.AddContent(28, node.Content);
                        }));
                        page.CloseComponent();
                        break;
                    default:
                        // A node type not handled above throws during rendering, so a new
                        // MarkNodeType value needs its own case here.
                        throw new ArgumentOutOfRangeException();
                }
            }

            page.OpenComponent<SupportContact>(29);
            page.AddAttribute(30, "ShowSupportDisclaimer", false);
            page.AddAttribute(31, "ShowHeader", false);
            page.CloseComponent();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// In its default mode Lazy runs LoadTerms at most once, even under concurrent first access,
    /// and an exception from LoadTerms is cached and rethrown on every later access.
    /// </summary>
    private static Lazy<IList<MarkNode>> _terms = new(LoadTerms);
    private static IList<MarkNode> LoadTerms()
    {
        var input = MiniMark.LoadFromEmbeddedResource("text.terms.md");
        // ToArray materialises the coalesced sequence, so renders never re-read the resource or
        // redo the coalescing.
        return MiniMark.CoalesceText(input).ToArray();
    }
}
