/*
 * Shows a randomly picked sample prompt and its image, with a button that draws another one. The
 * sample list is fetched from a metadata.json under the static URL and kept in a static field
 * shared by every instance, so later instances skip the download. Loading and the first pick
 * happen only when the component runs client-side. Until a sample is selected, BuildRenderTree
 * emits nothing, so a render outside the client stays empty.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Elnebex.Lib.Objects.Records;
using Blazored.LocalStorage;
using System.Net.Http.Json;
using Elnebex.Web.Shared;
using MudBlazor;

namespace Elnebex.Web.Client.Shared;

public class JobExampleView : ComponentBase
{
    [Inject] private HttpClient Http { get; set; }

    [Inject] private ElnebexClientInfo Info { get; set; }

    private class Example
    {
        public string Filename { get; set; }

        public string Prompt { get; set; }
    }

    /// <summary>
    /// Static, so it outlives a single component; it stays null after a failed fetch, which lets
    /// the next initialization try again.
    /// </summary>
    private static Example[]? Examples;
    private Example? SelectedExample;

    /// <summary>
    /// CleanExamples swaps this exact phrase for ReplaceBy in any prompt that contains it and
    /// leaves other prompts untouched.
    /// </summary>
    private const string ToReplace = "cute++ cat-- in a magical++++ hat-";
    private const string ReplaceBy = "cute cat in a magical hat";   

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (SelectedExample is null)
        {
            return;
        }

        var example = SelectedExample;
        // The image sits in a webp folder next to the metadata file and is addressed by the
        // sample's Filename.
        var imgUrl = $"{App.Conf.StaticUrl}/samples/examples/flux/webp/" + example.Filename;

        builder.OpenComponent<MudStack>(0);
        builder.AddAttribute(1, "Style", "align-items: center;");
        builder.AddAttribute(2, "Row", true);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(stack =>
        {
            stack.OpenComponent<MudText>(4);
            stack.AddAttribute(5, "Typo", Typo.h6);
            stack.AddAttribute(6, "Align", Align.Center);
            stack.AddAttribute(7, "ChildContent", (RenderFragment)(text => text.AddContent(8, "Example")));
            stack.CloseComponent();
            stack.AddMarkupContent(9, "\n        ");
            stack.OpenComponent<MudIconButton>(10);
            stack.AddAttribute(11, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17.65 6.35C16.2 4.9 14.21 4 12 4c-4.42 0-7.99 3.58-7.99 8s3.57 8 7.99 8c3.73 0 6.84-2.55 7.73-6h-2.08c-.82 2.33-3.04 4-5.65 4-3.31 0-6-2.69-6-6s2.69-6 6-6c1.66 0 3.14.69 4.22 1.78L13 11h7V4l-2.35 2.35z\"/>");
            stack.AddAttribute(12, "Color", Color.Primary);
            // The refresh button calls ChooseRandomExample, which picks another sample, a
            // different one whenever more than one exists.
            stack.AddAttribute(13, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ChooseRandomExample));
            stack.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<MudPaper>(14);
        builder.AddAttribute(15, "Elevation", 8);
        builder.AddAttribute(16, "Outlined", true);
        builder.AddAttribute(17, "Style", "margin-bottom: 1rem;");
        builder.AddAttribute(18, "ChildContent", (RenderFragment)(paper =>
        {
            paper.OpenComponent<MudText>(19);
            paper.AddAttribute(20, "Typo", Typo.subtitle2);
            paper.AddAttribute(21, "Align", Align.Center);
            paper.AddAttribute(22, "Class", "");
            paper.AddAttribute(23, "ChildContent", (RenderFragment)(text => text.AddContent(24, example.Prompt)));
            paper.CloseComponent();
            paper.AddMarkupContent(25, "\n        ");
            paper.OpenComponent<ImageOutput>(26);
            paper.AddAttribute(27, "Image", imgUrl);
            paper.CloseComponent();
        }));
        builder.CloseComponent();
    }

    protected async override Task OnInitializedAsync()
    {
        if (!Info.IsClientSide)
        {
            return;
        }

        // The fetch must finish before choosing, because ChooseRandomExample does nothing while
        // Examples is null or empty.
        await InitializeExamples();       

        ChooseRandomExample();
    }

    private static async Task InitializeExamples()
    {
        if (Examples is not null) return;

        var metadataUrl = $"{App.Conf.StaticUrl}/samples/examples/flux/metadata.json";

        try
        {
            // Any failure, whether a failed request or unreadable JSON, lands in the catch and is
            // only written to the console. Examples is assigned only after cleaning succeeds.
            var client = new HttpClient();
            var resp = await client.GetAsync(metadataUrl);   
            var examples = await resp.Content.ReadFromJsonAsync<Example[]>();
            CleanExamples(examples);
            Examples = examples;
        }
        catch (Exception e)
        {
            Console.WriteLine($"JobExampleView: error: {e}");
        }
    }

    private void ChooseRandomExample()
    {   
        if (Examples is not null && Examples.Length > 0)
        {
            var previousFilename = SelectedExample?.Filename;

            // Redraws while the pick repeats the previous filename, so with more than one sample a
            // click always shows a different file, and with a single sample the loop exits after
            // one draw. For example, with three samples and "a.webp" shown, drawing "a.webp" again
            // forces another draw.
            do
            {
                SelectedExample = Examples![Random.Shared.Next(Examples.Length)];
            }
            while (
                SelectedExample.Filename == previousFilename &&
                Examples.Length > 1
            );

            StateHasChanged();
        }
    }

    private static void CleanExamples(Example[] examples)
    {
        foreach (var example in examples)
        {
            if (example.Prompt is not null && example.Prompt.Contains(ToReplace))
            {
                example.Prompt = example.Prompt.Replace(ToReplace, ReplaceBy);
            }
        }
    }
}
