/*
 * Renders the contest results page. On the client, it downloads the entry list from a CSV under
 * the static URL and shuffles it. It then fetches vote totals from the API and re-sorts the
 * entries by votes, so the first three get medal emojis and colored glows. Until the entry list
 * exists, only a spinner is shown. If the vote request fails, an error snackbar appears and
 * entries stay shuffled with no highlights.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace Elnebex.Web.Client.Pages;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Elnebex.Utils;
using Elnebex.Web.Client.Shared.Dialogs;
using Elnebex.Web.Shared;

[Route("/contest/flux")]
public class ContestPage : ComponentBase
{
    [Inject]
    private ISnackbar Snackbar { get; set; }

    [Inject]
    private IDialogService Dialog { get; set; }

    [Inject]
    private ElnebexClientInfo Info { get; set; }


    /// <summary>
    /// API root for the contest endpoints below; the results and vote URLs are rebuilt from it on
    /// each access.
    /// </summary>
    private static string BaseUrlContest => App.Conf.ApiUrl;
    public static string UrlContestResults => $"{BaseUrlContest}/contest/results";
    public static string UrlContestVote => $"{BaseUrlContest}/contest/vote";
    /// <summary>
    /// Border and glow colors for the first, second and third positions in Items, picked by index
    /// in GetPaperStyle.
    /// </summary>
    private static readonly string[] WinnerColors = { "#FFC107", "#9FC4D7", "#D26D49" };

    public class ContestItem
    {
        public string Filename { get; set; }
        public string Author { get; set; }
    }

    /// <summary>
    /// Vote totals keyed by entry filename, as returned by the results endpoint; null until that
    /// request succeeds, which also keeps winner styling and medals off.
    /// </summary>
    public Dictionary<string, long> Votes { get; set; }
    /// <summary>
    /// Entries in display order, first shuffled and then sorted by votes; null while loading, which
    /// makes the page show a spinner.
    /// </summary>
    public IList<ContestItem> Items { get; set; }

    private const bool ContestOver = true;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudContainer>(0);
        builder.AddAttribute(1, "MaxWidth", MaxWidth.ExtraLarge);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<MudText>(3);
            content.AddAttribute(4, "Class", "mb-4");
            content.AddAttribute(5, "Typo", Typo.h3);
            content.AddAttribute(6, "ChildContent", (RenderFragment)(title => title.AddContent(7, "Flux Contest")));
            content.CloseComponent();

            content.OpenComponent<MudText>(13);
            content.AddAttribute(14, "Typo", Typo.body1);
            content.AddAttribute(15, "Class", "mb-8");
            content.AddAttribute(16, "ChildContent", (RenderFragment)(intro => intro.AddMarkupContent(17,
                "\n            The Flux Contest is over!<br>\n            Congratulations to the winners and thanks to everyone who participated with their mind-blowing images and those who voted!<br>\n            <br>\n            We have started sending out rewards to the winners and the lucky voters who won bonus Elnebex credits.\n        ")));
            content.CloseComponent();

            // While entries are not loaded, this return skips the entry grid, so only the heading,
            // intro text and spinner are rendered.
            if (Items == null)
            {
                content.OpenElement(24, "div");
                content.OpenComponent<MudProgressCircular>(25);
                content.AddAttribute(26, "Indeterminate", true);
                content.AddAttribute(27, "Size", Size.Large);
                content.CloseComponent();
                content.CloseElement();
                return;
            }

            content.OpenElement(28, "div");
            content.AddAttribute(29, "class", "d-flex flex-row flex-wrap gap-4 align-start justify-center");
            for (var idx = 0; idx < Items.Count; idx++)
            {
                // Copied on each iteration because the lambda below runs after the loop, when the
                // shared loop counter would already equal Items.Count.
                var entryIdx = idx;
                var entry = Items[idx];
                content.OpenComponent<MudPaper>(30);
                content.AddAttribute(31, "Elevation", 8);
                content.AddAttribute(32, "Outlined", true);
                content.AddAttribute(33, "Class", "mb-4");
                // Styling goes by position, so it marks winners only once Votes is loaded and
                // Items has been sorted by it; with Votes null, every entry gets the plain style.
                content.AddAttribute(34, "Style", GetPaperStyle(entryIdx, ContestOver && Votes != null));
                content.AddAttribute(35, "ChildContent", (RenderFragment)(paper => RenderEntry(paper, entry, entryIdx)));
                content.CloseComponent();
            }
            content.CloseElement();
        }));
        builder.CloseComponent();
    }

    private void RenderEntry(RenderTreeBuilder builder, ContestItem contestItem, int idx)
    {
        builder.OpenComponent<MudStack>(36);
        builder.AddAttribute(37, "Row", true);
        builder.AddAttribute(38, "Class", "align-center");
        builder.AddAttribute(39, "ChildContent", (RenderFragment)(stack =>
        {
            stack.OpenComponent<MudText>(58);
            stack.AddAttribute(59, "Typo", Typo.h6);
            stack.AddAttribute(60, "Align", Align.Center);
            stack.AddAttribute(61, "Class", "ma-2");
            stack.AddAttribute(62, "ChildContent", (RenderFragment)(author =>
            {
                author.AddContent(63, GetEntryEmoji(idx, ContestOver && Votes != null));
                author.AddContent(64, contestItem.Author);
            }));
            stack.CloseComponent();

            stack.OpenComponent<MudText>(65);
            stack.AddAttribute(66, "Typo", Typo.caption);
            stack.AddAttribute(67, "Class", "ma-2");
            stack.AddAttribute(68, "ChildContent", (RenderFragment)(votes =>
            {
                votes.AddContent(69, GetVoteCount(contestItem));
                votes.AddContent(70, " votes");
            }));
            stack.CloseComponent();
        }));
        builder.CloseComponent();

        builder.AddMarkupContent(71, "\n\n\n                    ");
        builder.OpenComponent<MudImage>(72);
        builder.AddAttribute(73, "Class", "flex-grow-1");
        builder.AddAttribute(74, "Style", "margin:auto; object-fit: contain; max-width: 100%; max-height: 512px;");
        builder.AddAttribute(75, "Src", GetImageUrl(contestItem));
        builder.CloseComponent();
    }

    private long GetVoteCount(ContestItem contestItem)
    {
        // Both unloaded Votes and a filename absent from the results count as 0, so such an entry
        // shows "0 votes".
        return Votes?.GetValueOrDefault(contestItem.Filename, 0L) ?? 0L;
    }

    static string GetPaperStyle(int idx, bool contestOver)
    {
        var style = "max-width:95vw;";

        // Example: idx 1 adds a #9FC4D7 border and glow, while idx 3 or higher keeps only the
        // width cap.
        if (contestOver && idx < WinnerColors.Length)
        {
            style += $"border: 1px solid {WinnerColors[idx]}; box-shadow: 0px 0px 15px 5px {WinnerColors[idx]}";
        }

        return style;
    }

    static string GetEntryEmoji(int idx, bool contestOver)
    {
        if (!contestOver)
        {
            return "";
        }

        // Medal order matches WinnerColors, so index 0 gets the first medal and index 2 the third;
        // the trailing space separates the emoji from the author name.
        return idx switch
        {
            0 => "🥇 ",
            1 => "🥈 ",
            2 => "🥉 ",
            _ => "",
        };
    }

    private async Task FetchResults()
    {
        // Without entries there is nothing to sort, so the vote request is skipped.
        if (Items == null)
        {
            return;
        }

        try
        {
            Votes = await new HttpClient().GetFromJsonAsync<Dictionary<string, long>>(UrlContestResults);
            // Sorting descending puts the most-voted entry at index 0, the one that gets the first
            // medal; OrderByDescending is stable, so tied entries keep their shuffled order.
            Items = Items.OrderByDescending(x => Votes.GetValueOrDefault(x.Filename, 0L)).ToList();
        }
        catch (Exception e)
        {
            // On failure, only the exception type name is shown; Items keeps its shuffled order
            // and Votes keeps its previous value.
            Snackbar.Add($"Failed to load results: {e.GetType().Name}", Severity.Error);
        }
    }

    protected override async Task OnParametersSetAsync()
    {
        // Entries are loaded only when running client-side; otherwise Items stays null and the
        // spinner remains.
        if (!Info.IsClientSide)
        {
            return;
        }

        var contestFileUrl = $"{App.Conf.StaticUrl}/samples/contest/flux/Flux.csv";
        var stream = new MemoryStream(await new HttpClient().GetByteArrayAsync(contestFileUrl));
        // Random sort keys shuffle the entries, so the display order does not follow the file
        // order when no vote sort is applied.
        Items = MiniCsv.Read<ContestItem>(new StreamReader(stream), ';', '"', '\\').OrderBy(_ => Random.Shared.Next()).ToList();

        await FetchResults();

        // Requests a re-render showing the loaded entries and vote counts.
        StateHasChanged();
    }

    private string GetImageUrl(ContestItem contestItem)
    {
        // Images are served as WebP beside the CSV; for example, an entry named "cat.png" maps to
        // "<StaticUrl>/samples/contest/flux/cat.webp".
        var webpFilename = Path.ChangeExtension(contestItem.Filename, ".webp");
        var contestUrl = $"{App.Conf.StaticUrl}/samples/contest/flux";
        return $"{contestUrl}/{webpFilename}";
    }

    private async Task OnClickVote(ContestItem contestItem)
    {
        var parameters = new DialogParameters()
        {
            {"ItemId", contestItem.Filename},
            {"ItemName", contestItem.Author},
        };
        var options = new DialogOptions()
        {
            MaxWidth = MaxWidth.Small,
            CloseButton = true
        };
        var dlg = Dialog.Show<VoteDialog>("Voting", parameters, options);
        await dlg.Result;
    }
}
