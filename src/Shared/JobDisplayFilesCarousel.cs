/*
 * Shows the same set of job files as the inline display, but one at a time, in a 512px-high
 * MudCarousel with arrows and bullets and no automatic cycling. Path and count are read from
 * Entry.Meta in the same way, and each carousel item wraps one ElnebexRemoteFileDisplay for its
 * offset.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Elnebex.Lib.Objects.Records;

/// <summary>
/// Components to display job output, embedded as a component inside other pages
/// </summary>
namespace Elnebex.Web.Client.Shared;

/// <summary>Component for displaying generated files, in a carousel</summary>
public class JobDisplayFilesCarousel : ComponentBase
{
    /// <summary>Input params</summary>

    [Parameter] public ElnebexEntry? Entry { get; set; }

    [Parameter] public string? FileId { get; set; }

    /// <summary>
    /// Yields 0 without an entry, 1 when Meta or the FileId + ".count" key is absent, and the
    /// parsed count otherwise.
    /// </summary>
    private int FileCount => Entry is null ? 0 : Entry.Meta?.GetValueOrDefault(FileId + ".count") is string fileCount ?
        int.Parse(fileCount) : 1;

    private string? GetFilePath() => Entry?.Meta?.GetValueOrDefault(FileId!)!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudCarousel<object>>(0);
        builder.AddAttribute(1, "Class", "mud-width-full");
        builder.AddAttribute(2, "Style", "height:512px;");
        builder.AddAttribute(3, "ShowArrows", true);
        builder.AddAttribute(4, "ShowBullets", true);
        builder.AddAttribute(5, "AutoCycle", false);
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(carousel =>
        {
            for (var offset = 0; offset < FileCount; offset++)
            {
                // The for loop has a single offset variable, and the item fragment runs later,
                // when the carousel renders. Without this copy, every item would see the loop's
                // final value, FileCount.
                var itemOffset = offset;
                carousel.OpenComponent<MudCarouselItem>(7);
                carousel.AddAttribute(8, "Color", Color.Transparent);
                carousel.AddAttribute(9, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenElement(10, "div");
                    item.AddAttribute(11, "class", "d-flex");
                    item.AddAttribute(12, "style", "height:100%");
                    item.OpenComponent<ElnebexRemoteFileDisplay>(13);
                    item.AddAttribute(14, "Path", GetFilePath());
                    item.AddAttribute(15, "Offset", itemOffset);
                    item.CloseComponent();
                    item.CloseElement();
                }));
                carousel.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }
}
