/*
 * Renders the layout, the static info pages, the contest page, the example viewer, the ad
 * components and the support button against a LiveStandIn fixture. Checks cover markup, head
 * content and the JS interop calls that bUnit records. NewHost builds each TestHost and only then
 * calls UseAsApi on the fixture. Ad tests read the fixture's Probes list: they take its count
 * before acting and look only at entries added after it, because the fixture is shared by every
 * test in the class. The last two tests call the MiniMark and MiniCsv parsers directly.
 */
using System.Net.Http.Json;
using System.Reflection;
using Bunit;
using Elnebex.Utils;
using Elnebex.Web.Client;
using Elnebex.Web.Client.Pages;
using Elnebex.Web.Client.Shared;
using Elnebex.Web.Client.Shared.Ads;
using Elnebex.Web.Client.Shared.Dialogs;
using Elnebex.Web.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Elnebex.Tests;

/// <summary>The layout, the info pages, the contest page, ads and the support widget.</summary>
public class LayoutTests : IClassFixture<LiveStandIn>
{
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);
    private readonly LiveStandIn _server;

    public LayoutTests(LiveStandIn server)
    {
        _server = server;
    }

    private TestHost NewHost()
    {
        var ctx = new TestHost(_server);
        _server.UseAsApi();
        return ctx;
    }

    [Fact]
    public async Task NavMenu_LinksToEveryRoutedPage_AndEachOpensWithItsTitle()
    {
        await using var ctx = NewHost();
        var head = ctx.Render<HeadOutlet>();
        // Gathers every RouteAttribute template on types in the client assembly, except those with
        // a "{" parameter and the four routes listed. The nav menu must link to each remaining
        // route.
        var routes = typeof(App).Assembly.GetTypes()
            .SelectMany(t => t.GetCustomAttributes<RouteAttribute>().Select(r => (Type: t, r.Template)))
            .Where(r => !r.Template.Contains('{') && r.Template is not ("/login" or "/account/success" or "/debug/test" or "/text2image/sdxl"))
            .ToList();

        var menu = ctx.Render<NavMenu>();
        var links = menu.FindAll("a").Select(a => a.GetAttribute("href")).ToList();
        Assert.All(routes, r => Assert.Contains(r.Template, links));

        // The head was rendered earlier as a HeadOutlet, so the page's title and description meta
        // appear there rather than in the page's own markup.
        var terms = ctx.RenderInLayout<Terms>();
        Assert.Equal("Terms", terms.Find(".mud-appbar .mud-typography-body1").TextContent);
        head.WaitForAssertion(() => Assert.Equal("Terms - Elnebex", head.Find("title").TextContent));
        Assert.Equal("Terms and conditions for Elnebex", head.Find("meta[name=description]").GetAttribute("content"));
    }

    [Fact]
    public async Task NewsAlert_ClosesAndStaysClosed()
    {
        await using var ctx = NewHost();
        var cut = ctx.RenderInLayout<Contact>();

        cut.Find(".mud-alert-close-button").Click();

        // Closing the alert writes its key through localStorage.setItem. The test takes that exact
        // key and makes hasOwnProperty answer true for it, so a fresh render treats the alert as
        // dismissed and shows none.
        var saved = ctx.JSInterop.Invocations.Single(i => i.Identifier == "localStorage.setItem" && i.Arguments[0] is "com.elnebex.newsalert.22_flux_lora_fix");
        ctx.JSInterop.Setup<bool>("localStorage.hasOwnProperty", i => (string)i.Arguments[0] == (string)saved.Arguments[0]).SetResult(true);
        Assert.Empty(ctx.RenderInLayout<Contact>().FindAll(".mud-alert"));
    }

    [Fact]
    public async Task Terms_RendersTheMarkdownNodes_AndTheContactButton()
    {
        await using var ctx = NewHost();

        var cut = ctx.RenderInLayout<Terms>();

        Assert.Equal("Terms and conditions", cut.Find("h3").TextContent);
        Assert.Contains("What you may not do", cut.FindAll("h4").Select(h => h.TextContent));
        Assert.Equal("Contact", cut.Find("h5").TextContent);
        // List lines are rendered as paragraphs that keep their "- " prefix in the text.
        Assert.Contains("- Keep your API keys secret: every job run with them is charged to your balance.", cut.FindAll("p").Select(p => p.TextContent));
        Assert.Contains("These terms apply to the use of Elnebex, its web site and its API. By using Elnebex you accept them.", cut.Markup);
        Assert.Equal(2, cut.FindAll("hr").Count);
        Assert.NotEmpty(cut.FindAll("br"));
        Assert.Contains("Write message", cut.FindComponent<SupportContact>().Markup);
    }

    [Theory]
    [InlineData(typeof(License), "CreativeML Open RAIL-M")]
    [InlineData(typeof(Privacy), "COLLECTION OF DATA")]
    [InlineData(typeof(InfoPromptWeighting), "photo of a pizza with (pepperoni and cheese)+")]
    [InlineData(typeof(InfoLora), "How to use a LoRA?")]
    [InlineData(typeof(Text2Video), "Video AI's are coming!")]
    public async Task InfoPages_ShowTheirContent(Type page, string text)
    {
        await using var ctx = NewHost();

        // The page type is only known at run time, so it is placed into the layout's Body with
        // OpenComponent instead of the generic RenderInLayout.
        var cut = ctx.Render<MainLayout>(p => p.Add(l => l.Body, b => { b.OpenComponent(0, page); b.CloseComponent(); }));

        Assert.Contains(text, cut.Markup);
    }

    [Fact]
    public async Task Disclaimer_OpensTheLicenseText()
    {
        await using var ctx = NewHost();
        var cut = ctx.RenderInLayout<FunctionPage>(new() { ["FunctionId"] = "text2image" });

        // Clicking the disclaimer's link opens LicenseDialog, and its LicenseText must name the
        // license.
        cut.FindComponent<StableDiffusionDisclaimer>().Find("a").Click();

        cut.WaitForAssertion(() => Assert.Contains("CreativeML Open RAIL-M license", cut.FindComponent<LicenseDialog>().Instance.LicenseText));
    }

    [Fact]
    public async Task Contact_IdentifiesTheUser_AndOpensTheSupportWidget()
    {
        await using var ctx = NewHost();
        var cut = ctx.RenderInLayout<Contact>();

        cut.FindAll("button").First(b => b.TextContent == "Write message").Click();
        cut.WaitForAssertion(() => Assert.Contains(ctx.JSInterop.Invocations, i => i.Identifier == "zeActivate"));
        // An anonymous user is identified with null and "Anonymous".
        Assert.Equal(new object[] { null, "Anonymous" }, ctx.JSInterop.Invocations.Single(i => i.Identifier == "zeIdentify").Arguments);

        // After logging in, a second click must identify again, this time with the account's email
        // and id, so identification runs on each click and not just once.
        var account = ctx.LogIn($"support{Guid.NewGuid():N}@example.com", 0m);
        cut.FindAll("button").First(b => b.TextContent == "Write message").Click();
        cut.WaitForAssertion(() => Assert.Equal(2, ctx.JSInterop.Invocations.Count(i => i.Identifier == "zeIdentify")));
        Assert.Equal(new object[] { account.Email, account.Id }, ctx.JSInterop.Invocations.Last(i => i.Identifier == "zeIdentify").Arguments);
    }

    [Fact]
    public async Task Contest_ShowsTheEntriesSortedByVotes_WithMedalsAndFrames()
    {
        await using var ctx = NewHost();
        var client = _server.CreateClient();
        // Three votes posted straight to the fixture's HTTP API from three emails: two for
        // neon_fox.png and one for ice_dragon.png.
        foreach (var (email, item) in new[] { ("a@x", "neon_fox.png"), ("b@x", "neon_fox.png"), ("c@x", "ice_dragon.png") })
        {
            var vote = await client.PostAsJsonAsync("/contest/vote", new { contest_id = item, email, turnstile_token = "stand-in-vote-1" });
            vote.EnsureSuccessStatusCode();
        }

        var cut = ctx.RenderInLayout<ContestPage>();

        // Waits for all five entries, then checks the order by votes. The leader with 2 votes gets
        // the gold medal and a gold box-shadow frame, and the fifth entry gets no frame. The
        // quoted and semicolon-bearing author names come from CSV parsing, and the image src swaps
        // the .png filename for a .webp under the contest path.
        cut.WaitForAssertion(() => Assert.Equal(5, cut.FindAll(".mud-paper h6").Count), Wait);
        var entries = cut.FindAll(".mud-paper h6").Select(h => h.TextContent).ToList();
        Assert.Equal(new[] { "🥇 Ana", "🥈 Theo\"Frost\"" }, entries.Take(2));
        Assert.StartsWith("🥉 ", entries[2]);
        Assert.Contains("Mira; the painter", string.Join("|", entries));
        Assert.Equal("2 votes", cut.FindAll(".mud-paper .mud-typography-caption")[0].TextContent);
        var papers = cut.FindAll(".mud-paper").Where(p => p.QuerySelector("h6") != null).ToList();
        Assert.Contains("box-shadow: 0px 0px 15px 5px #FFC107", papers[0].GetAttribute("style"));
        Assert.DoesNotContain("box-shadow", papers[4].GetAttribute("style"));
        Assert.EndsWith("/static/samples/contest/flux/neon_fox.webp", cut.FindAll(".mud-paper img")[0].GetAttribute("src"));
    }

    [Fact]
    public async Task Contest_ResultsUnavailable_ShowsTheEntriesWithoutMedalsOrFrames()
    {
        await using var ctx = NewHost();
        // Points the client's API base URL at a path the fixture reports as unavailable. The
        // entries are still listed, but with no vote results there are no medals and no frames.
        ElnebexWebClientConf.Default.ApiUrl = _server.Address + "/unavailable";

        var cut = ctx.RenderInLayout<ContestPage>();

        cut.WaitForAssertion(() => Assert.Equal(5, cut.FindAll(".mud-paper h6").Count), Wait);
        Assert.DoesNotContain(cut.FindAll(".mud-paper h6"), h => h.TextContent.StartsWith("🥇"));
        Assert.DoesNotContain("box-shadow", cut.Markup);
    }

    [Fact]
    public async Task Example_ShowsAPromptAndImage_RefreshPicksAnother()
    {
        await using var ctx = NewHost();
        var cut = ctx.RenderInLayout<FunctionPage>(new() { ["FunctionId"] = "text2image_flux" });

        // The example image comes from the fixture's flux webp samples, and the raw text "cute++"
        // does not appear in the viewer's markup.
        cut.WaitForAssertion(() => Assert.NotEmpty(cut.FindComponent<JobExampleView>().FindComponents<ImageOutput>()), Wait);
        var example = cut.FindComponent<JobExampleView>();
        var first = example.FindComponent<ImageOutput>().Instance.Image;
        Assert.StartsWith(_server.Address + "/static/samples/examples/flux/webp/", first);
        Assert.DoesNotContain("cute++", example.Markup);

        example.Find("button").Click();

        // The refresh button must replace the image with a different one.
        Assert.NotEqual(first, example.FindComponent<ImageOutput>().Instance.Image);
    }

    [Fact]
    public async Task FreeRun_ShowsTheAds_AndTheirCallbacksReachTheProbe_PowerModeShowsNone()
    {
        await using var ctx = NewHost();
        var cut = ctx.RenderInLayout<FunctionPage>(new() { ["FunctionId"] = "text2image_flux" });

        await JobTests.ClickRun(ctx, cut);
        // A free run shows one video ad component and one standalone video player, each created
        // through its own JS call.
        cut.WaitForAssertion(() => Assert.Single(cut.FindComponents<FreestarPrimis>()), Wait);
        var video = cut.FindComponent<FreestarStandaloneVideo>();
        Assert.Contains(ctx.JSInterop.Invocations, i => i.Identifier == "elnebexAds.newVideo");
        Assert.Contains(ctx.JSInterop.Invocations, i => i.Identifier == "elnebexAds.newStandAlonePlayer");

        var before = _server.State.Probes.Count;
        // Feeds one callback to each ad component. The first callback is invoked on the instance;
        // the second callback method is static and needs no instance. Both must produce a probe on
        // the fixture.
        await video.InvokeAsync(() => video.Instance.OnJsCallback("{\"videoAdStarted\":true}"));
        FreestarPrimis.OnPrimisCallback("adStarted", "{\"placement\":\"x\"}");
        await TestHost.WaitUntil(() => _server.State.Probes.Skip(before).Any(p => p.Contains("\"video_new\"")) && _server.State.Probes.Skip(before).Any(p => p.Contains("\"adStarted\"")));

        // Switching to power mode and logging in with a balance of 1 makes the next run show no
        // video ad component.
        await cut.InvokeAsync(() => ctx.Controller.UpdatePowerMode(true));
        ctx.LogIn($"ads{Guid.NewGuid():N}@example.com", 1m);
        await JobTests.ClickRun(ctx, cut);
        cut.WaitForAssertion(() => Assert.Empty(cut.FindComponents<FreestarPrimis>()), Wait);
    }

    [Fact]
    public async Task Primis_GivenAPlacement_OpensTheVideoThere()
    {
        await using var ctx = NewHost();

        ctx.Render<FreestarPrimis>(p => p.Add(f => f.PlacementName, "side_video"));

        // The placement name is passed as the second argument of the newVideo call.
        Assert.Equal("side_video", ctx.JSInterop.Invocations.Single(i => i.Identifier == "elnebexAds.newVideo").Arguments[1]);
    }

    [Theory]
    [InlineData("{\"videoAdStarted\":true}", "video_new")]
    [InlineData("{\"displayAdServed\":true}", "display_new")]
    [InlineData("{\"videoAdSkipped\":true}", "video_skipped")]
    [InlineData("{\"completed\":true}", "video_not_started")]
    public async Task StandaloneVideo_LogsEachStateAsItsEvent(string state, string eventId)
    {
        await using var ctx = NewHost();
        var video = ctx.Render<FreestarStandaloneVideo>();
        var before = _server.State.Probes.Count;

        await video.InvokeAsync(() => video.Instance.OnJsCallback(state));

        await TestHost.WaitUntil(() => _server.State.Probes.Skip(before).Any(p => p.Contains($"\"eventId\":\"{eventId}\"")));
    }

    [Fact]
    public async Task StandaloneVideo_CompletedAfterStarting_LogsItAndRefreshesTheAd()
    {
        await using var ctx = NewHost();
        var video = ctx.Render<FreestarStandaloneVideo>();
        // Starts the video first, so the later "completed" counts as a real completion.
        await video.InvokeAsync(() => video.Instance.OnJsCallback("{\"videoAdStarted\":true}"));
        var before = _server.State.Probes.Count;

        await video.InvokeAsync(() => video.Instance.OnJsCallback("{\"completed\":true}"));

        await TestHost.WaitUntil(() => _server.State.Probes.Skip(before).Any(p => p.Contains("\"video_completed\"")));
        // Completion deletes the player once and creates a new one, so newStandAlonePlayer has
        // been called twice: once on first render and once for the refresh.
        Assert.Equal(1, ctx.JSInterop.Invocations.Count(i => i.Identifier == "elnebexAds.deleteStandAlonePlayer"));
        Assert.Equal(2, ctx.JSInterop.Invocations.Count(i => i.Identifier == "elnebexAds.newStandAlonePlayer"));
    }

    [Fact]
    public void MiniMark_ParsesEachNodeKind_AndCoalescesConsecutiveText()
    {
        // "#", "##" and "###" become headings, and consecutive text lines are joined with a space.
        // A blank line becomes an Empty node, both "- " and "* " start list items, and "---" is a
        // separator.
        var nodes = MiniMark.CoalesceText(MiniMark.Parse("# A\n## B\n### C\nline one\nline two\n\n- item\n* other\n---\nlast")).ToList();

        Assert.Equal(new[]
        {
            new MarkNode(MarkNodeType.H1, "A"), new MarkNode(MarkNodeType.H2, "B"), new MarkNode(MarkNodeType.H3, "C"),
            new MarkNode(MarkNodeType.Text, "line one line two"), new MarkNode(MarkNodeType.Empty, ""),
            new MarkNode(MarkNodeType.ListItem, "item"), new MarkNode(MarkNodeType.ListItem, "other"),
            new MarkNode(MarkNodeType.Separator, ""), new MarkNode(MarkNodeType.Text, "last"),
        }, nodes);
    }

    [Fact]
    public void MiniCsv_QuotesKeepSeparators_EscapesKeepQuotes_ColumnsByHeader()
    {
        // Semicolon separator, double-quote quoting and backslash escape. The quoted field keeps
        // its ";", escaped quotes and semicolons are kept literally, trailing blank lines yield no
        // items, and columns map to ContestItem by the header names.
        var csv = "Author;Filename\n\"Mira; the painter\";a.png\nTheo\\\"Frost\\\";b\\;c.png\n\n";

        var items = MiniCsv.Read<ContestPage.ContestItem>(new StringReader(csv), ';', '"', '\\').ToList();

        Assert.Equal(new[] { ("Mira; the painter", "a.png"), ("Theo\"Frost\"", "b;c.png") }, items.Select(i => (i.Author, i.Filename)));
    }
}
