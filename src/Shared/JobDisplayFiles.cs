/*
 * Renders a job entry's generated files as a wrapped, centred row, with an optional h6 title above
 * it. The file path and the number of files both come from the entry's Meta dictionary, under the
 * keys FileId and FileId plus ".count". Each file is drawn by an ElnebexRemoteFileDisplay that
 * gets the same path and its own offset.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using Elnebex.Lib.Objects.Records;
using Elnebex.Web.Shared;

/// <summary>
/// Components to display job output, embedded as a component inside other pages
/// </summary>
namespace Elnebex.Web.Client.Shared;

/// <summary>Component for displaying generated files, inline</summary>
public class JobDisplayFiles : ComponentBase
{
    /// <summary>Input params</summary>

    [Parameter] public ElnebexEntry? Entry { get; set; }

    [Parameter] public string? Title { get; set; }

    [Parameter] public string? FileId { get; set; }

    /// <summary>
    /// With no entry this gives 0 files, and with a missing Meta or count key it gives 1. Otherwise
    /// the stored text is parsed, so with FileId "img" and Meta["img.count"] = "3" the loop below
    /// renders offsets 0, 1 and 2. Non-numeric text makes int.Parse throw during rendering.
    /// </summary>
    private int FileCount => Entry is null ? 0 : Entry.Meta?.GetValueOrDefault(FileId + ".count") is string fileCount ? 
        int.Parse(fileCount) : 1;

    private string? GetFilePath() => Entry?.Meta?.GetValueOrDefault(FileId!)!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Title is not null)
        {
            builder.OpenComponent<MudText>(0);
            builder.AddAttribute(1, "Typo", Typo.h6);
            builder.AddAttribute(2, "GutterBottom", true);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(text => text.AddContent(4, Title)));
            builder.CloseComponent();
        }

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "d-flex flex-row flex-wrap justify-center");
        for (var offset = 0; offset < FileCount; offset++)
        {
            builder.OpenComponent<ElnebexRemoteFileDisplay>(7);
            builder.AddAttribute(8, "Path", GetFilePath());
            builder.AddAttribute(9, "Offset", offset);
            builder.CloseComponent();
        }
        builder.CloseElement();
    }
}
